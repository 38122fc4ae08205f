// Replacement for the outside library MatrixLibrary (Matrix class): only the members Calsatra.Convert and SeaShow call; the arithmetic is MathNet.Numerics'.
using System;
using MathNet.Numerics.LinearAlgebra.Double;

namespace MatrixLibrary
{
    /// <summary>Dense matrix of doubles, indexed [row, col].</summary>
    public class Matrix
    {
        private readonly double[,] data;

        public Matrix(int noRows, int noCols)
        {
            data = new double[noRows, noCols];
        }

        public Matrix(double[,] mat)
        {
            data = (double[,])mat.Clone();
        }

        public int NoRows { get { return data.GetLength(0); } }

        public int NoCols { get { return data.GetLength(1); } }

        public double this[int row, int col]
        {
            get { return data[row, col]; }
            set { data[row, col] = value; }
        }

        /// <summary>A copy of the elements.</summary>
        public double[,] toArray { get { return (double[,])data.Clone(); } }

        public static Matrix Multiply(Matrix a, Matrix b)
        {
            if (a.NoCols != b.NoRows)
                throw new ArgumentException("Matrix dimensions do not agree for multiplication.");
            return new Matrix((DenseMatrix.OfArray(a.data) * DenseMatrix.OfArray(b.data)).ToArray());
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            return Multiply(a, b);
        }

        public static Matrix Inverse(Matrix m)
        {
            if (m.NoRows != m.NoCols)
                throw new ArgumentException("Only a square matrix has an inverse.");
            var dm = DenseMatrix.OfArray(m.data);
            if (dm.Determinant() == 0)
                throw new ArgumentException("The matrix is singular.");
            return new Matrix(dm.Inverse().ToArray());
        }

        /// <summary>Column vector (n x 1) from a one-dimensional array.</summary>
        public static double[,] OneD_2_TwoD(double[] mat)
        {
            var res = new double[mat.Length, 1];
            for (int i = 0; i < mat.Length; i++)
                res[i, 0] = mat[i];
            return res;
        }

        /// <summary>One-dimensional array from a column vector (n x 1).</summary>
        public static double[] TwoD_2_OneD(double[,] mat)
        {
            if (mat.GetLength(1) != 1)
                throw new ArgumentException("The matrix is not a column vector.");
            var res = new double[mat.GetLength(0)];
            for (int i = 0; i < res.Length; i++)
                res[i] = mat[i, 0];
            return res;
        }
    }
}
