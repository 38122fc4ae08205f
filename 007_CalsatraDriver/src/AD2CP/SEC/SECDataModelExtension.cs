/*
 * Turns SEC message payloads into their objects and back, using a BinaryReader or BinaryWriter
 * over a MemoryStream and going field by field in the layout each region's comment gives.
 * Deserialize fills the object passed in, and Serialize builds a new byte array. Fixed-width
 * strings are read with ReadString(int) and written with BinaryWriterExtension.Write, which cuts
 * or zero-pads them to the field width. Padding is skipped when reading and written as zeros, so
 * each Serialize output is exactly the SizeOf length of its type: 72, 76, 8 and 68 bytes.
 */
using System.IO;
using System.Text;

using Calsatra.Core.Common;
using Calsatra.Driver.AD2CP.SECLocator;

namespace Calsatra.Driver.AD2CP.SEC
{
    /// <summary>
    /// Payload layouts of the SEC messages (see Commands): little endian, strings are fixed-width ASCII,
    /// 0-padded, IPv4 values in IPAddress's integer form.
    /// </summary>
    public static class SECDataModelExtension
    {
        #region BoardInfo

        // FwVersion char[32], FwRepoVersion char[32], MacAddr u8[6], pad u8[2]: 72 bytes
        public const int SizeOfBoardInfo = 72;
        /// <summary>
        /// These widths are shared by Deserialize and Serialize; changing one moves every later
        /// field on both sides of the link.
        /// </summary>
        private const int SizeFwVersion = 32;
        private const int SizeFwRepoVersion = 32;
        private const int SizeMacAddr = 6;

        public static void Deserialize(this BoardInfo obj, byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data), Encoding.ASCII))
            {
                // Reads 32+32+6 = 70 bytes and never reads the 2 pad bytes, so a 70-byte buffer is
                // enough; a shorter one makes BinaryReader throw EndOfStreamException.
                obj.FwVersion = br.ReadString(SizeFwVersion);
                obj.FwRepoVersion = br.ReadString(SizeFwRepoVersion);
                obj.MacAddr = br.ReadBytes(SizeMacAddr);
            }
        }

        public static byte[] Serialize(this BoardInfo obj)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms, Encoding.ASCII))
            {
                bw.Write(obj.FwVersion, SizeFwVersion);
                bw.Write(obj.FwRepoVersion, SizeFwRepoVersion);
                bw.Write(obj.MacAddr, SizeMacAddr);
                // Two zero bytes of padding bring the length from 70 to 72.
                bw.Write((ushort)0);
                return ms.ToArray();
            }
        }
        #endregion BoardInfo

        #region SECConfiguration

        // IPv4Addr u32, IPv4Netmask u32, HostName char[64], EnableTelnet u8, pad u8[3]: 76 bytes
        public const int SizeOfSECConfiguration = 76;
        private const int SizeHostName = 64;

        public static void Deserialize(this SECConfiguration obj, byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data), Encoding.ASCII))
            {
                // BinaryReader reads little endian, which matches IPAddress's integer form: the
                // bytes C0 A8 01 0A become 0x0A01A8C0, and new IPAddress(0x0A01A8C0) is
                // 192.168.1.10.
                obj.IPv4Addr = br.ReadUInt32();
                obj.IPv4Netmask = br.ReadUInt32();
                obj.HostName = br.ReadString(SizeHostName);
                obj.EnableTelnet = br.ReadByte();
            }
        }

        public static byte[] Serialize(this SECConfiguration obj)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms, Encoding.ASCII))
            {
                bw.Write(obj.IPv4Addr);
                bw.Write(obj.IPv4Netmask);
                bw.Write(obj.HostName, SizeHostName);
                bw.Write(obj.EnableTelnet);
                // Three zero bytes make 4+4+64+1+3 = 76; Deserialize reads only the first 73.
                bw.Write(new byte[3]);
                return ms.ToArray();
            }
        }
        #endregion SECConfiguration

        #region PTPStatus

        // Enabled u8, Synchronized u8, pad u16, MasterIPv4Addr u32: 8 bytes
        public const int SizeOfPTPStatus = 8;

        public static void Deserialize(this PTPStatus obj, byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data), Encoding.ASCII))
            {
                obj.Enabled = br.ReadByte();
                obj.Synchronized = br.ReadByte();
                // Skips the 2-byte pad so that the master address is read at offset 4.
                br.ReadUInt16();
                obj.MasterIPv4Addr = br.ReadUInt32();
            }
        }

        public static byte[] Serialize(this PTPStatus obj)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms, Encoding.ASCII))
            {
                bw.Write(obj.Enabled);
                bw.Write(obj.Synchronized);
                // The zero pad keeps MasterIPv4Addr at offset 4, where Deserialize expects it.
                bw.Write((ushort)0);
                bw.Write(obj.MasterIPv4Addr);
                return ms.ToArray();
            }
        }
        #endregion PTPStatus

        #region BundeFwUpgradeStatus

        // BbpStatus.Progress i32, BbpStatus.Message char[64]: 68 bytes
        public const int SizeOfBundeFwUpgradeStatus = 68;
        private const int SizeMessage = 64;

        public static void Deserialize(this BundeFwUpgradeStatus obj, byte[] data)
        {
            using (var br = new BinaryReader(new MemoryStream(data), Encoding.ASCII))
            {
                // A new FwUpgradeStatus replaces the old one instead of updating it, so code that
                // still holds the previous BbpStatus keeps its old values.
                obj.BbpStatus = new FwUpgradeStatus
                {
                    Progress = br.ReadInt32(),
                    Message = br.ReadString(SizeMessage)
                };
            }
        }

        public static byte[] Serialize(this BundeFwUpgradeStatus obj)
        {
            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms, Encoding.ASCII))
            {
                // A 4-byte signed progress value followed by the 64-byte message makes 68 bytes,
                // with no padding.
                bw.Write(obj.BbpStatus.Progress);
                bw.Write(obj.BbpStatus.Message, SizeMessage);
                return ms.ToArray();
            }
        }
        #endregion BundeFwUpgradeStatus
    }
}
