/*
 * Extension methods that copy float or byte arrays into new double arrays scaled by an optional
 * factor, and narrow double arrays back to float.
 */
using System;

namespace Calsatra.Core.Data.AD2CP
{
    internal static class ArrayExtension
    {
        internal static double[] ToDouble(this float[] arr, double scaling = 1d)
            => Array.ConvertAll(arr, x => x * scaling);

        internal static double[] ToDouble(this byte[] arr, double scaling = 1d)
            => Array.ConvertAll(arr, x => x * scaling);

        internal static float[] Tofloat(this double[] arr)
            => Array.ConvertAll(arr, x => (float)x);
    }
}
