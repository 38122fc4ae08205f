/*
 * Registry that maps sentence identifiers to parsers. Parse looks up a parser by the sentence's
 * Identifier and delegates to it.
 */
namespace Calsatra.Core.Nmea
{
    using System;
    using System.Collections.Generic;
    using ArgumentException = System.ArgumentException;

    public class NMEASentenceParser
    {
        private readonly Dictionary<string, INMEASentenceParser> sentences = new Dictionary<string, INMEASentenceParser>();

        public void Register<T>(T sentence) where T : INMEASentenceParser
        {
            // Each identifier may be registered once; a second parser for the same id throws
            // rather than replacing the first.
            if (sentences.ContainsKey(sentence.Identifier))
            {
                throw new ArgumentException(string.Format("Sentence {0} is already registered", sentence.Identifier));
            }

            sentences.Add(sentence.Identifier, sentence);
        }

        public NMEAData Parse(NMEASentence sentence)
        {
            // An identifier with no registered parser makes the dictionary indexer throw
            // KeyNotFoundException.
            return sentences[sentence.Identifier].Parse(sentence);
        }
    }
}
