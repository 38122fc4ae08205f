/*
 * Holds GPRMC position, time, validity, speed and course, and converts them to and from tokens.
 * Writing emits latitude and longitude as absolute degrees plus decimal minutes with a hemisphere
 * letter, then pads the list with empty fields. Reading needs twelve tokens, parses time and
 * position through TokenTools, and leaves speed and course at 0 when their tokens are blank.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Calsatra.Core.GISTools;

namespace Calsatra.Core.Nmea.GP
{
    public class GprmcData : NMEAData
    {
        public static string IdStr = "GPRMC";

        public TimeSpan UtcTime { get; set; }

        public Validity Validity { get; set; }

        public Latitude Latitude { get; set; }

        public Longitude Longitude { get; set; }

        public double GroundSpeedInKnots { get; set; }

        public double Course { get; set; }

        public GprmcData() : base(IdStr)
        {
            // Zero-degree defaults let ToTokenList read Degrees and Minutes even when no position
            // was set.
            Longitude = new Longitude();
            Latitude = new Latitude();
        }
    }

    public class GprmcDataParser : NMEASentenceParser<GprmcData>
    {
        public GprmcDataParser() : base(GprmcData.IdStr)
        {
        }

        protected override TokenList ToTokenList(GprmcData data)
        {
            var retval = new TokenList();
            retval.Add(Identifier);
            retval.Add("{0:hhmmss\\.fff}", data.UtcTime);
            // Validity is written as the character whose code is its underlying value.
            retval.Add("{0}", (char)data.Validity);
            retval.Add("{0:00}{1:00.0000000}", Math.Abs((int)data.Latitude.Degrees), Math.Abs(data.Latitude.Minutes));
            retval.Add("{0}", data.Latitude.Direction);
            retval.Add("{0:000}{1:00.0000000}", Math.Abs((int)data.Longitude.Degrees), Math.Abs(data.Longitude.Minutes));
            retval.Add("{0}", data.Longitude.Direction);
            retval.Add("{0:0.0##}", data.GroundSpeedInKnots);
            retval.Add("{0:0.0##}", data.Course);
            // date, magnetic variation and its direction are not held
            while (retval.Count < 12)
                retval.Add(string.Empty);
            return retval;
        }

        protected override GprmcData ParseTokens(IList<string> tokens)
        {
            var retval = new GprmcData();
            var ci = CultureInfo.InvariantCulture;

            if (tokens.Count < 12)
                throw new FormatException();

            retval.UtcTime = TokenTools.ParseTime(tokens[1]);
            // Only the first character is read and mapped to Validity by its code; an empty token
            // makes ToCharArray throw.
            retval.Validity = (Validity) Enum.ToObject(typeof(Validity), tokens[2].ToCharArray(0, 1)[0]);
            retval.Latitude = TokenTools.ParseLatitude(tokens[3], tokens[4]);
            retval.Longitude = TokenTools.ParseLongitude(tokens[5], tokens[6]);
            // A blank or whitespace speed or course keeps the default 0 rather than failing.
            if (!string.IsNullOrWhiteSpace(tokens[7]))
                retval.GroundSpeedInKnots = double.Parse(tokens[7], ci);
            if (!string.IsNullOrWhiteSpace(tokens[8]))
                retval.Course = double.Parse(tokens[8], ci);
            return retval;
        }
    }
}
