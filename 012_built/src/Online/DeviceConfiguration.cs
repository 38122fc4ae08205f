/*
 * Holds one configuration record for a device at a station: header fields, a raw Data payload and
 * a checksum, with stationId, deviceId, sequenceNo, sampleNo and packetNo written as XML
 * attributes. The constructor presets Id 64, Type 'C', Size MinSize 20 and an empty payload.
 * StationTime stores its value in UTC, cut to whole seconds.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Online
{
    [XmlType(TypeName = "deviceConfig")]
    public class DeviceConfiguration
    {

        public byte Id;

        public byte Type;

        public ushort Size;

        private DateTime? stationTime;

        [XmlAttribute("stationId")]
        public ushort StationId;

        [XmlAttribute("deviceId")]
        public byte DeviceId;

        public byte Spare;

        [XmlAttribute("sequenceNo")]
        public ushort SequenceNo;

        [XmlAttribute("sampleNo")]
        public byte SampleNo;

        [XmlAttribute("packetNo")]
        public byte PacketNo;

        public byte[] Data;
        public ushort Checksum;
        public static readonly ushort MinSize = 20;

        public DateTime? StationTime {
            get {
                return stationTime;
            }
            set {
                if (value != null && value.HasValue)
                {
                    DateTime dt2 = value.Value.ToUniversalTime();
                    // For example, 10:15:30.750 local time at UTC+2 is kept as 08:15:30 UTC. Null
                    // clears the value.
                    stationTime=new DateTime(dt2.Year,dt2.Month,dt2.Day,dt2.Hour,dt2.Minute,dt2.Second,dt2.Kind);
                }
                else
                    stationTime = value;
            }
        }
        public DeviceConfiguration()
        {
            Id = 64;
            Type = (byte)'C';
            Size = MinSize;
            StationTime = null;
            Data = new byte[0];
        }
    }

}
