/*
 * Parses a wave estimate record of at least WaveData.FixedSize bytes into a WaveData. It checks
 * the sync byte, the type tag and that the header word count matches the array length. Each field
 * is read at a fixed offset with BitConverter and scaled to its unit. Fields read through
 * BitNullConvert may be null, while the others are always set.
 */
using System;
using System.Text;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class WaveSerializer
    {
        public static WaveData Deserialize(this WaveData w, byte[] data)
        {
            // Checking FixedSize first keeps every fixed-offset read, up to the checksum at byte
            // 78, inside the array.
            if (data.Length < WaveData.FixedSize)
                throw new FormatException("Data structure for WaveData is to short (" + WaveData.FixedSize +
                                          " byte minimum), unable to deserialize.");

            if (data[0] != 0xA5)
                throw new FormatException("Invalid WaveData structure, id tag is not " +
                                          0xA5.ToString("X2") + " : 0x" +
                                          data[0].ToString("X2") + "('" + Encoding.ASCII.GetString(new[] {data[0]}) +
                                          "').");

            var type = (PdDataTypes) Enum.ToObject(typeof(PdDataTypes), data[1]);
            if (type != PdDataTypes.WaveEstimates)
                throw new FormatException("Invalid WaveData structure, type tag is not 0x" +
                                          ((byte) PdDataTypes.WaveEstimates).ToString("X2") + " : 0x" +
                                          ((byte) type).ToString("X2") + "('" +
                                          Encoding.ASCII.GetString(new[] {(byte) type}) + "').");

            // A word count of 40 means 80 bytes, and any other array length is rejected.
            var size = (ushort) (BitConverter.ToUInt16(data, 2)*2);
            if (size != data.Length)
                throw new FormatException("Invalid size for WaveData structure : " + data.Length + " (" + size + ").");

            // A clock that cannot be converted throws instead of leaving a default time.
            w.Timestamp = PdTools.ClockToDateTime(data, 4) ??
                          throw new FormatException("Invalid timestamp for WaveData structure.");
            w.SpectrumType = (PdSpectrumType) Enum.ToObject(typeof(PdSpectrumType), data[10]);
            w.ProcessingMethod = (PdWaveProcessingMethod) Enum.ToObject(typeof(PdWaveProcessingMethod), data[11]);
            // Heights use a 0.001 scale; a raw 1250 gives 1.25.
            w.Hm0 = BitNullConvert.ToDoubleFromUInt16(data, 12, 0.001);
            w.H3 = BitNullConvert.ToDoubleFromUInt16(data, 14, 0.001);
            w.H10 = BitNullConvert.ToDoubleFromUInt16(data, 16, 0.001);
            w.HMax = BitNullConvert.ToDoubleFromUInt16(data, 18, 0.001);
            // Periods and directions use a 0.01 scale; a raw 850 gives 8.5.
            w.Tm02 = BitNullConvert.ToDoubleFromUInt16(data, 20, 0.01);
            w.Tp = BitNullConvert.ToDoubleFromUInt16(data, 22, 0.01);
            w.Tz = BitNullConvert.ToDoubleFromUInt16(data, 24, 0.01);
            w.DirTp = BitNullConvert.ToDoubleFromUInt16(data, 26, 0.01);
            w.SprTp = BitNullConvert.ToDoubleFromUInt16(data, 28, 0.01);
            w.DirMean = BitNullConvert.ToDoubleFromUInt16(data, 30, 0.01);
            // UI is divided by 65535, so a raw 65535 gives 1.0.
            w.UI = BitNullConvert.ToDoubleFromUInt16(data, 32, 1.0/65535);
            // The signed 32-bit raw pressure is multiplied by 0.0001, so 100000 gives 10.0; unlike
            // the BitNullConvert fields, it is never null.
            w.PressureMean = BitConverter.ToInt32(data, 34)*0.001*0.1;
            w.NumNoDet = BitConverter.ToUInt16(data, 38);
            w.NumBadDet = BitConverter.ToUInt16(data, 40);
            // Current speed is in thousandths (a raw 1500 gives 1.5) and direction in hundredths,
            // and neither passes through the null conversion.
            w.CurSpeedMean = BitConverter.ToUInt16(data, 42)*0.001;
            w.CurDirMean = BitConverter.ToUInt16(data, 44)*0.01;
            w.Error = (PdWaveErrors) Enum.ToObject(typeof(PdWaveErrors), BitConverter.ToUInt32(data, 46));
            // These fields start at offsets 50, 54 and 58, so bytes 52–53, 56–57 and 70–77 are not
            // read.
            w.ASTDistanceMean = BitNullConvert.ToDoubleFromUInt16(data, 50, 0.001);
            w.ICEDistanceMean = BitNullConvert.ToDoubleFromUInt16(data, 54, 0.001);
            w.FreqDirAmbLimit = BitNullConvert.ToDoubleFromUInt16(data, 58, 0.001);
            w.T3 = BitNullConvert.ToDoubleFromUInt16(data, 60, 0.01);
            w.T10 = BitNullConvert.ToDoubleFromUInt16(data, 62, 0.01);
            w.TMax = BitNullConvert.ToDoubleFromUInt16(data, 64, 0.01);
            w.HMean = BitNullConvert.ToDoubleFromUInt16(data, 66, 0.001);
            w.NZeroCross = BitConverter.ToUInt16(data, 68);
            // The checksum comes from fixed offset 78 and is not verified here.
            w.Checksum = BitConverter.ToUInt16(data, 78);
            return w;
        }
    }
}
