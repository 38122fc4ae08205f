/*
 * Parses a wave band estimate record into a WaveBandData. It first checks the minimum length, the
 * sync byte, the type tag and that the declared word count matches the array, then reads each
 * field at a fixed offset. Multi-byte values come from BitConverter in the machine's byte order.
 * Fields read through BitNullConvert keep its nullable result.
 */
using System;
using System.Text;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class WaveBandSerializer
    {
        public static WaveBandData Deserialize(this WaveBandData w, byte[] data)
        {
            // Checking the minimum length first keeps the header reads and every fixed-offset
            // read, up to the checksum at byte 46, inside the array.
            if (data.Length < WaveBandData.FixedSize)
                throw new FormatException("Data structure for WaveBandData is to short (" + WaveBandData.FixedSize +
                                          " byte minimum), unable to deserialize.");

            if (data[0] != 0xA5)
                throw new FormatException("Invalid WaveBandData structure, id tag is not " +
                                          0xA5.ToString("X2") + " : 0x" +
                                          data[0].ToString("X2") + "('" + Encoding.ASCII.GetString(new[] {data[0]}) +
                                          "').");

            // Enum.ToObject accepts any byte, so an unlisted type code does not throw here and is
            // rejected by the comparison that follows.
            var type = (PdDataTypes) Enum.ToObject(typeof(PdDataTypes), data[1]);
            if (type != PdDataTypes.WaveBandEstimates)
                throw new FormatException("Invalid WaveBandData structure, type tag is not 0x" +
                                          ((byte) PdDataTypes.WaveBandEstimates).ToString("X2") + " : 0x" +
                                          ((byte) type).ToString("X2") + "('" +
                                          Encoding.ASCII.GetString(new[] {(byte) type}) + "').");

            // The stored length is in 16-bit words: 24 means 48 bytes, and an array of any other
            // length is rejected.
            var size = (ushort) (BitConverter.ToUInt16(data, 2)*2);
            if (size != data.Length)
                throw new FormatException("Invalid size for WaveBandData structure : " + data.Length + " (" + size +
                                          ").");

            // A clock that cannot be converted throws instead of leaving a default time.
            w.Timestamp = PdTools.ClockToDateTime(data, 4) ??
                          throw new FormatException("Invalid timestamp for WaveBandData structure.");
            w.SpectrumType = (PdSpectrumType) Enum.ToObject(typeof(PdDataTypes), data[10]);
            w.ProcessingMethod = (PdWaveProcessingMethod) Enum.ToObject(typeof(PdWaveProcessingMethod), data[11]);
            // Band edges are in thousandths and are never null; a raw 250 gives 0.25.
            w.LowFrequency = BitConverter.ToUInt16(data, 12)*0.001;
            w.HighFrequency = BitConverter.ToUInt16(data, 14)*0.001;
            // Hm0 uses a 0.001 scale, and the period and direction fields use 0.01, so a raw 850
            // at offset 20 gives a Tp of 8.5.
            w.Hm0 = BitNullConvert.ToDoubleFromUInt16(data, 16, 0.001);
            w.Tm02 = BitNullConvert.ToDoubleFromUInt16(data, 18, 0.01);
            w.Tp = BitNullConvert.ToDoubleFromUInt16(data, 20, 0.01);
            w.DirTp = BitNullConvert.ToDoubleFromUInt16(data, 22, 0.01);
            w.DirMean = BitNullConvert.ToDoubleFromUInt16(data, 24, 0.01);
            w.SprTp = BitNullConvert.ToDoubleFromUInt16(data, 26, 0.01);
            // The 32-bit error word is kept whole as flags, including bits that have no named
            // value.
            w.Error = (PdWaveErrors) Enum.ToObject(typeof(PdWaveErrors), BitConverter.ToUInt32(data, 28));
            // Bytes 32 to 45 are not read, and the checksum is taken from the last two bytes
            // without being verified.
            w.Checksum = BitConverter.ToUInt16(data, 46);
            return w;
        }
    }
}
