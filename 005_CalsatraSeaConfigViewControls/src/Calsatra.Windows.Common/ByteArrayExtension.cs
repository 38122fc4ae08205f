using System;
using System.Text;

namespace Calsatra.Windows.Common
{
    public static class ByteArrayExtension
    {
        /// <summary>
        /// Hex dump of a stream piece by piece: two upper-case digits and a space per byte, one more space after every
        /// <paramref name="groupSize"/> bytes and a new line after every <paramref name="bytesPerLine"/> bytes.
        /// <paramref name="position"/> is the stream position: the dump goes on from it and it is advanced.
        /// </summary>
        public static string ToHexStringUpperWithSpacing(this byte[] data, int bytesPerLine, int groupSize, ref int position)
        {
            var sb = new StringBuilder();
            if (data == null)
            {
                return string.Empty;
            }
            foreach (byte b in data)
            {
                sb.Append(b.ToString("X2")).Append(' ');
                position++;
                if (position % bytesPerLine == 0)
                {
                    sb.Append(Environment.NewLine);
                }
                else if (position % groupSize == 0)
                {
                    sb.Append(' ');
                }
            }
            return sb.ToString();
        }
    }
}
