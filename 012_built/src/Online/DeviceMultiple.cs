/*
 * Carries values from several devices of one station in a single record: a header, an array of
 * per-device entries and a checksum. The constructor presets Id 64, Type 0x45, Size MinSize 18 and
 * an empty array. StationTime keeps its value in UTC whole seconds.
 */
using System;

namespace Calsatra.DataModels.Online
{
    public class DeviceMultiple
    {
        public byte Id;

        public byte Type;

        public ushort Size;

        private DateTime? stationTime;

        public ushort StationId;

        public ushort SequenceNo;

        public DeviceValueQuality[] Data;
        public ushort Checksum;
        public static ushort MinSize = 18;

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

        public DeviceMultiple()
        {
            Id = 64;
            Type = 0x45;
            Size = MinSize;
            StationTime = null;
            Data = new DeviceValueQuality[0];
        }
    }

    public class DeviceValueQuality
    {
        public byte DeviceId;

        public byte DataQuality;

        public uint DataValue;
        /// <summary>
        /// Both sizes are 6 because each entry is fixed: one byte of device id, one byte of quality
        /// and a four-byte value.
        /// </summary>
        public static ushort MinSize = 6;
        public static ushort FixedSize = 6;
    }

}
