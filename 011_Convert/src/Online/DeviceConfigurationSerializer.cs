using System;
using System.Linq;
using System.Text;

namespace Calsatra.Convert.Online {
    public static class DeviceConfigurationSerializer {
        /// <summary>
        /// This function is called by Serialize to set the necessary fields to correct values.
        /// </summary>
        public static Calsatra.DataModels.Online.DeviceConfiguration PrepareForSerialization(this Calsatra.DataModels.Online.DeviceConfiguration d) {
            d.Id = 0x40;
            d.Type = (byte)'C';
            // Null Data counts as 0 bytes, and the total is rounded up to an even byte count. A
            // sum of 31 gives Size 32; a sum of 30 stays 30.
            d.Size = (ushort)(((d.Data == null ? 0 : d.Data.Length) + Calsatra.DataModels.Online.DeviceConfiguration.MinSize + 1) / 2 * 2);
            return d;
        }

        /// <summary>
        /// Serialize class DeviceConfiguration and put the data in the received stream which may
        /// be a stream to socket or file etc.
        /// </summary>
        /// <param name="d">Instance of DeviceConfiguration</param>
        /// <param name="ms">Stream to put serialized data in</param>
        /// <returns>True if succesful</returns>
        /// <exception cref="System.FormatException">The checksum could not be calculated</exception>
        public static bool Serialize(this Calsatra.DataModels.Online.DeviceConfiguration d, System.IO.Stream ms) {
            // Serialize returns the bytes or throws FormatException, so this method never returns
            // false; exceptions reach the caller.
            byte[] b = d.Serialize();
            ms.Write(b,0,b.Length);
            // No reason found to fail now so we always return true
            return true;
        }

        /// <summary>
        /// Serialize class DeviceConfiguration and return a byte array as a serialized
        /// representation of the instance.
        /// </summary>
        /// <param name="d">Instance of DeviceConfiguration</param>
        /// <returns>Byte array representation of d</returns>
        /// <exception cref="System.FormatException">Unable to create checksum because of invalid structure</exception>
        public static byte[] Serialize(this Calsatra.DataModels.Online.DeviceConfiguration d) {
            byte[] b;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            using (System.IO.BinaryWriter sw = new System.IO.BinaryWriter(ms)) {
                // Must run before the header is written, or stale Id, Type and Size would go out.
                // It also changes d itself.
                d.PrepareForSerialization();
                sw.Write(d.Id);
                sw.Write(d.Type);
                sw.Write((ushort)(d.Size / 2));
                // Deserialize reads this field back as exactly 6 bytes.
                sw.Write(Calsatra.Core.Common.PdTools.DateTimeToClock(d.StationTime));
                sw.Write(d.StationId);
                sw.Write(d.DeviceId);
                sw.Write(d.Spare);
                sw.Write(d.SequenceNo);
                sw.Write(d.SampleNo);
                sw.Write(d.PacketNo);
                if (d.Data != null) {
                    sw.Write(d.Data);
                }
                // Pads to an even length before the checksum, so the total matches the even Size
                // and the checksum starts at an even offset.
                if (ms.Length % 2 == 1) {
                    sw.Write((byte)(0x00));
                }

                // Reserves the last two bytes with the old value; they are overwritten below once
                // the checksum is known.
                sw.Write(d.Checksum);

                b = ms.ToArray();
                // The checksum covers every byte except the two reserved for it.
                UInt16? checksum = Calsatra.Core.Common.CalsatraChecksum.CalculateCalsatraChecksum(b, 0, b.Length - 2);
                if (checksum == null) {
                    throw new System.FormatException("Unable to calculate checksum for DeviceConfiguration.");
                }
                d.Checksum = checksum ?? 0;
                // Stored low byte first, the same order BinaryWriter and ReadUInt16 use.
                b[b.Length - 2] = (byte)(d.Checksum & 0x00FF);
                b[b.Length - 1] = (byte)((d.Checksum & 0xFF00) >> 8);
            }
            ms.Close();

            return b;
        }

        /// <summary>
        /// Deserialize from the received byte array to this instance of the class DeviceConfiguration.
        /// </summary>
        /// <param name="d">Instance of DeviceConfiguration to fill with data from ms</param>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of DeviceConfiguration filled with data from the stream</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Online.DeviceConfiguration Deserialize(this Calsatra.DataModels.Online.DeviceConfiguration d, byte[] data) {
            // Only the lower bound is checked here; the exact length is checked against the size
            // header below.
            if (data.Length < Calsatra.DataModels.Online.DeviceConfiguration.MinSize) {
                throw new System.FormatException("Data structure for DeviceConfiguration is wrong size for deserialization (" + Calsatra.DataModels.Online.DeviceConfiguration.MinSize + ").");
            }
            using (System.IO.BinaryReader br = new System.IO.BinaryReader(new System.IO.MemoryStream(data))) {
                d.Id = br.ReadByte();
                if (d.Id != 0x40) {
                    throw new System.FormatException("Invalid DeviceConfiguration structure, id tag is not \'@\' : 0x" + d.Id.ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { d.Id }) + "').");
                }
                d.Type = br.ReadByte();
                if (d.Type != 'C') {
                    throw new System.FormatException("Invalid DeviceConfiguration structure, type tag is not \'C\' : 0x" + d.Type.ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { d.Type }) + "').");
                }
                // The header holds a count of 16-bit words, so a header of 16 means 32 bytes. It
                // must equal the whole array length, so any extra or missing bytes are rejected.
                d.Size = (ushort)(br.ReadUInt16() * 2);
                if (d.Size != data.Length) {
                    throw new System.FormatException("Invalid size for DeviceConfiguration structure : " + data.Length + " (" + d.Size + ").");
                }

                d.StationTime = Calsatra.Core.Common.PdTools.ClockToDateTime(br.ReadBytes(6), 0);
                d.StationId = br.ReadUInt16();
                d.DeviceId = br.ReadByte();
                d.Spare = br.ReadByte();
                d.SequenceNo = br.ReadUInt16();
                d.SampleNo = br.ReadByte();
                d.PacketNo = br.ReadByte();
                // Data is everything between the fixed fields and the checksum, so a pad byte
                // added by Serialize comes back as part of Data.
                d.Data = br.ReadBytes(data.Length - Calsatra.DataModels.Online.DeviceConfiguration.MinSize);
                d.Checksum = br.ReadUInt16();
            }
            return d;
        }

        /// <summary>
        /// Deserialize from the received byte array to a new instance of the class DeviceConfiguration.
        /// </summary>
        /// <param name="data">Byte array to deserialize from, must have the right amount to do a complete deserialization</param>
        /// <returns>Instance of DeviceConfiguration filled with data from the array</returns>
        /// <exception cref="System.FormatException">Unable to deserialize because the data array is too big or small</exception>
        public static Calsatra.DataModels.Online.DeviceConfiguration Deserialize(byte[] data) {
            return (new Calsatra.DataModels.Online.DeviceConfiguration()).Deserialize(data);
        }
    }
}
