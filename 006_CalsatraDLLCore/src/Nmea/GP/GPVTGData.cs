/*
 * Holds GPVTG track and speed data and converts it to and from tokens, each value followed by its
 * unit letter. Parsing needs nine tokens, returns defaults when the true heading is empty, and
 * requires at least one of the two speeds, deriving the missing one from the other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Calsatra.Core.Nmea.GP
{
    public class GpvtgData : NMEAData
    {
        public static string IdStr = "GPVTG";

        public double MagneticHeading { get; set; }

        public double GroundSpeedInKnots { get; set; }

        public double GroundSpeedInKmh { get; set; }

        public double TrueHeading { get; set; }

        public GpvtgData() : base(IdStr)
        {
            // NaN marks a magnetic heading that was never given; it stays NaN when that token is
            // empty.
            MagneticHeading = double.NaN;
        }
    }

    public class GpvtgDataParser : NMEASentenceParser<GpvtgData>
    {
        public GpvtgDataParser() : base(GpvtgData.IdStr)
        {
        }

        protected override TokenList ToTokenList(GpvtgData data)
        {
            var retval = new TokenList();
            retval.Add(Identifier);
            retval.Add("{0:0.00}", data.TrueHeading);
            retval.Add("T");
            retval.Add("{0:0.00}", data.MagneticHeading);
            retval.Add("M");
            retval.Add("{0:0.00}", data.GroundSpeedInKnots);
            retval.Add("N");
            retval.Add("{0:0.00}", data.GroundSpeedInKmh);
            retval.Add("K");
            return retval;
        }

        protected override GpvtgData ParseTokens(IList<string> tokens)
        {
            var retval = new GpvtgData();
            var ci = CultureInfo.InvariantCulture;

            if (tokens.Count < 9)
                throw new FormatException();

            // An empty true heading returns early, skipping the speed checks, so both speeds stay
            // 0.
            if (string.IsNullOrEmpty(tokens[1]))
                return retval;

            retval.TrueHeading = double.Parse(tokens[1], ci);
            if (!string.IsNullOrEmpty(tokens[3]))
                retval.MagneticHeading = double.Parse(tokens[3], ci);

            var knot = !string.IsNullOrEmpty(tokens[5]);
            var kmh = !string.IsNullOrEmpty(tokens[7]);

            // Having neither speed is an error, since there is nothing to derive the other from.
            if (!knot && !kmh)
                throw new FormatException();

            if (knot)
                retval.GroundSpeedInKnots = double.Parse(tokens[5], ci);

            if (kmh)
                retval.GroundSpeedInKmh = double.Parse(tokens[7], ci);

            // Converts at 1.852 km/h per knot: 18.52 km/h gives 10 knots, and 10 knots gives 18.52
            // km/h.
            if (!knot)
                retval.GroundSpeedInKnots = retval.GroundSpeedInKmh / 1.852;
            if (!kmh)
                retval.GroundSpeedInKmh = retval.GroundSpeedInKnots * 1.852;

            return retval;
        }
    }
}
