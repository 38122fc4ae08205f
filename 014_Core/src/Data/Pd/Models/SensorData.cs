using Calsatra.Core.Common;
using System;
using System.Xml.Serialization;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Class to hold Sensor data from a profile.
    /// </summary>
    [XmlType(TypeName = "pd_sensordata")]
    public class SensorData : ICloneable
    {
        /// <summary>
        /// Timestamp from Instrument for this set of sensor data.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Error bitfield from instrument. These errors are not considered valid if
        /// the instrument is configured for searching for bottom.
        /// </summary>
        public PdErrors? Error { get; set; }

        /// <summary>
        /// Status bitfield from instrument. These status bits are not considered valid if
        /// the instrument is configured for searching for bottom.
        /// </summary>
        public PdStatusBits? Status { get; set; }

        /// <summary>
        /// Analog inputs from instrument.
        /// </summary>
        public ushort?[] Analog { get; set; }

        /// <summary>
        /// Battery voltage from instrument.
        /// </summary>
        public double? Battery { get; set; }

        /// <summary>
        /// Calculated or measured speed of sound.
        /// </summary>
        public double? SoundSpeed { get; set; }
        /// <summary>
        /// Measured headig. 0-360 degree.
        /// </summary>
        public double? Heading { get; set; }
        public double? Pitch { get; set; }

        /// <summary>
        /// Instrument roll
        /// </summary>
        public double? Roll { get; set; }

        /// <summary>
        /// Measured pressure from instrument.
        /// </summary>
        public double? Pressure { get; set; }

        /// <summary>
        /// Measured temperature from instrument.
        /// </summary>
        public double? Temperature { get; set; }

        /// <summary>
        /// Backpointer to the profile data container.
        /// </summary>
        public ProfileData Profile { get; set; }

        /// <summary>
        /// Configuration at the time the data was collected.
        /// </summary>
        public IInstrumentConfiguration Configuration { get; set; }

        /// <summary>
        /// Orientation acceleration. x, y, z
        /// </summary>
        public DataVector<double> Acceleration { get; set; }

        /// <summary>
        /// Orientation magnetometer. x, y, z
        /// </summary>
        public DataVector<double> Magnetometer { get; set; }

        /// <summary>
        /// Copies the sensor data with its own analog, acceleration and magnetometer values.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies only references, so the clone still shares Profile and
            // Configuration with the original.
            var tmp = (SensorData)MemberwiseClone();
            // The clone gets its own array, so setting an element in one copy leaves the other
            // unchanged. A null Analog stays null.
            tmp.Analog = (ushort?[])Analog?.Clone();
            // A null Acceleration stays null in the clone. Otherwise the clone gets a new
            // DataVector built from the same Data.
            if (Acceleration != null)
                tmp.Acceleration = new DataVector<double>(Acceleration.Data);
            // Magnetometer is handled the same way as Acceleration.
            if (Magnetometer != null)
                tmp.Magnetometer = new DataVector<double>(Magnetometer.Data);
            return tmp;
        }
    }
}
