/*
 * Parses a wave energy spectrum record into a WaveSpectrumData. It validates the sync byte, the
 * type tag and the declared length, then reads a bin count n and n unsigned 16-bit energies. The
 * energies start after a 48-byte minimum and are followed by the checksum. All energies share one
 * scale factor taken from a 32-bit field in the fixed part.
 */
using System;
using System.Text;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class WaveSpectrumSerializer
    {
        public static WaveSpectrumData Deserialize(this WaveSpectrumData s, byte[] data)
        {
            // The minimum check guards the fixed reads, including the 32-bit scale at offset 38.
            if (data.Length < WaveSpectrumData.MinSize)
                throw new FormatException("Data structure for WaveSpectrumData is to short (" +
                                          WaveSpectrumData.MinSize +
                                          " byte minimum), unable to deserialize.");

            if (data[0] != 0xA5)
                throw new FormatException("Invalid WaveSpectrumData structure, id tag is not 0xA5 : 0x" +
                                          data[0].ToString("X2") + "('" +
                                          Encoding.ASCII.GetString(new[] {data[0]}) + "').");

            var type = (PdDataTypes) Enum.ToObject(typeof(PdDataTypes), data[1]);
            if (type != PdDataTypes.WaveSpectrum)
                throw new FormatException("Invalid WaveSpectrumData structure, type tag is not 0x" +
                                          ((byte) PdDataTypes.WaveSpectrum).ToString("X2") + " : 0x" +
                                          ((byte) type).ToString("X2") + "('" +
                                          Encoding.ASCII.GetString(new[] {(byte) type}) + "').");

            // The stored length is in 16-bit words and must equal the array length exactly.
            var size = (ushort) (BitConverter.ToUInt16(data, 2)*2);
            if (size != data.Length)
                throw new FormatException("Invalid size for WaveSpectrumData structure : " + data.Length + " (" +
                                          size + ").");

            s.Timestamp = PdTools.ClockToDateTime(data, 4) ??
                          throw new FormatException("Invalid timestamp for WaveSpectrumData structure.");
            s.SpectrumType = (PdSpectrumType) Enum.ToObject(typeof(PdDataTypes), data[10]);

            // Each energy bin takes 2 bytes, so the record needs 48 + 2n bytes; for n = 3, that is
            // at least 54 bytes.
            var n = BitConverter.ToUInt16(data, 12);
            if (data.Length < WaveSpectrumData.MinSize + n*2)
                throw new FormatException("Data structure for WaveSpectrumData is to short (" +
                                          WaveSpectrumData.MinSize + " byte minimum), unable to deserialize.");

            s.LowFrequency = BitConverter.ToUInt16(data, 14)*0.001;
            s.HighFrequency = BitConverter.ToUInt16(data, 16)*0.001;
            s.FrequencyStep = BitConverter.ToUInt16(data, 18)*0.001;

            s.Energy = new double[n];
            // Scale = raw × 0.0001 / 65535; a raw 655350 gives a scale of 0.001, so an energy word
            // of 32767 becomes 32.767.
            var scale = (BitConverter.ToUInt32(data, 38)*0.01)*0.01/65535.0;
            for (int i = 0; i < s.Energy.Length; i++)
            {
                // Energies start at byte 46 and are 2 bytes apart, and a null conversion is stored
                // as NaN so the indices stay aligned with the frequency bins.
                s.Energy[i] = BitNullConvert.ToDoubleFromUInt16(data,
                    WaveSpectrumData.MinSize - 2 + i*2, scale).GetValueOrDefault(double.NaN);
            }

            // The checksum sits directly after the last energy, at 46 + 2n, which is the final two
            // bytes when the length is exactly 48 + 2n.
            s.Checksum = BitConverter.ToUInt16(data, WaveSpectrumData.MinSize - 2 + n*2);

            return s;
        }
    }
}
