namespace Calsatra.Driver.AD2CP.SECLocator
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// Fixed-width fields, the writing counterpart of Calsatra.Core.Common.BinaryReaderExtension.ReadString(int).
    /// </summary>
    public static class BinaryWriterExtension
    {
        /// <summary>
        /// Writes the string as exactly fixedLength ASCII bytes: cut when longer, 0-padded when shorter.
        /// </summary>
        public static void Write(this BinaryWriter bw, string s, int fixedLength)
        {
            bw.Write(Encoding.ASCII.GetBytes(s ?? string.Empty), fixedLength);
        }

        /// <summary>
        /// Writes exactly fixedLength bytes: cut when longer, 0-padded when shorter.
        /// </summary>
        public static void Write(this BinaryWriter bw, byte[] b, int fixedLength)
        {
            var field = new byte[fixedLength];
            if (b != null)
                Array.Copy(b, field, Math.Min(b.Length, fixedLength));
            bw.Write(field);
        }
    }
}
