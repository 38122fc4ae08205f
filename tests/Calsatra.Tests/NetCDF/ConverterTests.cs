/*
 * Converts a hand-built AD2CP stream to a .nc file and checks the result against the input. The
 * stream is a config string record followed by three profile records one minute apart. The first
 * test reads back the configuration and profiles, adds raw QC, and exports velocity to a MAT file.
 * The second feeds beam velocities that describe a known current and checks the SDU speed,
 * direction and distance axis. Converted writes and converts the stream, Record builds each
 * profile, and AssertMatFile parses the exported MAT v5 bytes by hand.
 */
namespace Calsatra.Tests.NetCDF
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Calsatra.Core.Data.AD2CP.Serializer;
    using Calsatra.Core.Data.Models;
    using Calsatra.Core.QC;
    using Calsatra.NetCDF;
    using Calsatra.NetCDF.CF;
    using Calsatra.NetCDF.SDS.Compliance;
    using Xunit;

    // Ad2cpConverter.Convert sets the driver's global Helper.FirmwareVersion.
    [Collection("Driver.Helper")]
    public class ConverterTests
    {
        private const int Beams = 3;
        private const int Cells = 4;
        /// <summary>
        /// The 123 ms part checks that timestamps keep their sub-second precision through
        /// conversion.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2021, 5, 6, 7, 8, 9, 123);

        /// <summary>
        /// The trailing empty string makes Join end the text with a final CRLF after the XFAVG
        /// line.
        /// </summary>
        private static readonly string Config = string.Join("\r\n",
            "GETID,STR=\"Signature1000\",SN=101234",
            "GETHW,FW=2213,DIGITAL=\"F\"",
            "GETBOARDSENS,HF=1000",
            "GETINST,ORIENT=\"ZUP\"",
            "GETPLAN,MIAVG=600,AVG=1,SA=35",
            "GETAVG,NC=4,CS=0.5,BD=0.2,CY=\"BEAM\",AI=120,NB=3",
            "XFAVG,ROWS=3,COLS=3,M11=1.5,M12=-0.75,M13=-0.75,M21=0,M22=1.3,M23=-1.3,M31=0.35,M32=0.35,M33=0.35",
            "");

        private static AvgData Record(int r)
        {
            var p = new ProfileData { NBeams = Beams, NCells = Cells, Timestamp = Time.AddSeconds(60 * r), CellSize = 0.5f, BlankingDistance = 0.2f };
            p.InitBeamCell(true, true, true, false, false, false, false, true, false);
            for (var i = 0; i < Beams * Cells; i++)
            {
                // Values differ by record and by index; for example r = 2, i = 0 gives (0 − 5 + 2)
                // × 0.01 = −0.03.
                p.Velocity[i] = (i - 5 + r) * 0.01f;
                p.Amplitude[i] = (byte)(60 + i);
                // Arrays are beam-major (index = beam × Cells + cell), so index 1 × 4 + 2 = 6 is
                // beam 1, cell 2; only record 1 gets correlation 20 there, below the threshold 50
                // used later.
                p.Correlation[i] = (byte)(r == 1 && i == 1 * Cells + 2 ? 20 : 90);
            }

            var s = new SensorData { Timestamp = p.Timestamp, Heading = 10f * r, Pitch = 1f, Roll = -1f, Pressure = 10f, Temperature = 12f, SoundSpeed = 1500f, Battery = 12f };
            return new AvgData { ProfileData = p, SensorData = s };
        }

        /// <summary>
        /// record defaults to Record; a test passes its own builder to change the records before
        /// they are serialized.
        /// </summary>
        private static string Converted(string dir, Func<int, AvgData> record = null)
        {
            var raw = Path.Combine(dir, "data.ad2cp");
            var blocks = new[] { new StringDataRecord { ID = 0x10, Content = Config }.Serialize() }
                .Concat(Enumerable.Range(0, 3).Select(r => (record ?? Record)(r).SerializeV3()));
            File.WriteAllBytes(raw, blocks.SelectMany(b => b.RawBytes).ToArray());

            var nc = Path.Combine(dir, "data.nc");
            using (var fs = File.OpenRead(raw))
                Ad2cpConverter.Convert(fs, nc);
            return nc;
        }

        // Job: an AD2CP file converts to a .nc file whose time, velocity and configuration read back equal the
        // input; raw QC added to it flags the one cell of low correlation; the MATLAB export of its velocity reads back.
        [Fact]
        public void Ad2cpFileConvertsGetsRawQCAndExportsToMatlab()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                var nc = Converted(dir);
                using (var ds = DataSet.Open(nc, ResourceOpenMode.Open))
                {
                    var config = ds.GetConfig();
                    // Blanking is compared with (double)0.2f because it is stored as a float and
                    // widening gives a value slightly off 0.2; 0.5 is exact in both types. The
                    // average interval is 120 s, from AI=120.
                    Assert.Equal(new object[] { Beams, Cells, 0.5, (double)0.2f, CoordinateSystem.BEAM, "101234", 1000, 120.0 },
                        new object[] { config.NBeams, config.NCells, config.CellSize, config.BlankingDistance, config.CoordinateSystem, config.HeadId, config.Frequency, ((TimeSpan)config.AverageInterval).TotalSeconds });

                    Assert.Empty(config.RawData);

                    var reader = new ProfileDataReader(ds);
                    Assert.Equal(3, reader.Length);
                    for (var r = 0; r < 3; r++)
                    {
                        var expected = Record(r).ProfileData;
                        var p = reader.Next();
                        Assert.Equal(expected.Timestamp, p.Timestamp);
                        Assert.Equal(expected.Correlation, p.Correlation);
                        for (var i = 0; i < Beams * Cells; i++)
                            Assert.Equal(expected.Velocity[i], p.Velocity[i], 3);
                    }

                    // After the last of the three records, Next returns null.
                    Assert.Null(reader.Next());

                    Writer.AddRawQC(ds, new QCParameters { Checks = QCChecks.LowCorrelationCheck, CorrelationTreshold = 50 });
                    var cellQC = (uint[,])ds["qc_cell"].GetData();
                    var beamQC = (uint[,,])ds["qc_beam"].GetData();
                    // qc_cell is [time, cell] and qc_beam is [time, beam, cell]; both point at
                    // record 1, and the beam array also at beam 1, cell 2, the cell given
                    // correlation 20.
                    Assert.Equal((uint)CurrentQCFlags.LowCorrelation, cellQC[1, 2]);
                    Assert.Equal((uint)CurrentQCFlags.LowCorrelation, beamQC[1, 1, 2]);
                    // OR-ing every cell gives exactly LowCorrelation, and the next line checks
                    // that just one cell is non-zero, so nothing else was flagged.
                    Assert.Equal((uint)CurrentQCFlags.LowCorrelation, cellQC.Cast<uint>().Aggregate((a, b) => a | b));
                    Assert.Equal(1, cellQC.Cast<uint>().Count(q => q != 0));
                    Assert.Equal(50.0, ds["info_qc"].Metadata["correlation_threshold"]);

                    var mat = Path.Combine(dir, "data.mat");
                    // The export runs asynchronously. Both completion and error set the event, so
                    // a failure cannot hang the wait; the 10 s wait then guards against a stall,
                    // and the file check catches a failed export.
                    var done = new ManualResetEventSlim();
                    var export = new MatlabExport(ds, mat);
                    export.ForInclusion("velocity_beams");
                    export.OnCompleeted += (s, e) => done.Set();
                    export.OnError += (s, e) => done.Set();
                    export.Start();
                    Assert.True(done.Wait(10000));
                    AssertMatFile(mat, (double[,,])ds["velocity_beams"].GetData());
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // Job: water at 0.3 m/s along X (the beam velocities that the XFAVG matrix, given by rows, turns into it), heading 90,
        // comes out on the SDU levels as 0.3 m/s toward 90 degrees; the distance axis holds the centres of cells 1 to 4.
        [Fact]
        public void SduVelocityPointsWithTheCurrentAndDistancesStartAtTheFirstCell()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                // Through the XFAVG rows, X = 1.5·0.4/3 + 0.75·0.2/3 + 0.75·0.2/3 = 0.2 + 0.05 +
                // 0.05 = 0.3, Y = 1.3·(−0.2/3) − 1.3·(−0.2/3) = 0, and Z = 0.35·(0.4/3 − 0.4/3) =
                // 0.
                var beams = new[] { 0.4f / 3, -0.2f / 3, -0.2f / 3 };
                var nc = Converted(dir, r =>
                {
                    var d = Record(r);
                    d.SensorData.Heading = 90f;
                    d.SensorData.Pitch = 0f;
                    d.SensorData.Roll = 0f;
                    d.SensorData.Acceleration = new Calsatra.Core.Common.DataVector<float>(0f, 0f, 1f); // tilt and compass valid
                    for (var i = 0; i < Beams * Cells; i++)
                        d.ProfileData.Velocity[i] = beams[i / Cells];
                    return d;
                });
                using (var ds = DataSet.Open(nc, ResourceOpenMode.Open))
                {
                    // Distances run from 0.2 + 0.5·1 = 0.7 to 0.2 + 0.5·4 = 2.2; rounding absorbs
                    // the error of the float 0.2 blanking.
                    Assert.Equal(new[] { 0.7, 1.2, 1.7, 2.2 }, ((double[])ds["distance"].GetData()).Select(d => Math.Round(d, 3)));

                    Writer.AddRawQC(ds, new QCParameters());
                    Writer.AddSDUAndQCVariables(ds, new[] { 1.0, 1.5 }, false, true);
                    // The array is indexed [time, component, level], with component 0 speed, 1
                    // direction and 2 vertical, as the asserts below read it.
                    var sdu = (double[,,])ds["velocity_level_sdu"].GetData();
                    Assert.Equal(0.3, sdu[0, 0, 0], 3);   // speed
                    Assert.Equal(90, sdu[0, 1, 0], 3);    // toward east
                    Assert.Equal(0, sdu[0, 2, 0], 3);     // up
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        // MAT-file v5: 128-byte header, then a miMATRIX element: flags, dimensions, name, real part (column-major).
        private static void AssertMatFile(string path, double[,,] expected)
        {
            using (var r = new BinaryReader(File.OpenRead(path)))
            {
                // The first 116 header bytes are descriptive text.
                Assert.StartsWith("MATLAB 5.0 MAT-file", Encoding.ASCII.GetString(r.ReadBytes(116)));
                // Skips the 8-byte subsystem data offset.
                r.ReadBytes(8);
                Assert.Equal(0x0100, r.ReadInt16());
                // Read as little-endian, the endian indicator comes out as "IM", which shows the
                // file was written little-endian.
                Assert.Equal("IM", Encoding.ASCII.GetString(r.ReadBytes(2)));

                // 14 is the miMATRIX type; the int that follows is its byte count, which the test
                // does not need.
                Assert.Equal(14, r.ReadInt32());
                r.ReadInt32();
                // Reads one sub-element: the type is ignored, the byte count gives the data, and
                // the data is padded to an 8-byte boundary; for example, the 14-byte name is
                // followed by (8 − 14 % 8) % 8 = 2 pad bytes.
                Func<byte[]> element = () =>
                {
                    r.ReadInt32();
                    var data = r.ReadBytes(r.ReadInt32());
                    r.ReadBytes((8 - data.Length % 8) % 8);
                    return data;
                };
                // In the array flags, the low byte 6 marks a double array.
                Assert.Equal(6, BitConverter.ToInt32(element(), 0));
                var dims = element();
                Assert.Equal(new[] { 3, Beams, Cells }, Enumerable.Range(0, 3).Select(i => BitConverter.ToInt32(dims, 4 * i)).ToArray());
                Assert.Equal("velocity_beams", Encoding.ASCII.GetString(element()));
                var real = element();
                for (var t = 0; t < 3; t++)
                    for (var b = 0; b < Beams; b++)
                        for (var c = 0; c < Cells; c++)
                            Assert.Equal(expected[t, b, c], BitConverter.ToDouble(real, 8 * (t + 3 * (b + Beams * c))));
            }
        }
    }
}
