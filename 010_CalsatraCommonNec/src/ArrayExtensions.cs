/*
 * Reshapes a one-dimensional array into a two-dimensional one, copying elements in row-major
 * order.
 */
namespace Calsatra.Common
{
    public static class ArrayExtensions
    {
        /// <summary>
        ///     Converts One dimensional array to 2 dim, filling the rows in order.
        /// </summary>
        public static T[,] One2TwoDim<T>(this T[] arr, int rank1Length)
        {
            // Integer division: 7 elements with rank1Length 3 give a 3x2 result, and the last
            // element is never copied. A rank1Length of 0 throws DivideByZeroException.
            int rank2Length = arr.Length / rank1Length;
            T[,] reshaped = new T[rank1Length, rank2Length];
            int idx = 0;

            for (int a = 0; a < rank1Length; a++)
            {                
                for (int b = 0; b < rank2Length; b++)
                {                    
                    // idx walks arr in order, so row a starts at arr[a * rank2Length].
                    reshaped[a, b] = arr[idx++];
                }                
            }

            return reshaped;
        }
    }
}
