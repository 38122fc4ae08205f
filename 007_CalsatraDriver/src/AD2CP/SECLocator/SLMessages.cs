/*
 * Holds a network configuration record. In serialized order its fields take 1+1+2+6×4+64+1+1+2 =
 * 96 bytes, which is SizeOfPacket.
 */
namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class NetworkConfiguration
    {
        public const int SizeOfPacket = 96;
        /// <summary>
        /// These are the byte widths the serializer uses for HostName and for Pad1.
        /// </summary>
        public const int SizeOfHostName = 64;
        public const int SizeOfPad1 = 2;

        public byte Version { get; set; }
        public byte Pad { get; set; }
        public ushort Size { get; set; }
        public uint Addr { get; set; }
        public uint Netmask { get; set; }
        public uint Gateway { get; set; }
        public uint Server { get; set; }
        public uint Speed { get; set; }
        public uint Duplex { get; set; }
        public string HostName { get; set; }
        public byte Dhcp { get; set; }
        public byte Spare { get; set; }
        public byte[] Pad1 { get; set; }
    }
}
