// Replacement for ILNumerics (not served by the registry): n-dimensional arrays, column-major as in MATLAB.
using System;

namespace ILNumerics
{
    /// <summary>Dimensions of an array.</summary>
    public class ILSize
    {
        internal ILSize(int[] dims)
        {
            Dims = dims;
        }

        internal int[] Dims { get; private set; }

        public int NumberOfElements
        {
            get
            {
                int n = 1;
                foreach (var d in Dims)
                    n *= d;
                return n;
            }
        }
    }

    /// <summary>Array of any element type.</summary>
    public abstract class ILBaseArray
    {
        internal ILBaseArray(int[] dims)
        {
            Size = new ILSize(dims);
        }

        public ILSize Size { get; private set; }

        internal abstract Array Data { get; }
    }

    /// <summary>Array of <typeparamref name="T"/>, elements stored column-major.</summary>
    public class ILArray<T> : ILBaseArray
    {
        private readonly T[] data;

        internal ILArray(T[] data, int[] dims)
            : base(dims)
        {
            this.data = data;
        }

        internal override Array Data
        {
            get { return data; }
        }
    }

    public static class ILMath
    {
        /// <summary>An array of the given dimensions over column-major <paramref name="data"/> (at least two dimensions, as in MATLAB).</summary>
        public static ILArray<T> array<T>(T[] data, params int[] dims)
        {
            if (dims.Length == 0)
                dims = new[] { 1, 1 };
            else if (dims.Length == 1)
                dims = new[] { dims[0], 1 };
            return new ILArray<T>(data, dims);
        }
    }
}
