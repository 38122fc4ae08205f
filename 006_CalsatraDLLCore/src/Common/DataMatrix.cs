namespace Calsatra.Core.Common
{
    /// <summary>
    /// A matrix of values, stored row by row.
    /// </summary>
    public class DataMatrix<T>
    {
        /// <summary>
        /// A 3 x 3 matrix.
        /// </summary>
        public DataMatrix() : this(3, 3)
        {
        }

        /// <summary>
        /// An n x n matrix.
        /// </summary>
        public DataMatrix(int n) : this(n, n)
        {
        }

        /// <summary>
        /// Filled with default values of T.
        /// </summary>
        public DataMatrix(int rows, int cols) : this(rows, cols, new T[rows * cols])
        {
        }

        /// <param name="data">rows * cols values, row by row.</param>
        public DataMatrix(int rows, int cols, T[] data)
        {
            Rows = rows;
            Cols = cols;
            Data = data;
        }

        public int Rows { get; set; }

        public int Cols { get; set; }

        public T[] Data { get; set; }

        public T this[int row, int col]
        {
            // Row by row: in a 3 x 3 matrix, [1, 2] is Data[5].
            get { return Data[row * Cols + col]; }
            set { Data[row * Cols + col] = value; }
        }
    }
}
