/*
 * Turns incoming bytes or text into sentences. AppendData feeds a line buffer split on CRLF.
 * NextSentence takes one line and marks it inconsistent when its checksum does not match.
 * NextNmeaData skips such lines and parses the first consistent one through the Parser registry,
 * which must be filled with Register before reading.
 */
namespace Calsatra.Core.Nmea
{
    using Calsatra.Core.Common;

    public class NMEASentenceReader
    {
        private static readonly global::Common.Logging.ILog log = global::Common.Logging.LogManager.GetLogger(typeof(NMEASentenceReader));

        private LineReaderBuffer buffer = new LineReaderBuffer("\r\n");

        public NMEASentenceParser Parser { get; private set; }

        public NMEASentenceReader()
        {
            Parser = new NMEASentenceParser();
        }

        public void Reset() => buffer.Clear();

        public NMEASentence NextSentence()
        {
            // A null from the buffer is passed straight back as null.
            var s = buffer.NextLine();
            if (s == null)
            {
                return null;
            }

            var sentence = new NMEASentence(s);
            // Lines without a '*' are not checked and keep IsConsistent true.
            if (sentence.CheckSumStr != string.Empty &&
                !VerifyNMEAChecksum(sentence.InnerContent, sentence.CheckSumStr))
            {
                log.WarnFormat("Checksum error on line : {0}", sentence);
                sentence.IsConsistent = false;
            }

            return sentence;
        }

        public NMEAData NextNmeaData()
        {
            NMEASentence sentence;
            while((sentence = NextSentence()) != null)
            {
                if (!sentence.IsConsistent)
                {
                    continue;
                }

                // The method returns after the first consistent line; a line whose identifier has
                // no registered parser throws here instead of being skipped.
                return Parser.Parse(sentence);
            }

            return null;
        }

        /// <summary>
        /// The check compares against the two-digit uppercase hex text exactly, so a lowercase
        /// checksum such as "1a" fails.
        /// </summary>
        private static bool VerifyNMEAChecksum(string s, string checksum) => checksum == NMEATools.CalNmeaChecksum(s);

        public void AppendData(byte[] data)
        {
            buffer.Append(data);
        }

        public void AppendData(string data)
        {
            buffer.Append(data);
        }
    }
}
