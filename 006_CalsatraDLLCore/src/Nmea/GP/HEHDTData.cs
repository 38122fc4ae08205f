/*
 * Holds a true heading for HEHDT sentences and converts it to and from tokens: the identifier, the
 * heading with one decimal, then a T marker. Parsing needs at least three tokens and rejects any
 * marker other than T.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calsatra.Core.Nmea.GP
{
    public class HehdtData : NMEAData
    {
        public static string IdStr = "HEHDT";

        public double Heading { get; set; }

        public HehdtData() : base(IdStr)
        {
        }
    }

    public class HehdtDataParser : NMEASentenceParser<HehdtData>
    {
        public HehdtDataParser() : base(HehdtData.IdStr)
        {
        }

        protected override TokenList ToTokenList(HehdtData data)
        {
            var retval = new TokenList();
            retval.Add(Identifier);
            retval.Add("{0:0.0}", data.Heading);
            retval.Add("T");
            return retval;
        }

        protected override HehdtData ParseTokens(IList<string> tokens)
        {
            var retval = new HehdtData();
            var ci = CultureInfo.InvariantCulture;

            if (tokens.Count < 3)
                throw new FormatException();

            // The heading is parsed before the marker check, so a bad number fails first even when
            // the marker is also wrong.
            retval.Heading = double.Parse(tokens[1], ci);
            if (tokens[2] != "T")
                throw new FormatException("Heading is not True!");

            return retval;
        }
    }
}
