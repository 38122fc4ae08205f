/*
 * Parses a wave Fourier coefficient record into a WaveFourierCoefData. It validates the sync byte,
 * the type tag and the declared length, then reads a bin count n that sizes four coefficient
 * arrays. The variable part follows a 16-byte minimum and holds four blocks of n signed 16-bit
 * values, then the checksum. The length is checked twice: once against the minimum and once
 * against the size that n implies.
 */
using System;
using System.Text;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class WaveFourierCoefSerializer
    {
        public static WaveFourierCoefData Deserialize(this WaveFourierCoefData f, byte[] data)
        {
            if (data.Length < WaveFourierCoefData.MinSize)
                throw new FormatException("Data structure for WaveFourierCoefData is to short (" +
                                          WaveFourierCoefData.MinSize +
                                          " byte minimum), unable to deserialize.");

            if (data[0] != 0xA5)
                throw new FormatException("Invalid WaveFourierCoefData structure, id tag is not 0xA5 : 0x" +
                                          data[0].ToString("X2") + "('" + Encoding.ASCII.GetString(new[] { data[0] }) +
                                          "').");

            var type = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[1]);
            if (type != PdDataTypes.WaveFourierCoef)
                throw new FormatException("Invalid WaveFourierCoefData structure, type tag is not 0x" +
                                          ((byte) PdDataTypes.WaveFourierCoef).ToString("X2") + " : 0x" +
                                          ((byte) type).ToString("X2") + "('" +
                                          Encoding.ASCII.GetString(new[] {(byte) type}) + "').");

            var size = (ushort) (BitConverter.ToUInt16(data, 2)*2);
            if (size != data.Length)
                throw new FormatException("Invalid size for WaveFourierCoefData structure : " + data.Length + " (" +
                                          size + ").");

            f.Timestamp = PdTools.ClockToDateTime(data, 4) ??
                          throw new FormatException("Invalid timestamp for WaveFourierCoefData structure.");
            // Byte 10 is not read here; the processing method comes from byte 11.
            f.ProcessingMethod = (PdWaveProcessingMethod) Enum.ToObject(typeof(PdWaveProcessingMethod), data[11]);

            // Each bin carries four 2-byte coefficients, so the record needs 16 + n*8 bytes; for n
            // = 2, that is at least 32 bytes.
            var n = BitConverter.ToUInt16(data, 12);
            if (data.Length < WaveFourierCoefData.MinSize + n*8)
                throw new FormatException("Data structure for WaveFourierCoefData is to short (" +
                                          WaveFourierCoefData.MinSize + " byte minimum), unable to deserialize.");

            f.LowFrequency = BitConverter.ToUInt16(data, 14)*0.001;
            f.HighFrequency = BitConverter.ToUInt16(data, 16)*0.001;
            f.FrequencyStep = BitConverter.ToUInt16(data, 18)*0.001;

            f.A1 = new double[n];
            f.B1 = new double[n];
            f.A2 = new double[n];
            f.B2 = new double[n];


            // The coefficients start at byte MinSize − 2 = 14 in blocks of n values in the order
            // A1, B1, A2, B2. For n = 2, A1 is at 14 and 16, B1 at 18 and 20, A2 at 22 and 24, and
            // B2 at 26 and 28.
            var offset = WaveFourierCoefData.MinSize - 2;
            var A1offset = offset + 0;
            var B1offset = offset + n*2;
            var A2offset = offset + n*2*2;
            var B2offset = offset + n*2*3;
            // Signed raw values are divided by 32767, so 32767 becomes 1.0 and −16384 becomes
            // about −0.5.
            var scale = 1.0/32767.0;

            for (int i = 0; i < n; i++)
            {
                // A null conversion becomes NaN, so all four arrays keep n entries aligned by bin
                // index.
                f.A1[i] = BitNullConvert.ToDoubleFromInt16(data, A1offset + i*2, scale) ?? double.NaN;
                f.B1[i] = BitNullConvert.ToDoubleFromInt16(data, B1offset + i*2, scale) ?? double.NaN;
                f.A2[i] = BitNullConvert.ToDoubleFromInt16(data, A2offset + i*2, scale) ?? double.NaN;
                f.B2[i] = BitNullConvert.ToDoubleFromInt16(data, B2offset + i*2, scale) ?? double.NaN;
            }

            // The checksum follows the last B2 value; for n = 2 it is at 16 + 16 − 2 = 30, the
            // final two bytes of a 32-byte record.
            f.Checksum = BitConverter.ToUInt16(data, WaveFourierCoefData.MinSize + (n)*8 - 2);


            return f;
        }
    }
}
