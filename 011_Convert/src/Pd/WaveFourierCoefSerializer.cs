/*
 * Parses a wave Fourier coefficient record. After checking the 0xA5 tag, the type byte and the
 * word-count size, it reads the timestamp, processing method, frequency count and frequency range,
 * then four equal-length coefficient arrays A1, B1, A2 and B2. Each coefficient is a scaled signed
 * 16-bit value, and any value the converter returns as null becomes NaN. Only deserialization is
 * provided.
 */
using System;
using System.Text;
using Calsatra.DataModels.Pd;
using Calsatra.Common;
using Calsatra.Core.Common;


namespace Calsatra.Convert.Pd
{
    public static class WaveFourierCoefSerializer
    {
        /// <summary>
        /// Deserializes WaveFourierCoefData instance.
        /// </summary>
        /// <param name="f">Instance to deserialize.</param>
        /// <param name="data">Byte array of data to use.</param>
        public static WaveFourierCoefData Deserialize(this WaveFourierCoefData f, byte[] data)
        {
            if (data.Length < WaveFourierCoefData.MinSize)
            {
                throw new System.FormatException("Data structure for WaveFourierCoefData is to short (" + WaveFourierCoefData.MinSize + " byte minimum), unable to deserialize.");
            }
            if (data[0] != 0xA5) { throw new System.FormatException("Invalid WaveFourierCoefData structure, id tag is not 0xA5 : 0x" + data[0].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[0] }) + "')."); }
            PdDataTypes dt = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[1]);
            if (dt != PdDataTypes.WaveFourierCoef) { throw new System.FormatException("Invalid WaveFourierCoefData structure, type tag is not 0x" + ((byte)PdDataTypes.WaveFourierCoef).ToString("X2") + " : 0x" + ((byte)dt).ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { (byte)dt }) + "')."); }
            UInt16 sz = (UInt16)(BitConverter.ToUInt16(data, 2) * 2);
            if (sz != data.Length) { throw new System.FormatException("Invalid size for WaveFourierCoefData structure : " + data.Length + " (" + sz + ")."); }
            DateTime? ts = data.ClockToDateTime(4);
            if (ts == null) { throw new System.FormatException("Invalid timestamp for WaveFourierCoefData structure."); }
            f.Timestamp = ts ?? new DateTime();
            f.ProcessingMethod = (PdWaveProcessingMethod)Enum.ToObject(typeof(PdWaveProcessingMethod), data[11]);
            // Each frequency adds four 16-bit coefficients, 8 bytes, on top of the fixed part.
            int nFreq = BitConverter.ToUInt16(data, 12);
            if (data.Length < WaveFourierCoefData.MinSize + (nFreq * 8))
            {
                throw new System.FormatException("Data structure for WaveFourierCoefData is to short (" + WaveFourierCoefData.MinSize + " byte minimum), unable to deserialize.");
            }
            // Frequencies are stored in thousandths, e.g. raw 250 becomes 0.25; coefficients are
            // scaled so that a raw 32767 becomes 1.0.
            double fAllScale = 0.001;
            double fCfScale = 1 / 32767.0;
            f.LowFrequency = (double)BitConverter.ToUInt16(data, 14) * fAllScale;
            f.HighFrequency = (double)BitConverter.ToUInt16(data, 16) * fAllScale;
            f.FrequencyStep = (double)BitConverter.ToUInt16(data, 18) * fAllScale;
            f.A1 = new double[nFreq];
            f.B1 = new double[nFreq];
            f.A2 = new double[nFreq];
            f.B2 = new double[nFreq];
            // The arrays begin two bytes before MinSize, where the checksum sits when nFreq is
            // zero, and follow one another in blocks of nFreq * 2 bytes; e.g. for nFreq = 4, B1
            // starts 8 bytes after A1 and B2 starts 24 bytes after A1.
            int offset = WaveFourierCoefData.MinSize - 2;
            int a1Start = offset;
            int b1Start = offset + (nFreq * 2);
            int a2Start = offset + (nFreq * 2 * 2);
            int b2Start = offset + (nFreq * 2 * 3);
            for (int i = 0; i < nFreq; i++)
            {
                // A null from the converter is kept as NaN, so every array holds exactly nFreq
                // entries.
                f.A1[i] = BitNullConvert.ToDoubleFromInt16(data, a1Start + (i * 2), fCfScale) ?? Double.NaN;
                f.B1[i] = BitNullConvert.ToDoubleFromInt16(data, b1Start + (i * 2), fCfScale) ?? Double.NaN;
                f.A2[i] = BitNullConvert.ToDoubleFromInt16(data, a2Start + (i * 2), fCfScale) ?? Double.NaN;
                f.B2[i] = BitNullConvert.ToDoubleFromInt16(data, b2Start + (i * 2), fCfScale) ?? Double.NaN;
            }
            // The checksum follows the last B2 value, at MinSize + nFreq * 8 - 2.
            f.Checksum = BitConverter.ToUInt16(data, WaveFourierCoefData.MinSize + (nFreq * 8) - 2);
            return f;
        }

    }
}
