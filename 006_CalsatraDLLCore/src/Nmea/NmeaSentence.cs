/*
 * Wraps one raw sentence line and derives its parts on each read by searching FullLine. The
 * identifier is the text from the second character to the first comma, the body runs from the
 * second character to the first '*', and the checksum is the text after that '*'. IsConsistent is
 * cleared by the reader on a checksum mismatch, and NextNmeaData uses it to skip the line.
 */
namespace Calsatra.Core.Nmea
{
    using System;
    using System.Collections.Generic;
    using Calsatra.Core.Common;

    public class NMEASentence
    {
        public string Identifier
        {
            get
            {
                int commaIndex = FullLine.IndexOf(',');
                // Example: "$PNORI,4" has its first comma at 6, giving "PNORI"; a comma at index 0
                // or 1, or no comma (-1), gives an empty identifier.
                return commaIndex <= 1 ? string.Empty : FullLine.Substring(1, commaIndex - 1);
            }
        }

        public string FullLine { get; private set; }

        /// <summary>
        /// Returned string does not contain $ or "*xx" data at the end
        /// </summary>
        public string InnerContent
        {
            get
            {
                var star = FullLine.IndexOf('*');
                // The first character, expected to be $, is skipped; for "$AB*03" star is 3 and
                // the result is "AB", and without a '*' the rest of the line is returned.
                return FullLine.Substring(1, star == -1 ? FullLine.Length - 1 : star - 1);
            }
        }

        public string CheckSumStr
        {
            get
            {
                var index = FullLine.IndexOf('*');
                // For "$AB*03" this is "03"; a line without '*' gives empty, which the reader
                // treats as carrying no checksum.
                return index == -1 ? string.Empty : FullLine.Substring(index + 1);
            }
        }

        public TimeSpan? TimeTag
        {
            get
            {
                TimeSpan? timeOfDay = null;
                // Only the last comma-separated field is tried as a time of day.
                var commaIndex = FullLine.LastIndexOf(',');
                if (commaIndex == -1)
                {
                    return null;
                }

                try
                {
                    // The field must match HHmmss.ff exactly, so "123045.50" gives 12:30:45.5; a
                    // trailing "*xx" stays part of that field, so ParseExact then fails and null
                    // is returned.
                    timeOfDay = DateTime.ParseExact(
                        FullLine.Substring(commaIndex + 1),
                        "HHmmss.ff",
                        System.Globalization.CultureInfo.InvariantCulture).TimeOfDay;
                }
                catch (FormatException)
                {
                    return null;
                }

                return timeOfDay;
            }
        }
        public bool IsConsistent { get; set; }

        public IList<string> AsTokenList()
        {
            // Split keeps empty fields, so ",," yields empty tokens that parsers read as absent
            // values.
            return InnerContent.Split(',');
        }

        public override string ToString()
        {
            return FullLine;
        }

        public NMEASentence(string fullLine, bool isConsistent = true)
        {
            FullLine = fullLine;
            IsConsistent = isConsistent;
        }
    }

}
