using System.Text;

namespace Calsatra.Common
{
    public static class ByteArrayExtensions
    {
        /// <summary>
        ///     Hex text of the bytes (two digits each, no separator), at most maxBytes of them.
        /// </summary>
        public static string ToHexString(this byte[] data, int maxBytes = int.MaxValue)
        {
            if (data == null)
                return string.Empty;
            // Null gives an empty string; a negative maxBytes makes the capacity negative and
            // throws. Example: {0x0A, 0xFF} gives "0AFF", with maxBytes 1 "0A".
            int n = data.Length < maxBytes ? data.Length : maxBytes;
            var sb = new StringBuilder(n * 2);
            for (int i = 0; i < n; i++)
                sb.Append(data[i].ToString("X2"));
            return sb.ToString();
        }
    }
}
