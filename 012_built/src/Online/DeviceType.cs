/*
 * Packs a device's manufacturer, product type, revision and spare bytes into one uint and back,
 * using implicit conversions in both directions that lose nothing.
 */
using System.Xml.Serialization;

namespace Calsatra.DataModels.Online
{
    [XmlType("deviceType")]
    public struct DeviceType
    {
        [XmlAttribute("manifacturer")]
        public byte Manifacturer;

        [XmlAttribute("productType")]
        public byte ProductType;

        [XmlAttribute("revision")]
        public byte Revision;

        public byte Spare;

        public static implicit operator uint(DeviceType d)
        {
            // Manifacturer fills the top byte and Spare the lowest. For example, 1, 2, 3, 4 gives
            // 0x01020304, and converting that back yields the same four bytes.
            return (uint)d.Manifacturer << 24 |
                   (uint)d.ProductType << 16 |
                   (uint)d.Revision << 8 |
                   d.Spare;
        }

        public static implicit operator DeviceType(uint d)
        {
            return new DeviceType {
                Manifacturer = (byte)((d >> 24) & 0xff),
                ProductType = (byte)((d >> 16) & 0xff),
                Revision = (byte)((d >> 8) & 0xff),
                Spare = (byte)(d & 0xff)
            };
        }
    }
}
