using System;

namespace Calsatra.NetCDF.CF
{
    /// <summary>A CF coordinate variable: a one-dimensional variable named as its dimension.</summary>
    public class CoordinateVariable<T>
    {
        internal CoordinateVariable(Variable variable)
        {
            VarObj = variable;
        }

        public Variable VarObj { get; private set; }

        public T[] GetData()
        {
            return (T[])VarObj.GetData();
        }

        /// <summary>Index of <paramref name="value"/>, or -1.</summary>
        public int FindIndex(T value)
        {
            return Array.IndexOf(GetData(), value);
        }
    }

    public static class CoordinateExtensions
    {
        /// <summary>
        /// Index in sorted <paramref name="values"/> of the last value not after <paramref name="value"/> (<paramref name="lower"/> true)
        /// or of the first value not before it (false); -1 if there is none.
        /// </summary>
        public static int FindIndex(this DateTime[] values, DateTime value, bool lower)
        {
            int i = Array.BinarySearch(values, value);
            if (i >= 0)
                return i;
            i = ~i;
            if (lower)
                return i - 1;
            return i < values.Length ? i : -1;
        }
    }
}
