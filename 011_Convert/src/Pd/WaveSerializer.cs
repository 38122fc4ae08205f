/*
 * Parses a standard wave parameter record with a fixed layout. After checking the 0xA5 tag, the
 * WaveStandard type byte and the word-count size, it reads each parameter from a fixed byte offset
 * and scales it. Heights, distances and current speed use thousandths, while periods and
 * directions use hundredths. Only deserialization is provided.
 */
using System;
using System.Text;
using Calsatra.DataModels.Pd;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Pd
{
    public static class WaveSerializer
    {
        /// <summary>
        /// Deserializes WaveData instance.
        /// </summary>
        /// <param name="w">Instance to deserialize.</param>
        /// <param name="data">Byte array of data to use.</param>
        public static WaveData Deserialize(this WaveData w, byte[] data)
        {
            if (data.Length < WaveData.FixedSize)
            {
                throw new System.FormatException("Data structure for WaveData is to short (" + WaveData.FixedSize + " byte minimum), unable to deserialize.");
            }
            if (data[0] != 0xA5) { throw new System.FormatException("Invalid WaveData structure, id tag is not A5 : 0x" + data[0].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[0] }) + "')."); }
            PdDataTypes dt = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[1]);
            if (dt != PdDataTypes.WaveStandard) { throw new System.FormatException("Invalid WaveData structure, type tag is not 0x" + ((byte)PdDataTypes.WaveStandard).ToString("X2") + " : 0x" + ((byte)dt).ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { (byte)dt }) + "')."); }
            UInt16 sz = (UInt16)(BitConverter.ToUInt16(data, 2) * 2);
            // Every field is read at a fixed offset, and the stored size must match the array
            // length exactly.
            if (sz != data.Length) { throw new System.FormatException("Invalid size for WaveData structure : " + data.Length + " (" + sz + ")."); }
            DateTime? ts = data.ClockToDateTime(4);
            if (ts == null) { throw new System.FormatException("Invalid timestamp for WaveData structure."); }
            w.Timestamp = ts ?? new DateTime();
            w.SpectrumType = (PdSpectrumType)Enum.ToObject(typeof(PdSpectrumType), data[10]);
            w.ProcessingMethod = (PdWaveProcessingMethod)Enum.ToObject(typeof(PdWaveProcessingMethod), data[11]);
            const double fScale1 = 0.001;
            const double fScale2 = 0.01;
            // Heights scale by 0.001, so a raw 1234 gives 1.234.
            w.Hm0 = BitNullConvert.ToDoubleFromUInt16(data, 12, fScale1);
            w.H3 = BitNullConvert.ToDoubleFromUInt16(data, 14, fScale1);
            w.H10 = BitNullConvert.ToDoubleFromUInt16(data, 16, fScale1);
            w.HMax = BitNullConvert.ToDoubleFromUInt16(data, 18, fScale1);
            // Periods and directions scale by 0.01, e.g. a raw 1234 gives 12.34.
            w.Tm02 = BitNullConvert.ToDoubleFromUInt16(data, 20, fScale2);
            w.Tp = BitNullConvert.ToDoubleFromUInt16(data, 22, fScale2);
            w.Tz = BitNullConvert.ToDoubleFromUInt16(data, 24, fScale2);
            w.DirTp = BitNullConvert.ToDoubleFromUInt16(data, 26, fScale2);
            w.SprTp = BitNullConvert.ToDoubleFromUInt16(data, 28, fScale2);
            w.DirMean = BitNullConvert.ToDoubleFromUInt16(data, 30, fScale2);
            w.UI = BitNullConvert.ToDoubleFromUInt16(data, 32, 0.5 / 32767); // Can't find conversion factor in docs, but guessing conversion factor of 0.5*[steepness]/max value of Int16
            // Pressure is a signed 32-bit value scaled by 0.0001, so a raw 123456 gives 12.3456.
            w.PressureMean = BitConverter.ToInt32(data, 34) * fScale1 * 0.1;
            w.NumNoDet = (int)(BitConverter.ToUInt16(data, 38));
            w.NumBadDet = (int)(BitConverter.ToUInt16(data, 40));
            w.CurSpeedMean = BitConverter.ToUInt16(data, 42) * fScale1;
            w.CurDirMean = BitConverter.ToUInt16(data, 44) * fScale2;
            // The 32-bit error word is cast straight to PdWaveErrors without being checked against
            // its defined values.
            w.Error = (PdWaveErrors)Enum.ToObject(typeof(PdWaveErrors), BitConverter.ToUInt32(data, 46));
            // These three fields sit 4 bytes apart, so the two bytes after each one are not read.
            w.ASTDistanceMean = BitNullConvert.ToDoubleFromUInt16(data, 50, fScale1);
            w.ICEDistanceMean = BitNullConvert.ToDoubleFromUInt16(data, 54, fScale1);
            w.FreqDirAmbLimit = BitNullConvert.ToDoubleFromUInt16(data, 58, fScale1);

            // The checksum is read at fixed offset 78, independent of the record length.
            w.Checksum = BitConverter.ToUInt16(data, 78);
            return w;
        }
    }
}
