/*
 * Checks three conversions. A Pd AWAC record is written by PdSerializer and read back through
 * SensorData and ProfileData. Station and device-data packets of the online protocol pass through
 * a ChunkDecoder framed on '@' and are decoded by their serializers. The BCD clock in PdTools is
 * converted both ways. Each test builds values, serializes them, decodes the result and compares
 * it field by field, with doubles compared to six decimal places.
 */
namespace Calsatra.Tests.ConvertPart
{
    using System;
    using System.Collections.Generic;
    using Calsatra.Common.Chunk;
    using Calsatra.Convert.Online;
    using Calsatra.Convert.Pd;
    using Calsatra.Core.Common;
    using Calsatra.DataModels.Online;
    using Calsatra.DataModels.Pd;
    using Xunit;

    public class ConvertTests
    {
        /// <summary>
        /// The time has whole seconds only, matching the BCD clock. DateTime equality compares
        /// ticks, not Kind, so the UTC kind does not have to survive decoding.
        /// </summary>
        private static readonly DateTime Time = new DateTime(2021, 3, 15, 13, 45, 59, DateTimeKind.Utc);

        [Fact]
        public void PdSensorAndProfileRecordKeepTheirValues()
        {
            // The second analog input is null, so the test also checks that a missing analog value
            // decodes as null and not as zero.
            var sensor = new SensorData
            {
                Timestamp = Time, Error = PdErrors.NoCompass, Status = PdStatusBits.OrientationUp,
                Analog = new ushort?[] { 321, null }, Battery = 12.5, SoundSpeed = 1500.5,
                Heading = 123.5, Pitch = -4.5, Roll = 2.5, Temperature = 10.25
            };
            // Three beams by three cells give the nine velocities and nine amplitudes.
            var profile = new ProfileData
            {
                NBeams = 3, NCells = 3,
                Velocity = new[] { 0.1, -0.2, 0.003, 1.5, -1.5, 0, 0.25, 0.5, -0.75 },
                Amplitude = new byte[] { 10, 20, 30, 40, 50, 60, 70, 80, 90 }
            };

            // AWAC record: sensor part, spare, velocities, amplitudes (odd length, padded), checksum
            byte[] record = PdSerializer.SerilizeAsAWAC(sensor, profile);
            // The last two bytes, read with BitConverter, must equal the Calsatra checksum of all
            // the bytes before them.
            Assert.Equal(CalsatraChecksum.CalculateCalsatraChecksum(record, 0, record.Length - 2), BitConverter.ToUInt16(record, record.Length - 2));

            var s = new SensorData().Deserialize(record, PdAnalogs.Analog1, 35);
            Assert.Equal(Time, s.Timestamp);
            Assert.Equal(PdErrors.NoCompass, s.Error);
            Assert.Equal(PdStatusBits.OrientationUp, s.Status);
            Assert.Equal((ushort)321, s.Analog[0]);
            Assert.Null(s.Analog[1]);
            Assert.Equal(12.5, s.Battery.Value, 6);
            Assert.Equal(1500.5, s.SoundSpeed.Value, 6);
            Assert.Equal(123.5, s.Heading.Value, 6);
            Assert.Equal(-4.5, s.Pitch.Value, 6);
            Assert.Equal(2.5, s.Roll.Value, 6);
            Assert.Equal(10.25, s.Temperature.Value, 6);

            var p = new ProfileData().Deserialize(record, 3, PdCoordinateSystem.XYZ, 3);
            Assert.Equal(Time, p.Timestamp);
            Assert.Equal(3, p.NBeams);
            Assert.Equal(PdCoordinateSystem.XYZ, p.OriginalCoordinateSystem);
            Assert.Equal(profile.Amplitude, p.Amplitude);
            for (int i = 0; i < profile.Velocity.Length; i++)
                Assert.Equal(profile.Velocity[i], p.Velocity[i], 6);
            // With three beams and three cells, (1,1) is index 1*3+1 = 4 in either ordering, which
            // holds -1.5.
            Assert.Equal(-1.5, p.GetVelocity(1, 1).Value, 6);

            // a record whose cell count does not fit the configured one is refused
            Assert.Throws<FormatException>(() => new ProfileData().Deserialize(record, 4, PdCoordinateSystem.XYZ, 3));
        }

        [Fact]
        public void OnlinePacketsRoundTripThroughTheChunkDecoderAndBadChecksumIsRefused()
        {
            // The second device names the first as its parent, so the nested device list and its
            // links are checked too.
            var station = new Station
            {
                StationTime = Time, StationId = 7, StationName = "Buoy 7", SequenceNo = 300,
                SampleNo = 4, PacketNo = 9, ConfigurationInterval = 60, Method = 1, Retransmissions = 2,
                Devices = new[]
                {
                    new Device { DeviceId = 1, Name = "AWAC", ChannelType = ChannelType.RS232, DeviceTypeId = 0x01020300u, Position = -12 },
                    new Device { DeviceId = 2, ParentId = 1, Name = "CTD", ChannelType = ChannelType.Analog, ConfigSize = 16 }
                }
            };
            var deviceData = new DeviceData
            {
                StationTime = Time, StationId = 7, DeviceId = 2, SequenceNo = 301, SampleNo = 5, PacketNo = 1,
                Data = new byte[] { 1, 2, 3, 4, 5, 6 }
            };
            // The corrupted copy comes from a third Serialize call, so altering it leaves d
            // intact.
            byte[] s = station.Serialize();
            byte[] d = deviceData.Serialize();
            byte[] bad = deviceData.Serialize();
            // Flipping one bit at offset 20 keeps the framing but makes the checksum disagree.
            bad[20] ^= 0x01;

            // The decoder knows only the 'S' and 'D' types, with null entries, and checks frames
            // with the same checksum function the serializers use.
            var decoder = new ChunkDecoder((byte)'@', new Dictionary<byte, ushort?> { { (byte)'S', null }, { (byte)'D', null } },
                CalsatraChecksum.CalculateCalsatraChecksum, 4096);
            // The order is station, corrupted device packet, good device packet, and the decoder
            // must return the first and third.
            decoder.AppendData(s);
            decoder.AppendData(bad);
            decoder.AppendData(d);

            // The chunk is the whole packet and is handed unchanged to StationSerializer.
            Assert.Equal((byte)'S', decoder.GetNextChunk(out byte[] chunk, out byte[] skipped));
            var st = StationSerializer.Deserialize(chunk);
            Assert.Equal(Time, st.StationTime);
            Assert.Equal("Buoy 7", st.StationName);
            Assert.Equal((ushort)300, st.SequenceNo);
            Assert.Equal((byte)4, st.SampleNo);
            Assert.Equal((byte)9, st.PacketNo);
            Assert.Equal((ushort)60, st.ConfigurationInterval);
            // The checksum decoded from the packet must equal the one the original object reports
            // after serializing.
            Assert.Equal(station.Checksum, st.Checksum);
            Assert.Equal(2, st.Devices.Length);
            Assert.Equal("AWAC", st.Devices[0].Name);
            Assert.Equal(0x01020300u, (uint)st.Devices[0].DeviceTypeId);
            Assert.Equal((short)-12, st.Devices[0].Position);
            Assert.Equal(ChannelType.Analog, st.Devices[1].ChannelType);
            Assert.Equal((byte)1, st.Devices[1].ParentId);

            // the packet with the wrong checksum is skipped, the good one after it is found
            Assert.Equal((byte)'D', decoder.GetNextChunk(out chunk, out skipped));
            // Skipped is not null because the corrupted packet's bytes were passed over before the
            // good 'D' packet.
            Assert.NotNull(skipped);
            var dd = DeviceDataSerializer.Deserialize(chunk);
            Assert.Equal(Time, dd.StationTime);
            Assert.Equal((byte)2, dd.DeviceId);
            Assert.Equal((ushort)301, dd.SequenceNo);
            Assert.Equal(deviceData.Data, dd.Data);
            Assert.Equal(deviceData.Checksum, dd.Checksum);
            // After both good packets the buffer yields nothing more.
            Assert.Null(decoder.GetNextChunk(out chunk, out skipped));
        }

        [Fact]
        public void BcdClockConvertsBothWays()
        {
            // Byte order is minute, second, day, hour, year, month, each in BCD: 45, 59, 15, 13,
            // (20)21, 03 give 2021-03-15 13:45:59.
            byte[] clock = { 0x45, 0x59, 0x15, 0x13, 0x21, 0x03 };
            Assert.Equal(clock, PdTools.DateTimeToClock(new DateTime(2021, 3, 15, 13, 45, 59)));
            // The clock is placed at offset 2 of a larger buffer to show that ClockToDateTime
            // reads from the offset it is given.
            var record = new byte[8];
            clock.CopyTo(record, 2);
            Assert.Equal(new DateTime(2021, 3, 15, 13, 45, 59), record.ClockToDateTime(2));
            // 0x5A is not a BCD number because its low digit is above 9, so the conversion gives
            // null.
            Assert.Null(new byte[] { 0x45, 0x5A, 0x15, 0x13, 0x21, 0x03 }.ClockToDateTime(0));
            // Every digit is valid, but day 31 with month 02 is not a real date, so the result is
            // null as well.
            Assert.Null(new byte[] { 0x45, 0x59, 0x31, 0x13, 0x21, 0x02 }.ClockToDateTime(0));
        }
    }
}
