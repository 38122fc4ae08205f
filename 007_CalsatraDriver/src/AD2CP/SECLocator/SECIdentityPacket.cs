/*
 * Holds a unit's identity, whose layout grows with Version: base fields only, then a BBP block,
 * then three trailing words.
 */
namespace Calsatra.Driver.AD2CP.SECLocator
{
    public class SECIdentityPacket
    {
        /// <summary>
        /// 1+1+2+4+6+1+1+64+64+32+64+4 = 244 bytes, covering the fields up to Netmask.
        /// </summary>
        public const int SizeOfPacketv1 = 244;

        /// <summary>
        /// Adds the 160-byte BBP block of 14+2+16+64+64 bytes.
        /// </summary>
        public const int SizeOfPacketv2 = 404;

        /// <summary>
        /// Adds Frequency, Sensors and NBeams at two bytes each.
        /// </summary>
        public const int SizeOfPacketv4 = 410;

        public byte Version { get; set; }

        public byte Pad { get; set; }

        public ushort Size { get; set; }

        public uint IpAddress { get; set; }

        public byte[] MacAddress { get; set; }

        public byte Error { get; set; }

        public byte PasswordProtected { get; set; }

        public string InstrumentType { get; set; }

        public string FirmwareVersion { get; set; }

        public string SerialNo { get; set; }

        public string Name { get; set; }

        public uint Netmask { get; set; }

        public string BBPFirmwareVersion { get; set; }

        public ushort BBPFirmwareMinorVersion { get; set; }

        public string BBPFPGAVersion { get; set; }

        public string BBPSerialNo { get; set; }

        public string BBPName { get; set; }

        public ushort Frequency { get; set; }

        public ushort Sensors { get; set; }

        public ushort NBeams { get; set; }
    }
}
