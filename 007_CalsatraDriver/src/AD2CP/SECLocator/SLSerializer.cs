/*
 * Converts the locator messages to and from their little-endian wire form through BinaryReader and
 * BinaryWriter. Each Serialize writes its fields in the same order that its Deserialize reads
 * them, and string fields use the byte widths declared here. The identity packet's layout depends
 * on its Version byte, so both of its methods branch on that value.
 */
namespace Calsatra.Driver.AD2CP.SECLocator
{
    using System.IO;
    using System.Text;

    using Calsatra.Core.Common;

    internal static class DataModelExtension
    {
        #region MessageHeader

        /// <summary>
        /// Width of the Calsatra text field, used both when reading and when writing.
        /// </summary>
        private const int SizeCalsatra = 8;

        /// <summary>
        /// Reads from the start of data, and any bytes past the header fields are not read.
        /// </summary>
        public static void Deserialize(this MessageHeader obj, byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data), Encoding.ASCII))
            {
                obj.Version = br.ReadByte();
                obj.Size = br.ReadByte();
                obj.Calsatra = br.ReadString(SizeCalsatra);
                obj.Param = br.ReadUInt16();
                obj.ToIdent = br.ReadUInt32();
                obj.FromIdent = br.ReadUInt32();
                obj.Command = br.ReadUInt16();
                obj.DataSize = br.ReadUInt16();
            }
        }

        /// <summary>
        /// Writes the same eight fields in reading order, giving the 24-byte header.
        /// </summary>
        public static byte[] Serialize(this MessageHeader obj)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII))
                {
                    bw.Write(obj.Version);
                    bw.Write(obj.Size);
                    bw.Write(obj.Calsatra, SizeCalsatra);
                    bw.Write(obj.Param);
                    bw.Write(obj.ToIdent);
                    bw.Write(obj.FromIdent);
                    bw.Write(obj.Command);
                    bw.Write(obj.DataSize);
                    return ms.ToArray();
                }
            }
        }
        #endregion MessageHeader

        #region SecIdentityPacket

        private const int SizeMacaddress = 6;
        
        private const int SizePad2 = 2;

        private const int SizeInstrumentType = 64;

        private const int SizeFirmwareVersion = 64;

        private const int SizeSerialNo = 32;

        private const int SizeName = 64;

        private const int SizeBBPFirmwareVersion = 14;

        private const int SizeBBPFpgaVersion = 16;

        private const int SizeBBPSerialno = 64;

        private const int SizeBBPName = 64;

        public static void Deserialize(this SECIdentityPacket obj, byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                using (var br = new BinaryReader(ms, Encoding.ASCII))
                {
                    obj.Version = br.ReadByte();
                    obj.Pad = br.ReadByte();
                    obj.Size = br.ReadUInt16();
                    obj.IpAddress = br.ReadUInt32();
                    obj.MacAddress = br.ReadBytes(SizeMacaddress);
                    obj.Error = br.ReadByte();
                    obj.PasswordProtected = br.ReadByte();
                    obj.InstrumentType = br.ReadString(SizeInstrumentType);
                    obj.FirmwareVersion = br.ReadString(SizeFirmwareVersion);
                    obj.SerialNo = br.ReadString(SizeSerialNo);
                    obj.Name = br.ReadString(SizeName);
                    obj.Netmask = br.ReadUInt32();

                    // Versions 2, 3 and 4 carry the BBP block, so a version 3 packet reads the
                    // same 404-byte layout as version 2. Version 1 has no such block and gets
                    // placeholder text instead, and BBPFirmwareMinorVersion keeps whatever value
                    // it already held. Any other version reads nothing past Netmask and leaves the
                    // BBP fields untouched.
                    if (obj.Version == 2 || obj.Version == 3 || obj.Version == 4)
                    {
                        obj.BBPFirmwareVersion = br.ReadString(SizeBBPFirmwareVersion);
                        obj.BBPFirmwareMinorVersion = br.ReadUInt16();
                        obj.BBPFPGAVersion = br.ReadString(SizeBBPFpgaVersion);
                        obj.BBPSerialNo = br.ReadString(SizeBBPSerialno);
                        obj.BBPName = br.ReadString(SizeBBPName);
                    }
                    else if (obj.Version == 1)
                    {
                        obj.BBPFirmwareVersion = "Unknown";
                        obj.BBPFPGAVersion = "Unknown";
                        obj.BBPSerialNo = "Unknown";
                        obj.BBPName = "Unknown";
                    }

                    // The frequency, sensor and beam words follow the BBP block only in version 4.
                    if (obj.Version == 4)
                    {
                        obj.Frequency = br.ReadUInt16();
                        obj.Sensors = br.ReadUInt16();
                        obj.NBeams = br.ReadUInt16();
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors Deserialize, except that the BBP block is written for every Version of 2 or
        /// more. Version 1 output stops after Netmask at 244 bytes, so its placeholder strings are
        /// never written.
        /// </summary>
        public static byte[] Serialize(this SECIdentityPacket obj)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII))
                {
                    bw.Write(obj.Version);
                    bw.Write(obj.Pad);
                    bw.Write(obj.Size);
                    bw.Write(obj.IpAddress);
                    bw.Write(obj.MacAddress, SizeMacaddress);
                    bw.Write(obj.Error);
                    bw.Write(obj.PasswordProtected);
                    bw.Write(obj.InstrumentType, SizeInstrumentType);
                    bw.Write(obj.FirmwareVersion, SizeFirmwareVersion);
                    bw.Write(obj.SerialNo, SizeSerialNo);
                    bw.Write(obj.Name, SizeName);
                    bw.Write(obj.Netmask);
                    
                    if (obj.Version >= 2)
                    {
                        bw.Write(obj.BBPFirmwareVersion, SizeBBPFirmwareVersion);
                        bw.Write(obj.BBPFirmwareMinorVersion);
                        bw.Write(obj.BBPFPGAVersion, SizeBBPFpgaVersion);
                        bw.Write(obj.BBPSerialNo, SizeBBPSerialno);
                        bw.Write(obj.BBPName, SizeBBPName);
                    }

                    if (obj.Version == 4)
                    {
                        bw.Write(obj.Frequency);
                        bw.Write(obj.Sensors);
                        bw.Write(obj.NBeams);
                    }

                    return ms.ToArray();
                }
            }
        }
        #endregion SecIdentityPacket

        #region NetworkConfiguration

        /// <summary>
        /// Reads the fields in declared order, taking HostName at SizeOfHostName bytes and Pad1 as
        /// SizeOfPad1 raw bytes.
        /// </summary>
        public static void Deserialize(this NetworkConfiguration obj, byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data), Encoding.ASCII))
            {
                obj.Version = br.ReadByte();
                obj.Pad = br.ReadByte();
                obj.Size = br.ReadUInt16();
                obj.Addr = br.ReadUInt32();
                obj.Netmask = br.ReadUInt32();
                obj.Gateway = br.ReadUInt32();
                obj.Server = br.ReadUInt32();
                obj.Speed = br.ReadUInt32();
                obj.Duplex = br.ReadUInt32();
                obj.HostName = br.ReadString(NetworkConfiguration.SizeOfHostName);
                obj.Dhcp = br.ReadByte();
                obj.Spare = br.ReadByte();
                obj.Pad1 = br.ReadBytes(NetworkConfiguration.SizeOfPad1);
            }
        }

        public static byte[] Serialize(this NetworkConfiguration obj)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII))
                {
                    bw.Write(obj.Version);
                    bw.Write(obj.Pad);
                    bw.Write(obj.Size);
                    bw.Write(obj.Addr);
                    bw.Write(obj.Netmask);
                    bw.Write(obj.Gateway);
                    bw.Write(obj.Server);
                    bw.Write(obj.Speed);
                    bw.Write(obj.Duplex);
                    bw.Write(obj.HostName, NetworkConfiguration.SizeOfHostName);
                    bw.Write(obj.Dhcp);
                    bw.Write(obj.Spare);
                    // Pad1 is written at whatever length it holds, so the 96-byte total needs a
                    // 2-byte array. A null array makes BinaryWriter throw ArgumentNullException.
                    bw.Write(obj.Pad1);
                    return ms.ToArray();
                }
            }
        }
        #endregion NetworkConfiguration
    }
}
