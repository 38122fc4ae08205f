/*
 * Holds a true heading for GPHDT sentences and converts it to and from tokens: the identifier, the
 * heading with one decimal, then a T marker. Parsing needs at least three tokens and rejects any
 * marker other than T.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calsatra.Core.Nmea.GP
{
    public class GphdtData : NMEAData
    {
        public static string IdStr = "GPHDT";

        public double Heading { get; set; }

        public GphdtData() : base(IdStr)
        {
        }
    }

    public class GphtDataParser : NMEASentenceParser<GphdtData>
    {
        public GphtDataParser() : base(GphdtData.IdStr)
        {
        }

        protected override TokenList ToTokenList(GphdtData data)
        {
            var retval = new TokenList();
            retval.Add(Identifier);
            retval.Add("{0:0.0}", data.Heading);
            retval.Add("T");
            return retval;
        }

        protected override GphdtData ParseTokens(IList<string> tokens)
        {
            var retval = new GphdtData();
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
