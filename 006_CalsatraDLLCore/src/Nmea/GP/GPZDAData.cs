/*
 * Holds GPZDA time, date and local zone values and converts them to and from tokens. Parsing needs
 * seven tokens, reads time through TokenTools, reads day, month and year as numbers, and keeps the
 * zone fields as raw text.
 */
using System;
using System.Collections.Generic;

namespace Calsatra.Core.Nmea.GP
{
    public class GpzdaData : NMEAData
    {
        public static string IdStr = "GPZDA";

        public TimeSpan UtcTime { get; set; }

        public double UtcDay { get; set; }

        public double UtcMonth { get; set; }

        public double UtcYear { get; set; }

        public string LocalZoneHours { get; set; }

        public string LocalZoneMinutes { get; set; }

        public GpzdaData() : base(IdStr)
        {
        }
    }

    public class GpzdaDataParser : NMEASentenceParser<GpzdaData>
    {
        public GpzdaDataParser() : base(GpzdaData.IdStr)
        {
        }

        protected override TokenList ToTokenList(GpzdaData data)
        {
            var retval = new TokenList();
            retval.Add(Identifier);
            retval.Add("{0:hhmmss\\.fff}", data.UtcTime);
            // Day, month and year are held as double, so the zero-padded formats print them as
            // whole numbers such as 05 and 2024.
            retval.Add("{0:00}", data.UtcDay);
            retval.Add("{0:00}", data.UtcMonth);
            retval.Add("{0:0000}", data.UtcYear);
            retval.Add("{0:+##;-##}", data.LocalZoneHours);
            retval.Add("{0:+##;-##}", data.LocalZoneMinutes);
            return retval;
        }

        protected override GpzdaData ParseTokens(IList<string> tokens)
        {
            var retval = new GpzdaData();

            if (tokens.Count < 7)
                throw new FormatException();

            retval.UtcTime = TokenTools.ParseTime(tokens[1]);
            // Unlike the other parsers here, these calls pass no culture, so they use the current
            // culture's number rules.
            retval.UtcDay = double.Parse(tokens[2]);
            retval.UtcMonth = double.Parse(tokens[3]);
            retval.UtcYear = double.Parse(tokens[4]);
            // Null and empty zone tokens are both stored as an empty string.
            retval.LocalZoneHours = !string.IsNullOrEmpty(tokens[5]) ? tokens[5] : "";
            retval.LocalZoneMinutes = !string.IsNullOrEmpty(tokens[6]) ? tokens[6] : "";
            return retval;
        }
    }
}
