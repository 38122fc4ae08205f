using System;
using System.Linq;
using System.Text;
using Calsatra.Common;

namespace Calsatra.Convert.Pd {
    /// <summary>
    /// Reads a wave spectrum record: a fixed header, a UInt16 energy array and a trailing checksum.
    /// </summary>
    public static class WaveSpectrumSerializer {
        /// <summary>
        /// Deserialize from the received byte array to this instance of the class WaveSpectrumData.
        /// </summary>
        /// <param name="s">Instance of WaveSpectrumData to fill with data from ms</param>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of WaveSpectrumData filled with data from the stream</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Pd.WaveSpectrumData Deserialize(this Calsatra.DataModels.Pd.WaveSpectrumData s, byte[] data) {
            // First make sure that the right number of bytes have been received. If not throw FormatException
            if (data.Length < Calsatra.DataModels.Pd.WaveSpectrumData.MinSize) {
                throw new FormatException("Data structure for WaveSpectrumData is to short (" + Calsatra.DataModels.Pd.WaveSpectrumData.MinSize + " byte minimum), unable to deserialize.");
            }

            // Make sure the data structure starts with the ID marker
            if (data[0] != 0xA5) {
                throw new System.FormatException("Invalid WaveSpectrumData structure, id tag is not 0x" + ((Byte)(0xA5)).ToString("X2") + " : 0x" + data[0].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[0] }) + "').");
            }

            // Get the message type, if it is not wave spectrum throw FormatException
            Calsatra.DataModels.Pd.PdDataTypes type = (Calsatra.DataModels.Pd.PdDataTypes)Enum.ToObject(typeof(Calsatra.DataModels.Pd.PdDataTypes), data[1]);
            if (type != Calsatra.DataModels.Pd.PdDataTypes.WaveSpectrum) {
                throw new System.FormatException("Invalid WaveSpectrumData structure, type tag is not 0x" + ((byte)Calsatra.DataModels.Pd.PdDataTypes.WaveSpectrum).ToString("X2") + " : 0x" + ((byte)type).ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { (byte)type }) + "').");
            }

            // Get the size of the data structure and make sure it matches the received data size, if not throw FormatException
            UInt16 structSize = (UInt16)(BitConverter.ToUInt16(data, 2) * 2);
            if (structSize != data.Length) {
                throw new System.FormatException("Invalid size for WaveSpectrumData structure : " + data.Length + " (" + structSize + ").");
            }

            // A timestamp that cannot be decoded rejects the whole record.
            DateTime? ts = Calsatra.Core.Common.PdTools.ClockToDateTime(data, 4);
            if (ts == null) {
                throw new System.FormatException("Invalid timestamp for WaveSpectrumData structure.");
            }
            s.Timestamp = ts ?? new DateTime();
            s.SpectrumType = (Calsatra.DataModels.Pd.PdSpectrumType)Enum.ToObject(typeof(Calsatra.DataModels.Pd.PdDataTypes), data[10]);
            Int32 noSpectrumData = BitConverter.ToUInt16(data, 12);
            // Each energy sample takes 2 bytes, so the length must cover MinSize plus twice the
            // sample count.
            if (data.Length < Calsatra.DataModels.Pd.WaveSpectrumData.MinSize + noSpectrumData*2) {
                throw new FormatException("Data structure for WaveSpectrumData is to short (" + Calsatra.DataModels.Pd.WaveSpectrumData.MinSize + " byte minimum), unable to deserialize.");
            }
            // Frequency bounds and step are stored in thousandths.
            s.LowFrequency = BitConverter.ToUInt16(data, 14) * 0.001;
            s.HighFrequency = BitConverter.ToUInt16(data, 16) * 0.001;
            s.FrequencyStep = BitConverter.ToUInt16(data, 18) * 0.001;
            s.Energy = new double[noSpectrumData];
            // The per-record scale is the UInt32 at offset 38 times 0.0001, divided by 65535. For
            // example, a raw 655350 gives a factor of 0.001, so the full-scale sample 65535 reads
            // as 65.535.
            double factor = BitConverter.ToUInt32(data, 38) * 0.01 * 0.01 / UInt16.MaxValue;
            for (int i = 0; i < s.Energy.Length; i++) {
                // Samples start 2 bytes before MinSize, where the checksum would sit for an empty
                // spectrum. A null conversion result becomes NaN.
                s.Energy[i] = BitNullConvert.ToDoubleFromUInt16(data, Calsatra.DataModels.Pd.WaveSpectrumData.MinSize - 2 + i * 2, factor) ?? double.NaN;
            }
            // The checksum follows the last energy sample.
            s.Checksum = BitConverter.ToUInt16(data, Calsatra.DataModels.Pd.WaveSpectrumData.MinSize - 2 + noSpectrumData * 2);
            return s;
        }
    }
}
