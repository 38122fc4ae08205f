using System;
using System.Linq;

namespace Calsatra.Convert.Online {
    /// <summary>
    /// Extension methods that write and read DeviceValueQuality as three fields in a fixed order:
    /// DeviceId, DataQuality, DataValue. The writer and the reader must keep the same order and
    /// field widths.
    /// </summary>
    public static class DeviceValueQualitySerializer {
        /// <summary>
        /// Serialize class DeviceValueQuality and put the data in the received stream which may
        /// be a stream to socket or file etc.
        /// </summary>
        /// <param name="d">Instance of DeviceValueQuality</param>
        /// <param name="ms">Stream to put serialized data in</param>
        /// <returns>True if succesful</returns>
        public static bool Serialize(this Calsatra.DataModels.Online.DeviceValueQuality d, System.IO.Stream ms) {
            // leaveOpen is true, so disposing the writer flushes it without closing the caller's
            // stream, and more data can follow in the same stream.
            using (System.IO.BinaryWriter sw = new System.IO.BinaryWriter(ms, new System.Text.UTF8Encoding(false, true), true)) {
                sw.Write(d.DeviceId);
                sw.Write(d.DataQuality);
                // The reader expects a byte, a byte and a little-endian UInt32. The property types
                // must stay byte, byte and UInt32, or the two sides will disagree on length.
                sw.Write(d.DataValue);
            }
            // I could not think of a reason to abort in the middle of serialization so we always return true
            return true;
        }

        /// <summary>
        /// Serialize class DeviceValueQuality and return a byte array as a serialized
        /// representation of the instance.
        /// </summary>
        /// <param name="d">Instance of DeviceValueQuality</param>
        /// <returns>Byte array representation of d</returns>
        public static byte[] Serialize(this Calsatra.DataModels.Online.DeviceValueQuality d) {
            // ToArray returns every byte written, whatever the stream position is.
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            if (d.Serialize(ms)) {
                return ms.ToArray();
            }
            return null;
        }


        /// <summary>
        /// Deserialize from the received stream to this instance of the class DeviceValueQuality.
        /// </summary>
        /// <param name="d">Instance of DeviceValueQuality to fill with data from ms</param>
        /// <param name="ms">Stream to read data from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of DeviceValueQuality filled with data from the stream</returns>
        public static Calsatra.DataModels.Online.DeviceValueQuality Deserialize(this Calsatra.DataModels.Online.DeviceValueQuality d, System.IO.Stream ms) {
            // Only the three fields are read, and leaveOpen is true, so any bytes after them stay
            // in the caller's stream. A stream that ends early makes BinaryReader throw
            // EndOfStreamException.
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(ms, new System.Text.UTF8Encoding(), true)) {
                d.DeviceId = br.ReadByte();
                d.DataQuality = br.ReadByte();
                d.DataValue = br.ReadUInt32();
            }
            return d;
        }

        /// <summary>
        /// Deserialize from the received byte array to this instance of the class DeviceValueQuality.
        /// </summary>
        /// <param name="d">Instance of DeviceValueQuality to fill with data from ms</param>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of DeviceValueQuality filled with data from the stream</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Online.DeviceValueQuality Deserialize(this Calsatra.DataModels.Online.DeviceValueQuality d, byte[] data) {
            // The array must be exactly MinSize long. Shorter and longer arrays are both rejected
            // before any field is read.
            if (data.Length != Calsatra.DataModels.Online.DeviceValueQuality.MinSize) {
                throw new System.FormatException("Data structure for DeviceValueQuality is wrong size for deserialization (" + Calsatra.DataModels.Online.DeviceValueQuality.MinSize + ").");
            }
            return d.Deserialize(new System.IO.MemoryStream(data));
        }

        /// <summary>
        /// Deserialize from the received stream to a new instance of the class DeviceValueQuality.
        /// </summary>
        /// <param name="ms">Stream to read data from, must have the right amount to do a complete deserialization</param>
        /// <returns>New instance of DeviceValueQuality filled with data from the stream</returns>
        public static Calsatra.DataModels.Online.DeviceValueQuality Deserialize(System.IO.Stream ms) {
            // Fills a new instance, so the caller needs no existing object.
            return new Calsatra.DataModels.Online.DeviceValueQuality().Deserialize(ms);
        }

        /// <summary>
        /// Deserialize from the received byte array to a new instance of the class DeviceValueQuality.
        /// </summary>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of DeviceValueQuality filled with data from the stream</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Online.DeviceValueQuality Deserialize(byte[] data) {
            return new Calsatra.DataModels.Online.DeviceValueQuality().Deserialize(data);
        }
    }
}
