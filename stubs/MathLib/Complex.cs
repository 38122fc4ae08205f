// Replacement for MathLib.Complex (MathLib library, not served): the members SpectrumCalculator calls, computed with System.Numerics.Complex.
namespace MathLib
{
    /// <summary>Complex number.</summary>
    public struct Complex
    {
        private readonly System.Numerics.Complex value;

        public Complex(double re, double im)
        {
            value = new System.Numerics.Complex(re, im);
        }

        private Complex(System.Numerics.Complex value)
        {
            this.value = value;
        }

        /// <summary>Real part.</summary>
        public double Re { get { return value.Real; } }

        /// <summary>Complex conjugate.</summary>
        public static Complex Conj(Complex c)
        {
            return new Complex(System.Numerics.Complex.Conjugate(c.value));
        }

        /// <summary>Modulus.</summary>
        public static double Abs(Complex c)
        {
            return System.Numerics.Complex.Abs(c.value);
        }

        /// <summary>Complex exponential.</summary>
        public static Complex Exp(Complex c)
        {
            return new Complex(System.Numerics.Complex.Exp(c.value));
        }

        public static implicit operator Complex(double d)
        {
            return new Complex(d, 0.0);
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.value + b.value);
        }

        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.value - b.value);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.value * b.value);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            return new Complex(a.value / b.value);
        }
    }
}
