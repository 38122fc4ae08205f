/*
 * Holds one event report: level, code, source and a text message, plus header fields and a
 * checksum. The constructor presets Id 64, Type 'M' and Size MinSize 30. StationTime keeps its
 * value in UTC whole seconds.
 */
using System;

namespace Calsatra.DataModels.Online
{
    public class EventMessage
    {
        public byte Id;

        public byte Type;

        public ushort Size;

        private DateTime? stationTime;

        public ushort StationId;

        public byte DeviceId;

        public byte Spare;

        public ushort SequenceNo;

        public ushort Level;
        public uint Code;
        public uint Source;
        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public string Message;
        public ushort Checksum;
        public static ushort MinSize = 30;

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

        public EventMessage()
        {
            Id = 64;
            Type = (byte)'M';
            Size = MinSize;
            StationTime = null;
        }
    }

}
