using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// Converts binary record structures and strings to their byte form.
    /// </summary>
    public static class BinaryStructHelper
    {
        /// <summary>
        /// The bytes of a (Pack=1) structure as laid out by the marshaller.
        /// </summary>
        public static byte[] StructureToByteArray<T>(this T s) where T : struct
        {
            var size = Marshal.SizeOf<T>();
            var result = new byte[size];
            var ptr = Marshal.AllocHGlobal(size);
            try
            {
                // fDeleteOld is false because ptr is freshly allocated, uninitialised memory; true
                // would try to free whatever it holds.
                Marshal.StructureToPtr(s, ptr, false);
                Marshal.Copy(ptr, result, 0, size);
            }
            finally
            {
                // Freed in finally so that a failed marshal does not leak the unmanaged block.
                Marshal.FreeHGlobal(ptr);
            }
            return result;
        }

        /// <summary>
        /// Writes the ASCII text into the fixed size array, cut to its length and padded with zeros.
        /// </summary>
        public static void StringToFixedByteArray(string text, ref byte[] data)
        {
            // Cleared first so that a shorter text leaves no old bytes behind. Null or empty text
            // gives all zeros.
            Array.Clear(data, 0, data.Length);
            if (string.IsNullOrEmpty(text))
                return;

            var bytes = Encoding.ASCII.GetBytes(text);
            // Longer text is cut without a terminator. Non-ASCII characters become '?'.
            Array.Copy(bytes, data, Math.Min(bytes.Length, data.Length));
        }
    }
}
