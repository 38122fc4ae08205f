/*
 * Writes AD2CP data blocks made by the record serializers to a temp file or a memory stream, then
 * reads them back through Builder. The tests check that the records come out in order, with the
 * expected runtime types and with values kept to a few decimals. They also check that a corrupted
 * block, or a block of a type the ECO family does not know, is passed over without losing the
 * records after it, and that a record bigger than the free read buffer does not end the file
 * early.
 */
namespace Calsatra.Tests.Core
{
    using System;
    using System.IO;
    using System.Linq;
    using Calsatra.Core.Common;
    using Calsatra.Core.Data.AD2CP;
    using Calsatra.Core.Data.AD2CP.Serializer;
    using Calsatra.Core.Data.Models;
    using Xunit;

    public class Ad2cpDataTests
    {
        /// <summary>
        /// The milliseconds must survive too, since the timestamps are compared exactly.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2021, 5, 6, 7, 8, 9, 123);

        private static ProfileData Profile()
        {
            // Four beams by three cells give the 12 entries the loop below fills.
            var p = new ProfileData { NBeams = 4, NCells = 3, Timestamp = Time, CellSize = 0.5f, BlankingDistance = 0.1f, AmbiguityVelocity = 2.5f };
            p.InitBeamCell(true, true, true, false, false, false, false, true, false);
            for (var i = 0; i < 12; i++)
            {
                // Velocities run from -0.066 (i = 0) to 0.055 (i = 11) in steps of 0.011, and are
                // checked to three decimals. Amplitudes run 40 to 51 and correlations 90 down to
                // 79.
                p.Velocity[i] = (i - 6) * 0.011f;
                p.Amplitude[i] = (byte)(40 + i);
                p.Correlation[i] = (byte)(90 - i);
            }
            return p;
        }

        private static SensorData Sensor()
        {
            return new SensorData { Heading = 123.45f, Pitch = 1.5f, Roll = -2.25f, Pressure = 10.123f, Temperature = 12.34f, SoundSpeed = 1500.5f, Battery = 12.3f, Acceleration = new DataVector<float>(0f, 0f, 1f) };
        }

        /// <summary>
        /// Concatenates the raw bytes of the blocks in the order given. Callers delete the file in
        /// a finally block.
        /// </summary>
        private static string WriteFile(params DataBlock[] blocks)
        {
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, blocks.SelectMany(b => b.RawBytes).ToArray());
            return path;
        }

        /// <summary>
        /// Expects the 4-beam, 3-cell shape made by Profile(). Sensor values are compared to two or
        /// three decimals, which is the precision the encoded record keeps.
        /// </summary>
        private static void AssertProfile(ProfileData expected, SensorData sensor, ProfileData p, SensorData s)
        {
            Assert.Equal(expected.Timestamp, p.Timestamp);
            Assert.Equal(4, p.NBeams);
            Assert.Equal(3, p.NCells);
            Assert.Equal(expected.Amplitude, p.Amplitude);
            Assert.Equal(expected.Correlation, p.Correlation);
            for (var i = 0; i < 12; i++)
                Assert.Equal(expected.Velocity[i], p.Velocity[i], 3);
            Assert.Equal(sensor.Heading.Value, s.Heading.Value, 2);
            Assert.Equal(sensor.Pitch.Value, s.Pitch.Value, 2);
            Assert.Equal(sensor.Pressure.Value, s.Pressure.Value, 3);
            Assert.Equal(sensor.Temperature.Value, s.Temperature.Value, 2);
            Assert.Equal(sensor.Battery.Value, s.Battery.Value, 2);
        }

        [Fact]
        public void RecordsWrittenWithTheSerializersDecodeFromAFile()
        {
            var avg = new AvgData { SensorData = Sensor(), ProfileData = Profile() };
            var burst = new BurstData { SensorData = Sensor(), ProfileData = Profile() };
            // A one-cell, four-beam bottom-track record in beam coordinates. Its velocities are
            // 0.125 to 0.5, distances 10.5 to 13.5 and figures of merit 100 to 103.
            var bt = new BottomTrackData { NBeams = 4, NCells = 1, Timestamp = Time, Pressure = 20.5f, Heading = 45f, OriginalCoordinateSystem = CoordinateSystem.BEAM };
            bt.InitBeams(true, true, true);
            for (var b = 0; b < 4; b++)
            {
                bt.Velocity[b] = 0.125f * (b + 1);
                bt.DistBeam[b] = 10.5f + b;
                bt.FomBeam[b] = 100 + b;
            }
            var text = new StringDataRecord { ID = 0x10, Content = "GETCLOCK" };
            // echo-sounder records (0.01 dB a count), one from each serializer; 40.25 dB is beyond a short's range at 0.001
            var echo = new ProfileData { NBeams = 1, NCells = 3, Timestamp = Time, CellSize = 0.5f, BlankingDistance = 0.1f, Echo = new[] { 10.5f, 40.25f, 0.75f } };
            var echoAvg = new AvgData { SensorData = Sensor(), ProfileData = echo };
            var echoBurst = new BurstData { SensorData = Sensor(), ProfileData = echo };

            // Six blocks in this order: average, burst, bottom track, text, then the two
            // echo-sounder records. The assertions below index by this order.
            var path = WriteFile(avg.SerializeV3(), burst.SerializeV3(), bt.SerializeV1(), text.Serialize(), echoAvg.SerializeV3(), echoBurst.SerializeV3());
            try
            {
                // ToList reads the whole file before the assertions, so the file is no longer in
                // use when finally deletes it.
                var records = Builder.DataEnumerableFromFile(path).ToList();

                Assert.Equal(6, records.Count);
                var a = Assert.IsType<AvgData>(records[0]);
                AssertProfile(avg.ProfileData, avg.SensorData, a.ProfileData, a.SensorData);
                var u = Assert.IsType<BurstData>(records[1]);
                AssertProfile(burst.ProfileData, burst.SensorData, u.ProfileData, u.SensorData);

                var t = Assert.IsType<BottomTrackData>(records[2]);
                Assert.Equal(Time, t.Timestamp);
                Assert.Equal(4, t.NBeams);
                Assert.Equal(20.5f, t.Pressure.Value, 3);
                Assert.Equal(45f, t.Heading.Value, 2);
                for (var b = 0; b < 4; b++)
                {
                    Assert.Equal(bt.Velocity[b].Value, t.Velocity[b].Value, 4);
                    Assert.Equal(bt.DistBeam[b].Value, t.DistBeam[b].Value, 3);
                    Assert.Equal(bt.FomBeam[b], t.FomBeam[b]);
                }

                var s = Assert.IsType<StringDataRecord>(records[3]);
                Assert.Equal(0x10, s.ID);
                Assert.Equal("GETCLOCK", s.Content);

                // Both echo records are expected as BurstData, including the one written from
                // AvgData, and each must give back the echo values exactly.
                for (var k = 4; k < 6; k++)
                    Assert.Equal(echo.Echo, Assert.IsType<BurstData>(records[k]).ProfileData.Echo);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CorruptBlockIsSkippedAndTheBlocksAfterItStillComeOut()
        {
            var blocks = Enumerable.Range(1, 3).Select(i => new StringDataRecord { ID = i, Content = "record " + i }.Serialize()).ToArray();
            // Altering the last byte of the middle block makes it fail its check when read.
            blocks[1].RawBytes[blocks[1].RawBytes.Length - 1] ^= 0xFF;

            var path = WriteFile(blocks);
            try
            {
                var ids = Builder.DataEnumerableFromFile(path).Cast<StringDataRecord>().Select(r => r.ID).ToArray();

                // Only records 1 and 3 come out, so reading resumes right after the bad block.
                Assert.Equal(new[] { 1, 3 }, ids);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void EcoFamilyPacketDecodes()
        {
            // The same text record, written for the ECO instrument family.
            var block = new StringDataRecord { ID = 0x11, Content = "ECO" }.Serialize(InstrumentFamily.ECO);

            var record = Builder.DataEnumerableFrom(new MemoryStream(block.RawBytes)).Single();

            Assert.Equal("ECO", Assert.IsType<StringDataRecord>(record).Content);

            // a packet of a type the ECO family does not know is skipped, and the record after it comes out
            var odd = AD2CPDataPacket.ToDataBlock(DataBlockTypes.Ad2cpBottomTrackV1, new byte[] { 1, 2, 3, 4 }, InstrumentFamily.ECO);
            // Single asserts that exactly one record comes out of the two concatenated blocks.
            record = Builder.DataEnumerableFrom(new MemoryStream(odd.RawBytes.Concat(block.RawBytes).ToArray())).Single();
            Assert.Equal("ECO", Assert.IsType<StringDataRecord>(record).Content);
        }

        [Fact]
        public void ARecordLongerThanTheFreeBufferDoesNotStopTheFile()
        {
            // One 6000-character record is followed by 200 short ones with IDs 2 to 201.
            var blocks = new[] { new StringDataRecord { ID = 1, Content = new string('x', 6000) }.Serialize() }
                .Concat(Enumerable.Range(2, 200).Select(i => new StringDataRecord { ID = i, Content = "record " + i }.Serialize())).ToArray();

            var path = WriteFile(blocks);
            try
            {
                // The reader gets an 8192-byte buffer, which is larger than the big record but can
                // be partly taken by data already read.
                var ids = Builder.DataEnumerableFromFile(path, 8192).Cast<StringDataRecord>().Select(r => r.ID).ToArray();

                // The last ID must be 201, so the file has been read to its end.
                Assert.Equal(201, ids.Last());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
