using System.Text;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// Collects ASCII text as it arrives and hands it out line by line.
    /// </summary>
    public class LineReaderBuffer
    {
        private readonly StringBuilder buffer = new StringBuilder();
        private readonly string eol;
        private readonly bool keepEol;

        /// <param name="eol">The end of line marker.</param>
        /// <param name="keepEol">True to return each line with its end of line marker.</param>
        public LineReaderBuffer(string eol, bool keepEol = false)
        {
            this.eol = eol;
            this.keepEol = keepEol;
        }

        public void Clear()
        {
            buffer.Clear();
        }

        public void Append(byte[] data)
        {
            if (data != null)
                buffer.Append(Encoding.ASCII.GetString(data));
        }

        public void Append(string data)
        {
            buffer.Append(data);
        }

        /// <summary>
        /// The next complete line, or null when no complete line has arrived yet.
        /// </summary>
        public string NextLine()
        {
            // The whole text is searched each time, so an end of line marker split over two
            // appends is still found.
            var text = buffer.ToString();
            // Ordinal matches the marker character by character, with no culture rules.
            var index = text.IndexOf(eol, System.StringComparison.Ordinal);
            if (index < 0)
                return null;

            // The marker is removed with the line, so the next call starts at the next line.
            buffer.Remove(0, index + eol.Length);
            return keepEol ? text.Substring(0, index + eol.Length) : text.Substring(0, index);
        }

        /// <summary>
        /// The text not yet handed out.
        /// </summary>
        public string Dump()
        {
            return buffer.ToString();
        }
    }
}
