/*
 * Converts GPGGA fix data between its object form and the token list used by the
 * NMEASentenceParser base class. Writing emits the identifier and fields in fixed order, with
 * latitude and longitude split into whole degrees, decimal minutes and a hemisphere letter.
 * Reading first checks the token count and unit fields, then parses each token by position, using
 * the invariant culture for decimal fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calsatra.Core.GISTools;

namespace Calsatra.Core.Nmea.GP
{
    public class GpggaDataParser : NMEASentenceParser<GpggaData>
    {
        public GpggaDataParser() : base(GpggaData.IdStr)
        {
        }

        protected override TokenList ToTokenList(GpggaData data)
        {
            var retval = new TokenList();
            retval.Add(Identifier);
            retval.Add("{0:hhmmss\\.fff}", data.UtcTime);
            // Both parts are written as absolute values because the sign travels in the Direction
            // token; -33.5 becomes 33 and 30.0000000, followed by S.
            retval.Add("{0:00}{1:00.0000000}", Math.Abs((int)data.Latitude.Degrees), Math.Abs(data.Latitude.Minutes));
            retval.Add("{0}", data.Latitude.Direction);
            retval.Add("{0:000}{1:00.0000000}", Math.Abs((int)data.Longitude.Degrees), Math.Abs(data.Longitude.Minutes));
            retval.Add("{0}", data.Longitude.Direction);
            retval.Add("{0}", (int)data.Quality);
            retval.Add("{0:00}", data.NumberOfSatelitesInUse);
            retval.Add("{0:0.0}", data.HorizontalDilutionOfPrecision);
            // Altitude and geoidal separation are each followed by an M token, matching the unit
            // checks in ParseTokens.
            retval.Add("{0:F1}", data.AltitudeInMeter);
            retval.Add("M");
            retval.Add("{0:F1}", data.GeoidalSeparationInMeter);
            retval.Add("M");
            retval.Add("{0:F1}", data.DifferenceCorrectionAge);
            retval.Add("{0:0000}", data.StationId);
            return retval;
        }

        protected override GpggaData ParseTokens(IList<string> tokens)
        {
            var ci = CultureInfo.InvariantCulture;

            // Fifteen tokens are needed: the identifier at index 0 plus fields up to the station
            // id at index 14.
            if (tokens.Count < 15)
                throw new FormatException();

            if (tokens[10] != "M")
                throw new FormatException("Unit of Altitude must be meter!");

            // An empty geoidal-separation unit is accepted, but the altitude unit must be present.
            if (!string.IsNullOrEmpty(tokens[12]) && tokens[12] != "M")
                throw new FormatException("Unit of GeoidalSeparation must be meter!");

            var retval = new GpggaData
            {
                UtcTime = TokenTools.ParseTime(tokens[1]),
                Latitude = TokenTools.ParseLatitude(tokens[2], tokens[3]),
                Longitude = TokenTools.ParseLongitude(tokens[4], tokens[5]),
                Quality = (Quality) Enum.Parse(typeof(Quality), tokens[6]),
                NumberOfSatelitesInUse = int.Parse(tokens[7]),
            };

            // Empty HDOP and geoidal separation become 0, while empty correction age and station
            // id below become null.
            retval.HorizontalDilutionOfPrecision = string.IsNullOrEmpty(tokens[8]) ? 0 : double.Parse(tokens[8], ci);
            // Altitude has no empty-token fallback, so a blank value throws FormatException.
            retval.AltitudeInMeter = double.Parse(tokens[9], ci);
            retval.GeoidalSeparationInMeter = string.IsNullOrEmpty(tokens[11]) ? 0 : double.Parse(tokens[11], ci);
            retval.DifferenceCorrectionAge = !string.IsNullOrEmpty(tokens[13]) ? double.Parse(tokens[13], ci) : (double?) null;
            retval.StationId = !string.IsNullOrEmpty(tokens[14]) ? int.Parse(tokens[14]) : (int?) null;
            return retval;
        }
    }
}
