/*
 * Describes a station and the devices attached to it. The station record carries a name,
 * configuration interval, method, retransmission count, sequence, packet and sample numbers, spare
 * bytes and a device array. Each Device holds ids, a packed device type, a name, channel index,
 * type and configuration bytes, and position fields. The constructors allocate Spares and
 * ChannelConfig at the lengths of their size constants and set empty names and an empty device
 * list, so no reference field starts null.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Online
{
    [XmlType(TypeName = "station")]
    public class Station
    {

        public byte Id;

        public byte Type;

        public ushort Size;

        private DateTime? stationTime;

        [XmlAttribute("stationId")]
        public ushort StationId;

        [XmlAttribute("stationName")]
        public string StationName;

        public ushort ConfigurationInterval;

        public ushort Method;

        public ushort Retransmissions;

        [XmlAttribute("sequenceNo")]
        public ushort SequenceNo;

        public byte[] Spares;

        [XmlElement("devices", Type = typeof(Device[]))]
        public Device[] Devices;

        public byte PacketNo;

        public byte SampleNo;

        public ushort Checksum;
        /// <summary>
        /// The constructor allocates Spares at this length, so a fresh station holds ten zero
        /// bytes.
        /// </summary>
        public static readonly int SpareSize = 10;
        public static readonly int StationNameSize = 16;
        public static readonly int MinSize = 54;

        public DateTime? StationTime {
            get {
                return stationTime;
            }
            set {
                if (value != null && value.HasValue)
                {
                    DateTime dt2 = value.Value.ToUniversalTime();
                    stationTime=new DateTime(dt2.Year,dt2.Month,dt2.Day,dt2.Hour,dt2.Minute,dt2.Second,dt2.Kind);
                }
                else
                    stationTime = value;
            }
        }

        public Station()
        {
            Id = 64;
            Type = (byte)'S';
            Size = (ushort)MinSize;
            StationTime = null;
            StationName = "";
            Spares = new byte[SpareSize];
            Devices = new Device[0];
        }
    }

    [XmlType(TypeName = "device")]
    public class Device
    {
        [XmlAttribute("deviceId")]
        public byte DeviceId;

        [XmlAttribute("parentId")]
        public byte ParentId;

        /// <summary>
        /// Serialized as a nested deviceType element whose attributes are the four bytes of the
        /// packed type.
        /// </summary>
        [XmlElement("deviceType")]
        public DeviceType DeviceTypeId;

        [XmlAttribute("name")]
        public string Name;

        public byte ChannelIdx;

        /// <summary>
        /// XmlSerializer writes this as the enum member name in the channelType attribute.
        /// </summary>
        [XmlAttribute("channelType")]
        public ChannelType ChannelType;

        public byte[] ChannelConfig;

        public short Position;

        public byte[] Spares;

        public short ConfigPos;

        public ushort ConfigSize;
        public static readonly int SpareSize = 2;
        public static readonly int NameSize = 16;
        public static readonly int ChannelConfigSize = 16;
        public static readonly int MinSize = 48;
        public static readonly int FixedSize = 48;

        public Device()
        {
            Name = "";
            ChannelConfig = new byte[ChannelConfigSize];
            Spares = new byte[SpareSize];
        }
    }
}
