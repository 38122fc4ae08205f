/*
 * Checks CoordinateTransformation on a vector whose answer is known, both in one step and in two,
 * and for one cell of a profile. It also checks NMEA parsing: NMEASentenceReader with a GGA parser
 * receives two sentences, must reject the first on its checksum and parse the second, keeping the
 * fractional seconds.
 */
namespace Calsatra.Tests.Core
{
    using System;
    using Calsatra.Core.Data.Models;
    using Calsatra.Core.Data.Tools;
    using Calsatra.Core.Nmea;
    using Calsatra.Core.Nmea.GP;
    using Xunit;

    public class CoordinateAndNmeaTests
    {
        [Fact]
        public void BeamToXyzToEnuOfAKnownVector()
        {
            // three beams tilted 25 degrees at azimuths 0, 120, 240; water moves along +X
            var ct = new CoordinateTransformation { Heading = 180 };
            // Each row is one beam's tilt and azimuth in degrees.
            ct.SetBeam2Xyz(new double[,] { { 25, 0 }, { 25, 120 }, { 25, 240 } });
            // Water moving at 1 along +X appears on each beam as sin(25°)·cos(azimuth): s, -s/2
            // and -s/2.
            var s = Math.Sin(25 * Math.PI / 180);
            var data = new[] { s, s * Math.Cos(120 * Math.PI / 180), s * Math.Cos(240 * Math.PI / 180) };

            // Clones are passed so that data is still unchanged for the direct BEAM-to-ENU call
            // below, whatever the methods do with their input.
            var xyz = ct.ToXyz(CoordinateSystem.BEAM, (double[])data.Clone(), 3);
            var enu = ct.ToEnu(CoordinateSystem.XYZ, (double[])xyz.Clone(), 3);

            Assert.Equal(new[] { 1.0, 0, 0 }, xyz, new Tolerance());
            // heading 180: X points south
            Assert.Equal(new[] { 0, -1.0, 0 }, enu, new Tolerance());
            // Going straight from BEAM to ENU must give the same result as going through XYZ.
            Assert.Equal(enu, ct.ToEnu(CoordinateSystem.BEAM, data, 3), new Tolerance());

            // one cell of a two-cell profile, beam by beam: cell 1 moves along +X, cell 2 is still and stays so
            var profile = new[] { s, 0, s * Math.Cos(120 * Math.PI / 180), 0, s * Math.Cos(240 * Math.PI / 180), 0 };
            Assert.Equal(new[] { 1.0, 0, 0, 0, 0, 0 }, ct.ToXyz(CoordinateSystem.BEAM, profile, 3, 0), new Tolerance());
        }

        [Fact]
        public void NmeaSentenceWithABadChecksumIsRejectedAndTheTimeKeepsItsFraction()
        {
            var reader = new NMEASentenceReader();
            reader.Parser.Register(new GpggaDataParser());
            // The first sentence carries a checksum that does not match its content, and the
            // second sentence has time 123519.50.
            reader.AppendData("$GPGGA,123519,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*48\r\n");
            reader.AppendData("$GPGGA,123519.50,4807.038,N,01131.000,E,1,08,0.9,545.4,M,46.9,M,,*6C\r\n");

            // The first sentence yields nothing, so the first data returned comes from the second
            // sentence.
            var gga = Assert.IsType<GpggaData>(reader.NextNmeaData());

            Assert.Equal(new TimeSpan(0, 12, 35, 19, 500), gga.UtcTime);
            Assert.Equal(8, gga.NumberOfSatelitesInUse);
            Assert.Equal(545.4, gga.AltitudeInMeter, 3);
            // Both sentences have been used up, so the next call gives null.
            Assert.Null(reader.NextNmeaData());
        }

        /// <summary>
        /// Compares doubles to within 1e-9. Its hash is constant, so Equals alone decides whether
        /// two values match.
        /// </summary>
        private class Tolerance : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1e-9;

            public int GetHashCode(double obj) => 0;
        }
    }
}
