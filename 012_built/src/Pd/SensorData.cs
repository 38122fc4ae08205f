/*
 * Holds the sensor readings of one sample: battery, sound speed, heading, pitch, roll, pressure,
 * temperature, analog inputs, error and status. Every reading is nullable, so a value the record
 * lacks stays null instead of reading as zero. Only the timestamp and checksum always hold a
 * value.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Pd
{
    [XmlType(TypeName = "pd_sensordata")]
    public class SensorData
    {
        public static readonly int MinSize = 32;

        private DateTime timeStamp;

        private PdErrors? error;

        private PdStatusBits? status;

        /// <summary>
        /// Each analog entry is nullable on its own, so one input can be missing while others are
        /// present. The array itself starts null.
        /// </summary>
        private ushort?[] analog;

        private double? battery;

        private double? soundSpeed;

        private double? heading;

        private double? pitch;

        private double? roll;

        private double? pressure;
        private double? temperature;
        private ushort checksum;

        public DateTime Timestamp { get => timeStamp; set => timeStamp = value; }

        public PdErrors? Error { get => error; set => error = value; }

        public PdStatusBits? Status { get => status; set => status = value; }

        public ushort?[] Analog { get => analog; set => analog = value; }

        public double? Battery { get => battery; set => battery = value; }
        public double? SoundSpeed { get => soundSpeed; set => soundSpeed = value; }
        public double? Heading { get => heading; set => heading = value; }
        public double? Pitch { get => pitch; set => pitch = value; }
        public double? Roll { get => roll; set => roll = value; }
        public double? Pressure { get => pressure; set => pressure = value; }
        public double? Temperature { get => temperature; set => temperature = value; }
        public ushort Checksum { get => checksum; set => checksum = value; }
    }

}
