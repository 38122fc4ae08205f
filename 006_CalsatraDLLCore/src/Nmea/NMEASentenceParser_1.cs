/*
 * Base for typed sentence parsers. Parse splits a sentence into comma tokens and hands them to the
 * subclass's ParseTokens. Format asks the subclass for tokens, joins them with commas, and adds a
 * leading $ and an optional checksum. The explicit non-generic members let one registry hold
 * parsers of different T side by side.
 */
namespace Calsatra.Core.Nmea
{
    using System.Collections.Generic;

    public abstract class NMEASentenceParser<T> : INMEASentenceParser<T>, INMEASentenceParser where T : NMEAData
    {
        public string Identifier { get; private set; }

        protected NMEASentenceParser(string identifier)
        {
            Identifier = identifier;
        }

        NMEAData INMEASentenceParser.Parse(NMEASentence inputString)
        {
            return Parse(inputString);
        }

        public NMEASentence Format(NMEAData data, bool withCheckSum = true)
        {
            // The as cast yields null when data is some other NMEAData type, so the typed
            // ToTokenList then receives null.
            return Format(data as T, withCheckSum);
        }

        public T Parse(NMEASentence inputString)
        {
            // Tokens come from InnerContent, so tokens[0] is the identifier and the "*xx" checksum
            // is excluded.
            return ParseTokens(inputString.AsTokenList());
        }

        public NMEASentence Format(T data, bool withCheckSum = true)
        {
            var tokens = ToTokenList(data);
            var s = string.Join(",", tokens);
            return new NMEASentence(NMEATools.ToNmeaWoEol(s, withCheckSum));
        }

        protected abstract TokenList ToTokenList(T data);

        protected abstract T ParseTokens(IList<string> tokens);
    }
}
