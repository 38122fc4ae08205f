/*
 * Parses one extended high-resolution record from a byte buffer into the given HrExtendedData and
 * returns that same object. The buffer must start with tag 0xA5, then a type byte, a size in
 * 16-bit words that must match the buffer length, and a six-byte clock. HRProfileData records also
 * carry a millisecond count after the clock. From byte 34 come the beam count and the lag-2 values
 * for up to three beams. Each failed check throws FormatException, and fields already set on p
 * stay set.
 */
using System;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class HrExtendedSerializer
    {
        public const int DataMinSize = 32;

        public static HrExtendedData Deserialize(this HrExtendedData p, byte[] data)
        {
            var dataIndex = 0;

            if (data.Length < HrExtendedData.MinSize)
            {
                throw new FormatException("Data structure for HrExtendedData is to short (" + DataMinSize + " byte minimum), unable to deserialize.");
            }

            if (data[dataIndex] != 0xA5)
            {
                throw new FormatException("Invalid HrExtendedData structure, id tag is not " + ((byte)0xA5).ToString("X2") + " : 0x" + data[dataIndex].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new[] { data[dataIndex] }) + "').");
            }
            dataIndex++;

            var dataType = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[dataIndex]);
            dataIndex++;

            // The stored size counts 16-bit words, so it is doubled and must equal the whole
            // buffer length. A stored 24 therefore requires exactly 48 bytes.
            var chunkSize = (ushort)(BitConverter.ToUInt16(data, 2) * (ushort)2); //chunkSize is in 16-bit words
            dataIndex += sizeof(ushort);
            if (chunkSize != data.Length)
            {
                throw new FormatException("Invalid size for HrExtendedData structure : " + data.Length + " (" + chunkSize + ").");
            }

            var timestamp = PdTools.ClockToDateTime(data, dataIndex);
            dataIndex += sizeof(byte) * 6;
            if (!timestamp.HasValue)
            {
                throw new FormatException("Invalid timestamp for HrExtendedData structure.");
            }

            p.Timestamp = timestamp.Value;
            if (dataType == PdDataTypes.HRProfileData)
            {
                // The fraction is read from bytes 10–11, right after the clock, and added as
                // milliseconds. For example, 250 moves 12:00:00 to 12:00:00.250.
                var fSec = BitConverter.ToUInt16(data, dataIndex);
                dataIndex += sizeof(ushort);
                p.Timestamp += TimeSpan.FromMilliseconds((double)fSec);
            }

            if (data.Length <= 34)
            {
                throw new FormatException("Invalid size for HrExtendedData structure : " + data.Length + ".");
            }

            // A zero beam count falls back to 3.
            p.NBeams = (data[34] != 0) ? data[34] : 3;

            //! Parse data chunk, boundaries are dataChunk size
            var timeStampOffset = 36;
            // The minimum covers the larger of two layouts: two bytes of velocity per beam, or the
            // correlations that start 9 bytes past offset 36. For 3 beams that is max(6, 12) = 12,
            // giving at least 48 bytes.
            var requiredSize = timeStampOffset + Math.Max(p.NBeams * 2, p.NBeams + 9);
            if (data.Length < requiredSize)
            {
                throw new FormatException("Invalid size for HrExtendedData structure : " + data.Length + " (" + requiredSize + " byte minimum for " + p.NBeams + " beams).");
            }
            p.VelocityLag2 = new Double[p.NBeams];
            p.AmplitudeLag2 = new Byte[p.NBeams];
            p.CorrelationLag2 = new Byte[p.NBeams];
            for (var j = 0; j < Math.Min(p.NBeams, 3); ++j) // the record holds the lag-2 values of three beams
            {
                // Velocities sit at 36, 38 and 40, amplitudes at 42–44 and correlations at 45–47.
                // Array slots past the third beam keep their default zero.
                p.VelocityLag2[j] = BitConverter.ToInt16(data, timeStampOffset + j * 2);
                p.AmplitudeLag2[j] = data[timeStampOffset + j + 6];
                p.CorrelationLag2[j] = data[timeStampOffset + j + 9];
            }

            return p;
        }
    }
}
