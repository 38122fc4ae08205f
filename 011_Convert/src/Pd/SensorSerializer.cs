using System;
using System.Linq;
using System.Text;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Pd {
    /// <summary>
    /// Reads sensor fields from an A5 structure at fixed byte offsets.
    /// </summary>
    public static class SensorSerializer {
        /// <summary>
        /// Deserialize from the received byte array to this instance of the class SensorData.
        /// </summary>
        /// <param name="s">Instance of SensorData to fill with data from ms</param>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of SensorData filled with data from the stream</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Pd.SensorData Deserialize(this Calsatra.DataModels.Pd.SensorData s,
                                                      byte[] data,
                                                      Calsatra.DataModels.Pd.PdAnalogs analogs,
                                                      double salinity) {
            // First make sure that the right number of bytes have been received. If not throw FormatException
            if (data.Length < Calsatra.DataModels.Pd.SensorData.MinSize) {
                throw new FormatException("Data structure for SensorData is to short (" + Calsatra.DataModels.Pd.SensorData.MinSize + " byte minimum), unable to deserialize.");
            }

            // Make sure the data structure starts with the ID marker
            if (data[0] != 0xA5) {
                throw new System.FormatException("Invalid SensorData structure, id tag is not " + ((Byte)(0xA5)).ToString("X2") + " : 0x" + data[0].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[0] }) + "').");
            }

            // Get the message type
            Calsatra.DataModels.Pd.PdDataTypes type = (Calsatra.DataModels.Pd.PdDataTypes)Enum.ToObject(typeof(Calsatra.DataModels.Pd.PdDataTypes), data[1]);

            // Get the size of the data structure and make sure it matches the received data size, if not throw FormatException
            UInt16 structSize = (UInt16)(BitConverter.ToUInt16(data, 2) * 2);
            if (structSize != data.Length) {
                throw new System.FormatException("Invalid size for SensorData structure : " + data.Length + " (" + structSize + ").");
            }

            DateTime? ts = Calsatra.Core.Common.PdTools.ClockToDateTime(data, 4);
            if (ts == null) {
                throw new System.FormatException("Invalid timestamp for SensorData structure.");
            }
            s.Timestamp = ts ?? new DateTime();
            // Analog is reset to two entries on every call, so values from an earlier call never
            // carry over.
            s.Analog = new ushort? [2];

            s.Error = (Calsatra.DataModels.Pd.PdErrors)Enum.ToObject(typeof(Calsatra.DataModels.Pd.PdErrors), BitConverter.ToUInt16(data, 10));

            // A channel not enabled in analogs is reported as null, even though its bytes are
            // present.
            if ((analogs & Calsatra.DataModels.Pd.PdAnalogs.Analog1) != 0) {
                s.Analog[0] = BitConverter.ToUInt16(data, 12);
            } else {
                s.Analog[0] = null;
            }
            s.Battery = BitConverter.ToUInt16(data, 14) * 0.1;
            s.Heading = BitConverter.ToUInt16(data, 18) * 0.1;
            s.Pitch = BitConverter.ToInt16(data, 20) * 0.1;
            s.Roll = BitConverter.ToInt16(data, 22) * 0.1;
            s.Status = (Calsatra.DataModels.Pd.PdStatusBits)Enum.ToObject(typeof(Calsatra.DataModels.Pd.PdStatusBits), data[25]);
            // 24-bit pressure: the high byte at 24 and the low word at 26, scaled by 0.0001.
            // Example: 0 and 12345 give 1.2345.
            s.Pressure = (BitConverter.ToUInt16(data, 26) + (data[24] << 16)) * 0.1 * 0.001;
            s.Temperature = BitConverter.ToInt16(data, 28) * 0.01;

            // With Analog2 enabled, the word at 16 holds the analog value, so sound speed is
            // computed instead. Temperature and Pressure must already be set above.
            if ((analogs & Calsatra.DataModels.Pd.PdAnalogs.Analog2) != 0) {
                s.Analog[1] = BitConverter.ToUInt16(data, 16);
                s.SoundSpeed = PdTools.CalculateSoundspeed((float)salinity, (float)(s.Temperature ?? 0.0), (float)(s.Pressure ?? 0.0));
            } else {
                s.Analog[1] = null;
                s.SoundSpeed = BitConverter.ToUInt16(data, 16) * 0.1; // sensor.iq.analog.ad[1]
            }
            return s;
        }
    }
}
