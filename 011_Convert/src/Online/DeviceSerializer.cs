using System;
using System.Linq;
using System.Text;

namespace Calsatra.Convert.Online {
    /// <summary>
    /// Device has no Id, Type, Size or checksum; it is a fixed layout of Device.MinSize bytes,
    /// little-endian through BinaryWriter and BinaryReader.
    /// </summary>
    public static class DeviceSerializer {
        /// <summary>
        /// Serialize class Device and put the data in the received stream which may
        /// be a stream to socket or file etc.
        /// </summary>
        /// <param name="d">Instance of Device</param>
        /// <param name="ms">Stream to put serialized data in</param>
        /// <returns>True if succesful</returns>
        /// <exception cref="System.FormatException">One or more fields does not have the right size to be serialized</exception>
        public static bool Serialize(this Calsatra.DataModels.Online.Device d, System.IO.Stream ms) {
            // leaveOpen is true, so the caller's stream stays open after the writer is disposed.
            // No string or char is written directly, so the encoding does not affect the output.
            using (System.IO.BinaryWriter sw = new System.IO.BinaryWriter(ms, new UTF8Encoding(false, true), true)) {
                sw.Write(d.DeviceId);
                sw.Write(d.ParentId);
                sw.Write(d.DeviceTypeId.Manifacturer);
                sw.Write(d.DeviceTypeId.ProductType);
                sw.Write(d.DeviceTypeId.Revision);
                sw.Write(d.DeviceTypeId.Spare);
                // Name always takes NameSize bytes. On read it is decoded as ASCII and trimmed of
                // '\0' and then whitespace, so leading or trailing spaces do not round-trip.
                byte[] nameBytes = new byte[Calsatra.DataModels.Online.Device.NameSize];
                Calsatra.Core.Common.BinaryStructHelper.StringToFixedByteArray(d.Name, ref nameBytes);
                sw.Write(nameBytes);
                sw.Write(d.ChannelIdx);
                // Written as one byte; Deserialize maps it back with Enum.ToObject, which also
                // accepts values the enum does not define.
                sw.Write((byte)d.ChannelType);
                // ChannelConfig and Spares must be exactly their fixed size, since Deserialize
                // reads fixed counts and any difference would shift every later field. The
                // exception comes after earlier fields are already written, so a caller's stream
                // may hold a partial record.
                if (d.ChannelConfig.Length != Calsatra.DataModels.Online.Device.ChannelConfigSize) {
                    throw new System.FormatException("Unable to serialize ChannelCofig as the field is wrong size " + Calsatra.DataModels.Online.Device.ChannelConfigSize + " bytes (" + d.ChannelConfig.Length + ").");
                }
                sw.Write(d.ChannelConfig);
                sw.Write(d.Position);
                if (d.Spares.Length != Calsatra.DataModels.Online.Device.SpareSize) {
                    throw new System.FormatException("Unable to serialize Spares as the field is wrong size " + Calsatra.DataModels.Online.Device.SpareSize + " bytes (" + d.Spares.Length + ").");
                }
                sw.Write(d.Spares);
                sw.Write(d.ConfigPos);
                sw.Write(d.ConfigSize);
            }
            // I could not think of a reason to abort in the middle of serialization so we always return true
            return true;
        }

        /// <summary>
        /// Serialize class Device and return a byte array as a serialized
        /// representation of the instance.
        /// </summary>
        /// <param name="d">Instance of Device</param>
        /// <returns>Byte array representation of d or null if serialization failed</returns>
        public static byte[] Serialize(this Calsatra.DataModels.Online.Device d) {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // Serialize(Stream) returns true or throws, so failures reach the caller as
            // FormatException rather than null.
            if (d.Serialize(ms)) {
                return ms.ToArray();
            }
            return null;
        }


        /// <summary>
        /// Deserialize from the received stream to this instance of the class Device.
        /// </summary>
        /// <param name="d">Instance of Device to fill with data from ms</param>
        /// <param name="ms">Stream to read data from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of Device filled with data from the stream</returns>
        public static Calsatra.DataModels.Online.Device Deserialize(this Calsatra.DataModels.Online.Device d, System.IO.Stream ms) {
            // This overload does no length check. On a short stream ReadByte and ReadInt16 throw
            // EndOfStreamException, while ReadBytes returns fewer bytes than asked for.
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(ms, new UTF8Encoding(), true)) {
                d.DeviceId = br.ReadByte();
                d.ParentId = br.ReadByte();
                d.DeviceTypeId.Manifacturer = br.ReadByte();
                d.DeviceTypeId.ProductType = br.ReadByte();
                d.DeviceTypeId.Revision = br.ReadByte();
                d.DeviceTypeId.Spare = br.ReadByte();
                // ASCII decoding turns bytes above 0x7F into '?'.
                d.Name = System.Text.Encoding.ASCII.GetString(br.ReadBytes(Calsatra.DataModels.Online.Device.NameSize)).Trim(new char [] {'\0'}).Trim();
                d.ChannelIdx = br.ReadByte();
                d.ChannelType = (Calsatra.DataModels.Online.ChannelType)Enum.ToObject(typeof(Calsatra.DataModels.Online.ChannelType), br.ReadByte());
                d.ChannelConfig = br.ReadBytes(Calsatra.DataModels.Online.Device.ChannelConfigSize);
                // Position and ConfigPos are signed 16-bit values and ConfigSize is unsigned,
                // matching the writes.
                d.Position = br.ReadInt16();
                d.Spares = br.ReadBytes(Calsatra.DataModels.Online.Device.SpareSize);
                d.ConfigPos = br.ReadInt16();
                d.ConfigSize = br.ReadUInt16();
            }
            return d;
        }

        /// <summary>
        /// Deserialize from the received byte array to this instance of the class Device.
        /// </summary>
        /// <param name="d">Instance of Device to fill with data from ms</param>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of Device filled with data from the stream</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Online.Device Deserialize(this Calsatra.DataModels.Online.Device d, byte[] data) {
            // Unlike the other serializers, the array overload requires exactly MinSize bytes, not
            // just a minimum.
            if (data.Length != Calsatra.DataModels.Online.Device.MinSize) {
                throw new System.FormatException("Data structure for Device is wrong size for deserialization (" + Calsatra.DataModels.Online.Device.MinSize + ").");
            }
            return d.Deserialize(new System.IO.MemoryStream(data));
        }

        /// <summary>
        /// Deserialize from the received stream to a new instance of the class Device.
        /// </summary>
        /// <param name="ms">Stream to read data from, must have the right amount to do a complete deserialization</param>
        /// <returns>New instance of Device filled with data from the stream</returns>
        public static Calsatra.DataModels.Online.Device Deserialize(System.IO.Stream ms) {
            return (new Calsatra.DataModels.Online.Device()).Deserialize(ms);
        }

        /// <summary>
        /// Deserialize from the received byte array to a new instance of the class Device.
        /// </summary>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of Device filled with data from the stream</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Online.Device Deserialize(byte[] data) {
            return (new Calsatra.DataModels.Online.Device()).Deserialize(data);
        }
    }
}
