namespace Calsatra.Core.Common
{
    /// <summary>
    /// A vector of values (e.g. the X, Y, Z axes of a sensor).
    /// </summary>
    public class DataVector<T>
    {
        public DataVector()
        {
            // Empty, not null, so the indexer and X, Y, Z throw IndexOutOfRangeException.
            Data = new T[0];
        }

        /// <summary>
        /// A vector of length default values.
        /// </summary>
        public DataVector(int length)
        {
            // For DataVector<int>, a single int argument picks this constructor, not the params
            // one.
            Data = new T[length];
        }

        /// <summary>
        /// A vector of its own copy of the values, as the models' Clone methods expect.
        /// </summary>
        public DataVector(params T[] data)
        {
            // A null array gives null Data.
            Data = (T[])data?.Clone();
        }

        public T[] Data { get; set; }

        public T this[int index]
        {
            get { return Data[index]; }
            set { Data[index] = value; }
        }

        /// <summary>
        /// X, Y and Z need at least 1, 2 and 3 elements.
        /// </summary>
        public T X() { return Data[0]; }

        public T Y() { return Data[1]; }

        public T Z() { return Data[2]; }

        public void X(T value) { Data[0] = value; }

        public void Y(T value) { Data[1] = value; }

        public void Z(T value) { Data[2] = value; }
    }
}
