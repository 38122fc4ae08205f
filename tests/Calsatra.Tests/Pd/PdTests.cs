/*
 * Exercises decoding of the PD binary format: a configuration of hardware, head and user chunks
 * followed by AWAC-style records. Config and Record build valid bytes through the PdConfig setters
 * and PdSerializer, and PdFile lays them out in file order. Each test then feeds the same bytes to
 * a different consumer: Builder's file enumeration, the profile deserializers, the stream
 * extensions ReadPdConfig and QuickGetConfig, or the PreProcess summary pass. CurrentQC and
 * CompassOffsetAdj are tested on hand-built model objects with no bytes involved.
 */
namespace Calsatra.Tests.Pd
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Calsatra.Core.Data.Models;
    using Calsatra.Core.Data.Pd;
    using Calsatra.Core.Data.Pd.Convert;
    using Calsatra.Core.Data.Pd.Extensions;
    using Calsatra.Core.Data.Pd.Models;
    using Calsatra.Core.QC;
    using Xunit;
    using PdInstrumentConfiguration = Calsatra.Core.Data.Pd.Models.InstrumentConfiguration;
    using PdProfileData = Calsatra.Core.Data.Pd.Models.ProfileData;
    using PdSensorData = Calsatra.Core.Data.Pd.Models.SensorData;

    public class PdTests
    {
        /// <summary>
        /// Record i is stamped Start plus 10 i minutes, so records 0 to 2 span 20 minutes.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2021, 3, 15, 13, 40, 0);

        // 1 MHz, 3 beams, 4 cells of 1 m after 0.5 m blanking, ENU
        private static PdConfig Config()
        {
            var config = new PdConfig();
            // The board id text goes in at offset 4 of the hardware chunk and is read back as
            // BoardId.
            Encoding.ASCII.GetBytes("WPR 1234").CopyTo(config.GetHardwareConfig(), 4);
            var head = config.GetHeadConfig();
            // Written as 1000 in the head chunk; the decoded configuration reports Frequency
            // 1000000.
            BitConverter.GetBytes((ushort)1000).CopyTo(head, 6);
            // The beam-to-XYZ matrix as signed integers. Decoding divides each by 4096, as the
            // 6461 / 4096.0 and -5596 / 4096.0 assertions show.
            short[] beamToXyz = { 6461, -3231, -3231, 0, -5596, 5596, 1506, 1506, 1506 };
            for (var i = 0; i < 9; i++)
                BitConverter.GetBytes(beamToXyz[i]).CopyTo(head, 30 + i * 2);
            // Beam count, read back as NBeams 3.
            BitConverter.GetBytes((ushort)3).CopyTo(head, 220);
            config.SetNCells(4);
            config.SetCellSize(1f);
            config.SetBlankingDistance(0.5f);
            config.SetCoordinateSystem(0);
            config.SetAverageInterval(60);
            config.SetMeasurementInterval(600);
            config.SetSalinity(35f);
            // Called after the last setter. Changing a user-config byte afterwards makes
            // QuickGetConfig report a checksum mismatch, as a later test shows.
            Assert.True(config.Update());
            return config;
        }

        private static byte[] Record(int i)
        {
            // Heading and pressure depend on i so decoded records can be told apart; record 2 has
            // heading 92 and pressure 12.
            var sensor = new PdSensorData
            {
                Timestamp = Start.AddMinutes(10 * i), Error = PdErrors.None, Status = PdStatusBits.None, Analog = new ushort?[2],
                Battery = 12.5, SoundSpeed = 1500.5, Heading = 90 + i, Pitch = 1.5, Roll = -2.5, Pressure = 10 + i, Temperature = 8.25
            };
            // There are 12 beam-cell values. Velocity is (v - 6) * 0.01 + i * 0.1, so record 2
            // starts at -0.06 + 0.2 = 0.14. Amplitude is 100 - a - i.
            var profile = new PdProfileData
            {
                NBeams = 3, NCells = 4,
                Velocity = Enumerable.Range(0, 12).Select(v => (v - 6) * 0.01 + i * 0.1).ToArray(),
                Amplitude = Enumerable.Range(0, 12).Select(a => (byte)(100 - a - i)).ToArray()
            };
            return PdSerializer.SerilizeAsAWAC(sensor, profile);
        }

        // config chunks (hardware, head, user) and the given records
        private static byte[] PdFile(PdConfig config, params byte[][] records)
        {
            // The chunks go in the order hardware, head, user. The user-config offset in the
            // checksum test depends on this order.
            return config.GetHardwareConfig().Concat(config.GetHeadConfig()).Concat(config.GetUserConfig())
                .Concat(records.SelectMany(r => r)).ToArray();
        }

        [Fact]
        public void PdFileDecodesThroughTheBuilderAndABadRecordIsSkipped()
        {
            var damaged = Record(1);
            // Flipping one byte inside record 1 keeps that record from decoding, so only records 0
            // and 2 are expected to come through.
            damaged[40] ^= 0xFF;
            var path = Path.GetTempFileName();
            // a record ahead of the configuration (a stream joined mid-way) is passed over
            File.WriteAllBytes(path, Record(3).Concat(PdFile(Config(), Record(0), damaged, Record(2))).ToArray());

            List<BaseData> data;
            try
            {
                // ToList drains the enumerator inside the try, so reading is finished before the
                // finally deletes the file.
                data = Builder.DataEnumerableFromFile(path).ToList();
            }
            finally
            {
                File.Delete(path);
            }

            // The configuration is the first item yielded, ahead of every record.
            var config = Assert.IsType<InstrumentConfiguration<PdConfig>>(data[0]);
            Assert.Equal(4, config.NCells);
            Assert.Equal(3, config.NBeams);
            Assert.Equal(1000000, config.Frequency);
            Assert.Equal("WPR 1234", config.BoardId);
            Assert.Equal(CoordinateSystem.ENU, config.CoordinateSystem);
            Assert.Equal(600, config.MeasurementInterval.TotalSeconds);
            Assert.Equal(6461 / 4096.0, config.BeamToXYZMatrix[0, 0], 4);

            var sensors = data.OfType<Calsatra.Core.Data.Models.SensorData>().ToList();
            var profiles = data.OfType<Calsatra.Core.Data.Models.ProfileData>().ToList();
            // Two of each: Record(3) ahead of the configuration and the damaged record 1 are both
            // dropped, so index 1 is record 2.
            Assert.Equal(2, sensors.Count);
            Assert.Equal(2, profiles.Count);
            Assert.Equal(Start.AddMinutes(20), sensors[1].Timestamp);
            Assert.Equal(92, sensors[1].Heading.Value, 3);
            Assert.Equal(-2.5, sensors[1].Roll.Value, 3);
            Assert.Equal(8.25, sensors[1].Temperature.Value, 3);
            Assert.Equal(1500.5, sensors[1].SoundSpeed.Value, 2);
            // The expected amplitudes come from deserializing the written bytes, so the builder's
            // output is compared with the format's own reading of them.
            var written = new PdProfileData().Deserialize(Record(2), 4, CoordinateSystem.ENU, 3);
            Assert.Equal(written.Amplitude, profiles[1].Amplitude);
            for (var i = 0; i < 12; i++)
                Assert.Equal((i - 6) * 0.01 + 0.2, profiles[1].Velocity[i], 3);
        }

        [Fact]
        public void HrProfileTakesItsCellCountFromTheRecord()
        {
            const int beams = 3, cells = 2; // the configuration says 4 cells
            // Room for a 54-byte header, a 2-byte velocity and 1-byte amplitude per beam-cell,
            // beams * cells more bytes left zero, and 2 trailing bytes: 80 in all.
            var rec = new byte[54 + beams * cells * 4 + 2];
            rec[0] = 0xA5;
            rec[1] = 0x2A;
            // The size field holds the length in 16-bit words, so 80 bytes gives 40.
            BitConverter.GetBytes((ushort)(rec.Length / 2)).CopyTo(rec, 2);
            Calsatra.Core.Common.PdTools.DateTimeToClock(Start).CopyTo(rec, 4);
            // The beam and cell counts sit at bytes 34 and 35. The 2 cells here override the 4
            // passed to Deserialize below.
            rec[34] = beams;
            rec[35] = cells;
            for (var i = 0; i < beams * cells; i++)
            {
                // Velocity i is stored as 100 i. Index 5 holds 500 and decodes to 0.5, so raw
                // values are divided by 1000.
                BitConverter.GetBytes((short)(100 * i)).CopyTo(rec, 54 + 2 * i);
                // The amplitudes follow the velocity block at 50 + i, so index 5 is 55.
                rec[54 + beams * cells * 2 + i] = (byte)(50 + i);
            }

            var p = new PdProfileData().Deserialize(rec, 4, CoordinateSystem.BEAM, 3);
            Assert.Equal(2, p.NCells);
            Assert.Equal(0.5, p.Velocity[5], 3);
            Assert.Equal((byte)55, p.Amplitude[5]);

            // The serializer reads the same bytes into the core ProfileData and must also take its
            // cell count from the record.
            var q = Calsatra.Core.Data.Pd.Serializer.ProfileSerializer.Deserialize(new Calsatra.Core.Data.Models.ProfileData(), rec, 4, CoordinateSystem.BEAM, 3);
            Assert.Equal(2, q.NCells);
        }

        [Fact]
        public void ReadPdConfigGivesCellsCellSizeAndBeamsAndQuickGetConfigRefusesABadChecksum()
        {
            var file = PdFile(Config(), Record(0));
            var stream = new MemoryStream(file);

            var config = stream.ReadPdConfig();
            Assert.Equal(4, config.GetNCells());
            Assert.Equal(1.0, config.GetCellSize(), 2);
            Assert.Equal(0.5, config.GetBlankingDistance(), 2);
            Assert.Equal(3, config.GetNBeams());
            // Turns the raw chunks into the model, with the beam matrix as a jagged array scaled
            // by 4096.
            var ic = config.ToInstrumentConfig();
            Assert.Equal(3, ic.NBeams);
            Assert.Equal(35, ic.Salinity, 3);
            Assert.Equal(-5596 / 4096.0, ic.BeamToXYZMatrix[1][1], 4);

            Assert.NotNull(stream.QuickGetConfig());
            // The index skips the 48-byte hardware and 224-byte head chunks. MemoryStream wraps
            // the array without copying, so the stream sees this write.
            file[48 + 224 + 34] = 5; // user config: number of cells, checksum no longer matches
            // A checksum mismatch gives null rather than an exception.
            Assert.Null(stream.QuickGetConfig());
        }

        [Fact]
        public void CurrentQCFlagsLowCorrelationBelowTheSurfaceOnly()
        {
            // Cells of 1 m after 0.5 m blanking. Pressure 3.0 with UP orientation puts the surface
            // between the second and third cells, as the expected flags show.
            var ic = new PdInstrumentConfiguration { NBeams = 3, NCells = 4, CellSize = 1, BlankingDistance = 0.5, Frequency = 1000000 };
            var profile = new PdProfileData
            {
                NBeams = 3, NCells = 4, Velocity = new double[12],
                Amplitude = Enumerable.Repeat((byte)120, 12).ToArray(), Correlation = Enumerable.Repeat((byte)90, 12).ToArray()
            };
            profile.Correlation[1 * 4 + 1] = 20; // beam 1, second cell (2.5 m)
            profile.Correlation[0 * 4 + 3] = 20; // beam 0, fourth cell (4.5 m): above the surface
            var sensor = new PdSensorData { Pressure = 3.0, Status = PdStatusBits.None };
            // Only the two enabled checks run. With a threshold of 50, the 20 values are flagged
            // and the 90 values are not.
            var parameters = new QCParameters
            {
                ExpectedOrientation = PdOrientation.UP, CorrelationTreshold = 50,
                Checks = QCChecks.LowCorrelationCheck | QCChecks.SurfacePressureCheck
            };

            var qc = new CurrentQC(ic);
            // Calculate fills qc.QC with BeamQC per beam and cell, and CellQC per cell.
            qc.Calculate(sensor, profile, parameters);

            var lowCorrelation = (uint)CurrentQCFlags.LowCorrelation;
            var aboveSurface = (uint)CurrentQCFlags.OutsideWaterPressure;
            Assert.Equal(lowCorrelation, qc.QC.BeamQC[1, 1]);
            // CellQC combines the beams: cell 2 carries beam 1's low correlation, and cells 3 and
            // 4 carry OutsideWaterPressure.
            Assert.Equal(new[] { 0u, lowCorrelation, aboveSurface, aboveSurface }, qc.QC.CellQC);
            // Beam 0's low correlation in the fourth cell is not flagged, because that cell is
            // already above the surface.
            Assert.Equal(0u, qc.QC.BeamQC[0, 3]);
        }

        [Fact]
        public void CompassOffsetAdjTurnsAnEnuVelocity()
        {
            var profile = new PdProfileData
            {
                NBeams = 3, NCells = 1, OriginalCoordinateSystem = CoordinateSystem.ENU, Velocity = new[] { 1.0, 0.0, 0.2 }
            };

            // A positive offset turns the horizontal pair clockwise, so (1, 0) becomes (0, -1).
            // The vertical 0.2 stays, and the coordinate system stays ENU.
            profile.CompassOffsetAdj(90);

            Assert.Equal(CoordinateSystem.ENU, profile.OriginalCoordinateSystem);
            Assert.Equal(0.0, profile.Velocity[0], 6);  // east turned by 90 degrees is south
            Assert.Equal(-1.0, profile.Velocity[1], 6);
            Assert.Equal(0.2, profile.Velocity[2], 6);
        }

        [Fact]
        public void PreScanSummaryCountsTheRecordsAndAveragesTheAmplitudePerCell()
        {
            var stream = new MemoryStream(PdFile(Config(), Record(0), Record(1), Record(2)));

            var pre = new PreProcess(stream, PreProcess.CreateDecoder(), true);
            // Next is called until it returns false, so every record has been read before Summary
            // and AmpProfile are checked.
            while (pre.Next())
            {
            }

            Assert.Equal(3, pre.Summary.NMeasurements);
            Assert.Equal(Start, pre.Summary.FirstTime);
            Assert.Equal(Start.AddMinutes(20), pre.Summary.LastTime);
            // Three records 10 minutes apart with none missing count as continuous.
            Assert.True(pre.Summary.IsContinuous);
            // Pressure is 10 + i, so records 0 to 2 give 10 to 12.
            Assert.Equal(12, pre.Summary.MaxPressure, 3);
            Assert.Equal(10, pre.Summary.MinPressure, 3);
            Assert.Equal(4, pre.Summary.Configuration.NCells);
            // One amplitude profile per record.
            Assert.Equal(3, pre.AmpProfile.Profile.Count);
            // Record 0's amplitude at beam b, cell c is 100 - (4 b + c). The mean over 3 beams is
            // 100 - 4 - c, which gives 96, 95, 94, 93.
            Assert.Equal(new[] { 96.0, 95, 94, 93 }, pre.AmpProfile.Profile[0]); // beam mean of cells 1 to 4
        }
    }
}
