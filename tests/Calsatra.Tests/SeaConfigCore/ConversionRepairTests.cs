/*
 * Checks that FileRepairService finds and repairs faults in AD2CP recordings written by the
 * Ad2cpFile helper. Each test writes a recording, reads the fault flags from CheckForBugs, and
 * passes those flags to RunRepair, which writes a second file. That file is then decoded with
 * Builder and compared with the records the helper wrote. One test covers the Z-cell fault
 * together with a record whose checksum is broken. The other covers the magnetometer temperature
 * fault, which needs a matching entry in a compensation JSON file.
 */
namespace Calsatra.Tests.SeaConfigCore
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Calsatra.Core.Data.AD2CP;
    using Calsatra.Core.Data.Models;
    using Calsatra.SeaConfig.Core.Service;
    using Xunit;

    public class ConversionRepairTests
    {
        [Fact]
        public void RunRepair_FixesZCellDataIntoAFixedFileThatDecodesWhole()
        {
            // The header text gains ZCELL=1 after NPING=10, which is what makes CheckForBugs
            // report the Z-cell fault; the trailing numbers 1 to 4 come back as the ensemble
            // counters checked below.
            using (var f = new Ad2cpFile(Ad2cpFile.Text("10002", "D", "Signature1000 Z-cell", "XYZ").Replace("NPING=10", "NPING=10,ZCELL=1"), CoordinateSystem.XYZ, 1, 2, 3, 4))
            {
                // the third record is planted with a bad checksum
                f.Write((i, raw) => { if (i == 3) raw[raw.Length - 1] ^= 0xFF; });
                var service = new FileRepairService();

                var bugs = service.CheckForBugs(f.FilePath, false, false);
                Assert.True(bugs.HasBug && bugs.HasZCellBug);
                Assert.False(bugs.HasFWBug || bugs.HasFWMagTempBug || bugs.HasSWBug);
                // The firmware text 10002 becomes the major part of the detected version, with
                // minor and build at zero.
                Assert.Equal(new Version(10002, 0, 0), bugs.FirmwareVersion);

                var fixedPath = f.Out("S101234A001_Test_fixed.ad2cp");
                // Wait blocks until the repair task ends; a failure inside it surfaces as an
                // AggregateException, as the next test relies on.
                service.RunRepair(f.FilePath, fixedPath, bugs, CancellationToken.None, null).Wait();

                // every block of the fixed file passes its checksums
                Assert.Equal(new FileInfo(fixedPath).Length, Builder.BlockEnumerableFromFile(fixedPath, 524288).Sum(b => (long)b.RawBytes.Length));
                // The decoded list starts with the configuration string record and then the
                // ZCELLCORRECTED marker the repair adds, ahead of the data records.
                var records = Builder.DataEnumerableFromFile(fixedPath).ToList();
                Assert.Equal(f.Config.TrimEnd('\r', '\n'), ((StringDataRecord)records[0]).Content.TrimEnd('\r', '\n', '\0'));
                Assert.StartsWith("ZCELLCORRECTED,FIXED=\"true\"", ((StringDataRecord)records[1]).Content);
                var avg = records.OfType<AvgData>().ToList();
                // Counter 3 is absent: the record with the broken checksum is left out of the
                // fixed file, while its neighbours keep their counters.
                Assert.Equal(new uint[] { 1, 2, 4 }, avg.Select(a => a.ProfileData.EnsembleCounter));
                // The surviving averages are paired with the helper's records 0, 1 and 3, the ones
                // whose counters 1, 2 and 4 remain.
                foreach (var (a, source) in avg.Zip(new[] { 0, 1, 3 }.Select(i => f.Records[i].ProfileData.Velocity)))
                {
                    // XYZ: the first values of beams 1 and 2 change places, the rest stay
                    var expected = (float[])source.Clone();
                    (expected[0], expected[Ad2cpFile.Cells]) = (source[Ad2cpFile.Cells], source[0]);
                    Assert.Equal(expected.Select(v => Math.Round(v, 3)), a.ProfileData.Velocity.Select(v => Math.Round(v, 3)));
                }

                // the identifier block marks the file as done
                Assert.False(service.CheckForBugs(fixedPath, false, false).HasBug);
            }
        }

        [Fact]
        public void MagnetometerRepair_NeedsTheInstrumentsEntryAndWritesTheHeadingTheAnalysisPredicts()
        {
            // A Signature1000 recording in BEAM coordinates with firmware text 2210 and three
            // records, which CheckForBugs reports as having both magnetometer-related firmware
            // faults.
            using (var f = new Ad2cpFile(Ad2cpFile.Text("2210", "J-1", "Signature1000", "BEAM"), CoordinateSystem.BEAM, 1, 2, 3))
            {
                // Pitch and roll are zeroed so the heading depends only on the horizontal flux,
                // keeping the expected heading a plain arctangent.
                foreach (var r in f.Records)
                {
                    r.SensorData.Pitch = 0f;
                    r.SensorData.Roll = 0f;
                }
                f.Write();
                var service = new FileRepairService();
                var bugs = service.CheckForBugs(f.FilePath, false, false);
                Assert.True(bugs.HasFWBug && bugs.HasFWMagTempBug);
                var fixedPath = f.Out("S101234A001_Test_fixed.ad2cp");

                // the bundled MagTempComp.json is read, and holds no entry for this instrument (the serializer writes serial 666)
                var refused = Assert.Throws<AggregateException>(() => service.RunRepair(f.FilePath, fixedPath, bugs, CancellationToken.None, null).Wait());
                Assert.Equal("No correction file entry found for instrument 666.", refused.InnerException.Message);

                // X drifts by 1 count per degree: at 0 degrees it is corrected by +22 (the 22 degree reference)
                var custom = f.Out("MagTempComp.json");
                // The entry's InstrumentSerialNumber matches the serial the analysis reports, so
                // the repair now finds coefficients for this instrument.
                File.WriteAllText(custom, "{\"Records\":[{\"InstrumentSerialNumber\":\"666\",\"Px\":[1,0],\"Py\":[0],\"Pz\":[0]}]}");

                // as the repair window calls it
                var summary = service.AnalyseHeadingCorrection(f.FilePath, bugs, custom, maxBlocks: 0, cancellationToken: CancellationToken.None, progress: null);
                service.RunRepair(f.FilePath, fixedPath, bugs, CancellationToken.None, null, custom).Wait();

                // level and facing up (status 0): heading from X and -Y
                var expected = 360 - Math.Atan2(50, 222) * 180 / Math.PI;
                Assert.Equal(3, summary.Samples.Count);
                Assert.Equal(666u, summary.InstrumentSerialNumber);
                var avg = Builder.DataEnumerableFromFile(fixedPath).OfType<AvgData>().ToList();
                Assert.Equal(3, avg.Count);
                for (var i = 0; i < 3; i++)
                {
                    // The analysis keeps the recorded headings 10, 11 and 12 as originals, while
                    // all three corrected values collapse to the same heading.
                    Assert.Equal(10 + i, summary.Samples[i].OriginalHeadingDeg, 2);
                    Assert.Equal(expected, summary.Samples[i].CorrectedHeadingDeg, 2);
                    Assert.Equal(expected, avg[i].SensorData.Heading.Value, 2);
                    // Z sign flipped (firmware bug), X compensated
                    Assert.Equal(new[] { 222f, 50f, 300f }, avg[i].SensorData.MagneticFlux.Data);
                }
            }
        }
    }
}
