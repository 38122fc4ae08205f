/*
 * Tests the manual QC coordinator end to end against a real .nc file. Prepared builds a small
 * AD2CP file with four records one minute apart, converts it, and adds raw QC and three SDU
 * levels. The test then adds a manual QC span through ManualQCAppCoordinator and reopens the file
 * to check that the span persisted. It removes the span and reopens once more to check that it is
 * gone. Flagged reduces qc_level_sdu to one bool per record. The chart's QCAnnotationsReset
 * counter and Generator.Runs show how many changes made the coordinator ask for a redraw and a
 * rerun.
 */
namespace Calsatra.Tests.ManualQC
{
    using System;
    using System.IO;
    using System.Linq;
    using Calsatra.Core.Data.AD2CP.Serializer;
    using Calsatra.Core.Data.Models;
    using Calsatra.Core.QC;
    using Calsatra.NetCDF;
    using Calsatra.NetCDF.CF;
    using Calsatra.SeaReport.Core;
    using Calsatra.SeaReport.Flow.Controls;
    using Xunit;

    // Ad2cpConverter.Convert sets the driver's global Helper.FirmwareVersion.
    [Collection("Driver.Helper")]
    public class ManualQCAppCoordinatorTests
    {
        /// <summary>
        /// Records are stamped Time plus 0, 1, 2 and 3 minutes, which are 0, 60, 120 and 180 s
        /// after Time; every span in the test is measured against these.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2022, 8, 1, 10, 0, 0);

        /// <summary>
        /// Stub generator that only counts Rerun calls, so the test can check that each accepted
        /// change asks for one rerun.
        /// </summary>
        private class Generator : IDataGenerator
        {
            public int Runs;

            public void Rerun()
            {
                Runs++;
            }
        }

        // The chain the SeaReport host runs: AD2CP file -> .nc -> raw QC -> QC on 3 levels (qc_level_sdu).
        private static string Prepared(string dir)
        {
            // Its GETAVG line gives 3 beams, 4 cells, cell size 0.5 and blanking 0.2, the same as
            // the profile records below, so the header and the records agree.
            var config = new StringDataRecord
            {
                ID = 0x10,
                Content = "GETID,STR=\"Signature1000\",SN=101234\r\nGETHW,FW=2213,DIGITAL=\"F\"\r\nGETBOARDSENS,HF=1000\r\nGETINST,ORIENT=\"ZUP\"\r\n" +
                          "GETPLAN,MIAVG=600,AVG=1,SA=35\r\nGETAVG,NC=4,CS=0.5,BD=0.2,CY=\"BEAM\",AI=120,NB=3\r\n" +
                          "XFAVG,ROWS=3,COLS=3,M11=1.5,M12=-0.75,M13=-0.75,M21=0,M22=1.3,M23=-1.3,M31=0.35,M32=0.35,M33=0.35\r\n",
            };
            // Four records, each of 3 beams × 4 cells = 12 values per array.
            var records = Enumerable.Range(0, 4).Select(r =>
            {
                var p = new ProfileData { NBeams = 3, NCells = 4, Timestamp = Time.AddMinutes(r), CellSize = 0.5f, BlankingDistance = 0.2f };
                p.InitBeamCell(true, true, true, false, false, false, false, true, false);
                for (var i = 0; i < 12; i++)
                {
                    p.Velocity[i] = 0.01f * i;
                    p.Amplitude[i] = 70;
                    // Correlation 90 is above the threshold 50 used below, so raw QC flags nothing
                    // and any flag found in qc_level_sdu comes from manual QC.
                    p.Correlation[i] = 90;
                }

                var s = new SensorData { Timestamp = p.Timestamp, Pitch = 1f, Roll = -1f, Pressure = 10f, Temperature = 12f, SoundSpeed = 1500f, Battery = 12f };
                return new AvgData { ProfileData = p, SensorData = s }.SerializeV3();
            });
            var raw = Path.Combine(dir, "data.ad2cp");
            // The config block must come first, followed by the records; all blocks are joined
            // into one byte stream.
            File.WriteAllBytes(raw, new[] { config.Serialize() }.Concat(records).SelectMany(b => b.RawBytes).ToArray());

            var nc = Path.Combine(dir, "data.nc");
            using (var fs = File.OpenRead(raw))
                Ad2cpConverter.Convert(fs, nc);
            using (var ds = DataSet.Open(nc, ResourceOpenMode.Open))
            {
                Writer.AddRawQC(ds, new QCParameters { Checks = QCChecks.LowCorrelationCheck, CorrelationTreshold = 50 });
                Writer.AddSDUAndQCVariables(ds, new[] { 1.0, 1.5, 2.0 }, false, true);
                // Commit writes the added QC variables to the file before it is closed.
                ds.Commit();
            }

            return nc;
        }

        private static bool[] Flagged(DataSet ds)
        {
            // Reads 4 records × 3 levels from the origin as a [time, level] array.
            var flags = (CurrentQCFlags[,])ds.GetFlagVariable<CurrentQCFlags>("qc_level_sdu").GetData(new int[2], new[] { 4, 3 });
            // A record counts as flagged only if ManualQC is set on all three levels.
            return Enumerable.Range(0, 4).Select(t => Enumerable.Range(0, 3).All(l => flags[t, l].HasFlag(CurrentQCFlags.ManualQC))).ToArray();
        }

        // Job: a manual QC flag set over a time span is written to qc_level_sdu and its comment saved in the
        // file; both read back after reopening; removed, both are gone. A span holding no record and a span
        // overlapping a flagged one are refused and change nothing.
        [Fact]
        public void ManualQCFlagIsAddedReadBackAndRemoved()
        {
            // A unique temp directory per run; the finally block removes it with everything
            // inside.
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            try
            {
                var nc = Prepared(dir);
                var chart = new ChartDataSelector();
                var redrawn = 0;
                chart.QCAnnotationsReset += (s, e) => redrawn++;
                var generator = new Generator();

                using (var ds = DataSet.Open(nc, ResourceOpenMode.Open))
                {
                    var coordinator = new ManualQCAppCoordinator(chart, generator);
                    coordinator.Init(ds);
                    Assert.Empty(coordinator);

                    // The span from 30 s to 150 s holds the records at 60 and 120 s, that is
                    // indexes 1 and 2, which gives the expected flags and StartIndex 1, EndIndex 2
                    // below.
                    coordinator.Add(Time.AddSeconds(30), Time.AddSeconds(150), "fouled");
                    // 10 s to 50 s lies between the records at 0 and 60 s, so it holds none.
                    Assert.Equal("Selected area does not contain data", Assert.ThrowsAny<Exception>(() => coordinator.Add(Time.AddSeconds(10), Time.AddSeconds(50), "x")).Message);
                    // 120 s to 180 s shares 120 to 150 s with the span already added, so it is
                    // refused.
                    Assert.Equal("Overlapping ManualQC Area", Assert.ThrowsAny<Exception>(() => coordinator.Add(Time.AddMinutes(2), Time.AddMinutes(3), "x")).Message);
                    Assert.Equal(new[] { false, true, true, false }, Flagged(ds));
                    // Only the accepted Add counts; the two refused calls raise neither a redraw
                    // nor a rerun.
                    Assert.Equal((1, 1), (redrawn, generator.Runs));
                }

                using (var ds = DataSet.Open(nc, ResourceOpenMode.Open))
                {
                    // A fresh coordinator on the reopened file rebuilds the span from what the
                    // file stored.
                    var coordinator = new ManualQCAppCoordinator(chart, generator);
                    coordinator.Init(ds);
                    var qc = Assert.Single(coordinator);
                    Assert.Equal(("fouled", Time.AddSeconds(30), Time.AddSeconds(150), 1, 2), (qc.Comment, qc.StartTime, qc.EndTime, qc.StartIndex, qc.EndIndex));
                    Assert.Equal(new[] { false, true, true, false }, Flagged(ds));

                    coordinator.Remove(qc);
                    // Remove counts as one more change, one redraw and one rerun.
                    Assert.Equal((2, 2), (redrawn, generator.Runs));
                }

                using (var ds = DataSet.Open(nc, ResourceOpenMode.Open))
                {
                    // After removal, the stored comment list is present but empty, and all flags
                    // are cleared.
                    Assert.Empty(ds.GetObject<System.Collections.Generic.List<ManualQC>>("manualQCComments"));
                    Assert.Equal(new bool[4], Flagged(ds));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
