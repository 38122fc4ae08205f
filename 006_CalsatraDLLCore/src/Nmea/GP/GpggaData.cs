/*
 * Holds the fields of one GPGGA position fix as typed values and does no parsing itself. Its
 * constructor leaves the station id and correction age null and gives Latitude and Longitude fresh
 * default instances, so a new object starts with non-null coordinates.
 */
using System;

namespace Calsatra.Core.Nmea.GP
{
    using System;
    using Calsatra.Core.GISTools;

    public class GpggaData : NMEAData
    {
        /// <summary>
        /// Read by the base constructor call below, so assigning a new value changes the identifier
        /// only of instances created afterwards.
        /// </summary>
        public static string IdStr = "GPGGA";

        public GpggaData() : base(IdStr)
        {
            // Null is kept apart from zero, so a sentence without a differential station stays
            // distinguishable from station 0.
            StationId = null;
            DifferenceCorrectionAge = null;
            Longitude = new Longitude();
            Latitude = new Latitude();
        }

        /// <summary>
        /// Nmea string in UTC time
        /// </summary>
        public TimeSpan UtcTime { get; set; }

        public Latitude Latitude { get; set; }

        public Longitude Longitude { get; set; }

        public Quality Quality { get; set; }

        public int NumberOfSatelitesInUse { get; set; }

        public double HorizontalDilutionOfPrecision { get; set; }

        /// <summary>
        /// Unit: Meter
        /// </summary>
        public double AltitudeInMeter { get; set; }

        /// <summary>
        /// Unit: Meter
        /// </summary>
        public double GeoidalSeparationInMeter { get; set; }

        /// <summary>
        /// Unit: Second
        /// </summary>
        public double? DifferenceCorrectionAge { get; set; }

        public int? StationId { get; set; }
    }
}
