/*
 * Tests DataConversionService.RunExport end to end. Ad2cpFile writes a temporary .ad2cp file made
 * of a configuration string block and average records. Each test exports it to MATLAB, CSV or PD0
 * and reads the output back to compare with the records that went in. ReadMat with Element and
 * Matrix parses the MAT v5 element structure, and ReadPd0 splits a PD0 file into checksummed
 * ensembles. At and Pd0Velocity find data types and velocities inside one ensemble. Export sets
 * the global firmware version, so the class shares the Driver.Helper collection with the command
 * tests.
 */
namespace Calsatra.Tests.SeaConfigCore
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Calsatra.Core.Common;
    using Calsatra.Core.Data.AD2CP;
    using Calsatra.Core.Data.AD2CP.Serializer;
    using Calsatra.Core.Data.Models;
    using Calsatra.Driver.AD2CP.DataModel;
    using Calsatra.Driver.AD2CP.Parser;
    using Calsatra.SeaConfig.Core.Export;
    using Calsatra.SeaConfig.Core.Service;
    using Xunit;
    using Helper = Calsatra.Driver.AD2CP.Parser.Command.Helper;

    /// <summary>A small .ad2cp file written with 006's serializers: the configuration string block, then average records.</summary>
    internal sealed class Ad2cpFile : IDisposable
    {
        /// <summary>
        /// Cells per beam. The configuration text's NC and every index calculation in the tests use
        /// it.
        /// </summary>
        internal const int Cells = 3;

        /// <summary>
        /// Each ensemble counter yields one record, and its position sets the record's time and
        /// values. Counters may repeat, as Beam's 1, 2, 1, 2 do.
        /// </summary>
        public Ad2cpFile(string config, CoordinateSystem cs, params uint[] ensembleCounters)
        {
            // A fresh folder per file keeps exports from different tests apart and lets Dispose
            // remove everything at once.
            Folder = Path.Combine(Path.GetTempPath(), "conv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // The export names come from this file name, e.g. S101234A001_Test.mat,
            // S101234A001_Test.pd0 and the CSV variants.
            FilePath = Path.Combine(Folder, "S101234A001_Test.ad2cp");
            Config = config;
            Records = ensembleCounters.Select((e, i) => Record(e, i, cs)).ToList();
        }

        public string Folder { get; }
        public string FilePath { get; }
        public string Config { get; }
        public List<AvgData> Records { get; }

        public string Out(string name) => Path.Combine(Folder, name);

        /// <summary>
        /// Builds instrument GET replies with NC set to Cells and four BEAMCFGLIST lines whose PHI
        /// runs -180, -90, 0, 90. The lines in more are appended, and the text ends with CRLF.
        /// </summary>
        public static string Text(string fw, string sensor, string name, string coord, params string[] more) => string.Join("\r\n", new[]
        {
            $"ID,STR=\"{name}\",SN=101234",
            $"GETHW,FW={fw},FPGA=172,DIGITAL=\"F\",INTERFACE=\"D\",ANALOG=\"E\",SENSOR=\"{sensor}\"",
            "GETPLAN,MIAVG=600,AVG=1,SA=35,FN=\"Test.ad2cp\",FREQ=1000",
            "BOARDSENSGET,AV=23,NB=4,HF=1000",
            $"GETAVG,NC={Cells},CS=1,BD=0.5,CY=\"{coord}\",AI=120,NB=4,NPING=10",
        }.Concat(Enumerable.Range(1, 4).Select(b => $"BEAMCFGLIST,BEAM={b},THETA=25.00,PHI={(b - 1) * 90 - 180}.00,FREQ=1000,BW=25,BRD=1,HWBEAM={b},ZNOM=60.00"))
         .Concat(more)) + "\r\n";

        private static AvgData Record(uint ensemble, int index, CoordinateSystem cs)
        {
            // Timestamps are 2 seconds apart by index.
            var p = new ProfileData { NBeams = 4, NCells = Cells, Timestamp = new DateTime(2022, 3, 4, 5, 6, index * 2), CellSize = 1f, BlankingDistance = 0.5f, AmbiguityVelocity = 2.5f, EnsembleCounter = ensemble, OriginalCoordinateSystem = cs };
            p.InitBeamCell(true, true, true, false, false, false, false, true, false);
            for (var i = 0; i < 4 * Cells; i++)
            {
                // Velocity index i is beam * Cells + cell, as the tests read it. Record 1, beam 0,
                // cell 0 gets 0.1 - 0.05 = 0.05.
                p.Velocity[i] = 0.1f * index + 0.01f * i - 0.05f;
                p.Amplitude[i] = (byte)(60 + i);
                // Correlation changes only with the record; amplitude changes only with beam and
                // cell.
                p.Correlation[i] = (byte)(80 + index);
            }
            // Heading 10 + index is what the MATLAB and PD0 tests read back as 10 to 13.
            var s = new SensorData { Heading = 10f + index, Pitch = 1.5f, Roll = -2f, Pressure = 10f, Temperature = 12f, SoundSpeed = 1500f, Battery = 12f, Acceleration = new DataVector<float>(0f, 0f, 1f), MagneticFlux = new DataVector<float>(200f, 50f, -300f) };
            return new AvgData { SensorData = s, ProfileData = p };
        }

        /// <summary>Writes the file; <paramref name="spoil"/> may alter a block's bytes (index 0 is the configuration).</summary>
        public void Write(Action<int, byte[]> spoil = null)
        {
            // The configuration goes first as string record 0x10, so spoil's index 0 is the
            // configuration and index k + 1 is Records[k].
            var blocks = new[] { new StringDataRecord { ID = 0x10, Content = Config }.Serialize() }.Concat(Records.Select(r => r.SerializeV3()));
            // Each block's bytes are cloned before spoil sees them, so a spoiled write leaves the
            // records' own RawBytes unchanged for later writes.
            File.WriteAllBytes(FilePath, blocks.SelectMany((b, i) => { var raw = (byte[])b.RawBytes.Clone(); spoil?.Invoke(i, raw); return raw; }).ToArray());
        }

        /// <summary>
        /// Deletes the folder recursively, removing the source file and every export.
        /// </summary>
        public void Dispose() => Directory.Delete(Folder, true);
    }

    [Collection("Driver.Helper")]
    public class ConversionTests
    {
        /// <summary>
        /// Writes the file and sets the global firmware before parsing the configuration. It
        /// returns the task's result, which the MATLAB test expects to equal the number of records.
        /// </summary>
        private static int Export(Ad2cpFile f, ExportFormat format, CoordinateSystem csv = CoordinateSystem.BEAM)
        {
            f.Write();
            Helper.FirmwareVersion = new Version("2213.0");
            var config = new BBPConfigurationParser().ParseConfig(f.Config);
            // Reading Result blocks until the export ends. csv picks the coordinate system of the
            // CSV velocity columns.
            return new DataConversionService().RunExport(format, f.FilePath, f.Folder, config, true, false, false, false, 100, ";", csv,
                CancellationToken.None, new Progress<double>()).Result;
        }

        /// <summary>
        /// With counters 1, 2, 1, 2, the averaged exports halve four records to two.
        /// </summary>
        private static Ad2cpFile Beam() => new Ad2cpFile(Ad2cpFile.Text("2213", "D", "Signature1000", "BEAM"), CoordinateSystem.BEAM, 1, 2, 1, 2);

        /// <summary>Numeric arrays of a MAT v5 file by name (struct fields as "Struct.Field"): dimensions and values.</summary>
        private static Dictionary<string, (int[] Dims, double[] Values)> ReadMat(string path)
        {
            var bytes = File.ReadAllBytes(path);
            // The 128-byte header: text in the first 116 bytes, version 0x0100 at 124, and the
            // endian indicator at 126, which reads IM on a little-endian file.
            Assert.StartsWith("MATLAB 5.0 MAT-file", Encoding.ASCII.GetString(bytes, 0, 116));
            Assert.Equal(0x0100, BitConverter.ToInt16(bytes, 124));
            Assert.Equal("IM", Encoding.ASCII.GetString(bytes, 126, 2));
            var vars = new Dictionary<string, (int[], double[])>();
            var r = new BinaryReader(new MemoryStream(bytes, 128, bytes.Length - 128));
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                var (type, data) = Element(r);
                // Each top-level element must be an miMATRIX (type 14), and its payload is parsed
                // as one matrix.
                Assert.Equal(14, type); // miMATRIX
                Matrix(new BinaryReader(new MemoryStream(data)), null, vars);
            }
            return vars;
        }

        private static (int Type, byte[] Data) Element(BinaryReader r)
        {
            var type = r.ReadInt32();
            // A nonzero upper half of the tag marks the small format. The byte count is in those
            // 16 bits and the data in the next 4 bytes; a 3-byte name uses 3 of them.
            if (type >> 16 != 0)
                return (type & 0xFFFF, r.ReadBytes(4).Take(type >> 16).ToArray()); // small element
            // The normal format is a 4-byte count, then the data, then padding to an 8-byte
            // boundary, so 13 data bytes are followed by 3 skipped.
            var n = r.ReadInt32();
            var data = r.ReadBytes(n);
            r.ReadBytes((8 - n % 8) % 8);
            return (type, data);
        }

        private static void Matrix(BinaryReader r, string name, Dictionary<string, (int[], double[])> vars)
        {
            // The array flags come first, and their first byte is the class.
            var cls = Element(r).Data[0];
            var d = Element(r).Data;
            // The dimensions are int32 values, two for a matrix.
            var dims = Enumerable.Range(0, d.Length / 4).Select(i => BitConverter.ToInt32(d, i * 4)).ToArray();
            var own = Encoding.ASCII.GetString(Element(r).Data);
            // A name passed in by a struct parent wins over the element's own name. Top-level
            // matrices pass null and use their own.
            name = name ?? own;
            if (cls == 2) // mxSTRUCT: field name length, names, then one matrix per field
            {
                // Field names are fixed-width, NUL-padded to len bytes, so the field count is the
                // name block's length divided by len.
                var len = BitConverter.ToInt32(Element(r).Data, 0);
                var names = Element(r).Data;
                for (var i = 0; i < names.Length / len; i++)
                    Matrix(new BinaryReader(new MemoryStream(Element(r).Data)), name + "." + Encoding.ASCII.GetString(names, i * len, len).TrimEnd('\0'), vars);
                return;
            }
            var (t, v) = Element(r);
            // Only real parts of type 7 (single) and 9 (double) are decoded; any other type is
            // stored with no values.
            vars[name] = (dims, t == 7 ? Enumerable.Range(0, v.Length / 4).Select(i => (double)BitConverter.ToSingle(v, i * 4)).ToArray()
                : t == 9 ? Enumerable.Range(0, v.Length / 8).Select(i => BitConverter.ToDouble(v, i * 8)).ToArray() : new double[0]);
        }

        /// <summary>The ensembles of a PD0 file; each one's header id and byte-sum checksum checked.</summary>
        private static List<byte[]> ReadPd0(string path)
        {
            var b = File.ReadAllBytes(path);
            var list = new List<byte[]>();
            for (var p = 0; p < b.Length;)
            {
                // Every ensemble starts with 0x7F7F. The size at offset 2 counts everything except
                // the 2-byte checksum that follows.
                Assert.Equal(0x7F7F, BitConverter.ToUInt16(b, p));
                int size = BitConverter.ToUInt16(b, p + 2);
                var e = b.Skip(p).Take(size + 2).ToArray();
                // The checksum is the sum of the first size bytes, truncated to 16 bits.
                Assert.Equal((ushort)e.Take(size).Sum(x => x), BitConverter.ToUInt16(e, size));
                list.Add(e);
                // Ensembles lie back to back, so the next one starts right after the checksum.
                p += size + 2;
            }
            return list;
        }

        /// <summary>
        /// Byte 5 holds the number of data types. Their UInt16 offsets start at byte 6; the tests
        /// use type 0 as fixed leader, 1 as variable leader and 2 as velocity.
        /// </summary>
        private static int At(byte[] ensemble, int type) => BitConverter.ToUInt16(ensemble, 6 + 2 * type);

        /// <summary>
        /// Skips the velocity block's 2-byte id. Values are stored cell by cell with 4 beams each,
        /// while the source records are beam-major.
        /// </summary>
        private static short Pd0Velocity(byte[] e, int beam, int cell) => BitConverter.ToInt16(e, At(e, 2) + 2 + 2 * (cell * 4 + beam));

        [Fact]
        public void RunExport_Matlab_WritesTheVelocitiesIntoTheDataStruct()
        {
            using (var f = Beam())
            {
                Assert.Equal(4, Export(f, ExportFormat.Matlab));

                var vars = ReadMat(f.Out("S101234A001_Test.mat"));
                for (var beam = 0; beam < 4; beam++)
                {
                    var (dims, values) = vars["Data.Average_VelBeam" + (beam + 1)];
                    // Rows are ensembles and columns are cells.
                    Assert.Equal(new[] { 4, Ad2cpFile.Cells }, dims);
                    for (var e = 0; e < 4; e++)
                        for (var c = 0; c < Ad2cpFile.Cells; c++)
                            Assert.Equal(f.Records[e].ProfileData.Velocity[beam * Ad2cpFile.Cells + c], values[e + 4 * c], 3);
                }
                // Rounded to 2 decimals to absorb single-precision error.
                Assert.Equal(new double[] { 10, 11, 12, 13 }, vars["Data.Average_Heading"].Values.Select(h => Math.Round(h, 2)));
                Assert.True(File.Exists(f.Out("S101234A001_Test_avgd.mat")));
                // the averaged file keeps its data: two ensembles (counters 1, 2, 1, 2)
                Assert.Equal(new[] { 2, Ad2cpFile.Cells }, ReadMat(f.Out("S101234A001_Test_avgd.mat"))["Data.Average_VelBeam1"].Dims);
            }
        }

        [Fact]
        public void RunExport_Csv_WritesOneRowPerRecordWithTheChosenCoordinateColumns()
        {
            using (var f = Beam())
            {
                Export(f, ExportFormat.Csv);

                // only the files that got data stay; the averaged file carries _avgd
                Assert.Equal(new[] { "S101234A001_Test.ad2cp", "S101234A001_TestA0_1.csv", "S101234A001_TestA0_avgd.csv" },
                    Directory.GetFiles(f.Folder).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal));
                var lines = File.ReadAllLines(f.Out("S101234A001_TestA0_1.csv"));
                // A header row plus one row per record.
                Assert.Equal(5, lines.Length);
                var header = lines[0].Split(';');
                // Eight scalar columns, then velocities cell by cell, named Vel<beam>#<cell>.
                Assert.Equal(new[] { "DateTime", "EnsembleCount", "Battery", "Heading", "Pitch", "Roll", "Pressure", "Temperature", "Vel1#1", "Vel2#1", "Vel3#1", "Vel4#1", "Vel1#2" }, header.Take(13));
                // The last column is the correlation of beam 4 in cell 3.
                Assert.Equal("Corr4#3", header.Last());
                for (var e = 0; e < 4; e++)
                {
                    var row = lines[e + 1].Split(';');
                    Assert.Equal(header.Length, row.Length);
                    Assert.Equal(f.Records[e].ProfileData.EnsembleCounter.ToString(), row[1]);
                    for (var c = 0; c < Ad2cpFile.Cells; c++)
                        for (var b = 0; b < 4; b++)
                            Assert.Equal(f.Records[e].ProfileData.Velocity[b * Ad2cpFile.Cells + c], double.Parse(row[8 + c * 4 + b]), 3);
                }

                // a record with percent good and altimeter data: each value stands under its own heading
                var rec = f.Records[0];
                rec.ProfileData.PercentGood = new byte[] { 91, 92, 93 };
                rec.ProfileData.AltimeterDistanceLE = 7.5f;
                // Used directly: configuration first, then the record, then Flush before the file
                // is read.
                var exporter = new CsvExporter(f.Out("pg.csv")) { CoordSystem = CoordinateSystem.BEAM };
                exporter.SetConfig(new BBPConfigurationParser().ParseConfig(f.Config));
                exporter.AppendData(rec);
                exporter.Flush();
                var pg = File.ReadAllLines(f.Out("pg.csv")).Select(l => l.Split(';')).ToArray();
                // Columns are found by header name, so the check does not depend on where the
                // exporter places them.
                Assert.Equal("91", pg[1][Array.IndexOf(pg[0], "PercentageGood#1")]);
                Assert.Equal("7.5", pg[1][Array.IndexOf(pg[0], "AltimeterDistanceLE")]);
            }
        }

        [Fact]
        public void RunExport_Pd0_WritesEnsemblesWithHeaderLeadersAndVelocities()
        {
            using (var f = Beam())
            {
                // All records get 10.25; the variable leader stores this as 10250.
                f.Records.ForEach(r => r.SensorData.Pressure = 10.25f);
                Export(f, ExportFormat.Pd0);

                var ensembles = ReadPd0(f.Out("S101234A001_Test.pd0"));
                Assert.Equal(4, ensembles.Count);
                for (var n = 0; n < 4; n++)
                {
                    var e = ensembles[n];
                    Assert.Equal(5, e[5]); // fixed and variable leader, velocity, correlation, amplitude
                    int fl = At(e, 0), vl = At(e, 1);
                    // Fixed leader id 0x0000, then firmware 2213 split into 8 and 165.
                    Assert.Equal(0x0000, BitConverter.ToUInt16(e, fl));
                    Assert.Equal(2213 >> 8, e[fl + 2]);
                    Assert.Equal(2213 & 0xFF, e[fl + 3]);
                    // Beams at +8, cells at +9 and cell size in cm at +12, so 1 m gives 100.
                    Assert.Equal(4, e[fl + 8]);
                    Assert.Equal(Ad2cpFile.Cells, e[fl + 9]);
                    Assert.Equal(100, BitConverter.ToUInt16(e, fl + 12)); // cell size, cm
                    // Variable leader id 0x0080. The number at +2 is the ensemble's position n,
                    // not the record's counter from 1, 2, 1, 2.
                    Assert.Equal(0x0080, BitConverter.ToUInt16(e, vl));
                    Assert.Equal(n, BitConverter.ToUInt16(e, vl + 2));
                    Assert.Equal((10 + n) * 100, BitConverter.ToUInt16(e, vl + 18)); // heading, 0.01 deg
                    Assert.Equal(10250u, BitConverter.ToUInt32(e, vl + 48)); // pressure, decapascal
                    // Velocity block id 0x0100.
                    Assert.Equal(0x0100, BitConverter.ToUInt16(e, At(e, 2)));
                    for (var c = 0; c < Ad2cpFile.Cells; c++)
                        for (var b = 0; b < 4; b++)
                            Assert.InRange(Pd0Velocity(e, b, c) - 1000 * f.Records[n].ProfileData.Velocity[b * Ad2cpFile.Cells + c], -1, 1);
                }
            }
        }

        [Fact]
        public void RunExport_Averaging_MeansEachEnsembleBinAndHalvesTheEnsembles()
        {
            using (var f = Beam())
            {
                // Records 0 and 1 form averaged ensemble 0, so their headings lie on either side
                // of north.
                f.Records[0].SensorData.Heading = 350f;
                f.Records[1].SensorData.Heading = 20f;
                Export(f, ExportFormat.Pd0);

                Assert.Equal(4, ReadPd0(f.Out("S101234A001_Test.pd0")).Count);
                var averaged = ReadPd0(f.Out("S101234A001_Test_avgd.pd0"));
                Assert.Equal(2, averaged.Count);
                // headings are averaged as angles: 350 and 20 give 5, not 185
                Assert.Equal(500, BitConverter.ToUInt16(averaged[0], At(averaged[0], 1) + 18));
                for (var c = 0; c < Ad2cpFile.Cells; c++)
                    for (var b = 0; b < 4; b++)
                    {
                        var i = b * Ad2cpFile.Cells + c;
                        // Averaged ensemble 1 is the mean of records 2 and 3. In mm/s that is 1000
                        // * (a + b) / 2 = 500 * (a + b).
                        Assert.InRange(Pd0Velocity(averaged[1], b, c) - 500 * (f.Records[2].ProfileData.Velocity[i] + f.Records[3].ProfileData.Velocity[i]), -1, 1);
                    }
            }
        }

        [Fact]
        public void RunExport_RefusesAFileWithTwoConfigurationsOrWithoutData()
        {
            using (var f = Beam())
            {
                f.Write();
                // A second configuration block that differs only in NC.
                var second = new StringDataRecord { ID = 0x10, Content = f.Config.Replace("NC=3", "NC=4") }.Serialize().RawBytes;
                File.WriteAllBytes(f.FilePath, File.ReadAllBytes(f.FilePath).Concat(second).Concat(f.Records[0].SerializeV3().RawBytes).ToArray());
                // With a null configuration the service reads the configuration from the file,
                // where it meets both blocks.
                var run = new DataConversionService().RunExport(ExportFormat.Csv, f.FilePath, f.Folder, null, false, false, false, false, 100, ";", CoordinateSystem.BEAM, CancellationToken.None, new Progress<double>());
                // The task faults, so Wait wraps the exception in an AggregateException and the
                // message is on the inner exception.
                Assert.Contains("multiple configurations", Assert.Throws<AggregateException>(() => run.Wait()).InnerException.Message);

                // A file holding only the configuration block, with no records.
                File.WriteAllBytes(f.FilePath, new StringDataRecord { ID = 0x10, Content = f.Config }.Serialize().RawBytes);
                run = new DataConversionService().RunExport(ExportFormat.Csv, f.FilePath, f.Folder, null, false, false, false, false, 100, ";", CoordinateSystem.BEAM, CancellationToken.None, new Progress<double>());
                Assert.Equal("No data in file.", Assert.Throws<AggregateException>(() => run.Wait()).InnerException.Message);
            }
        }
    }
}
