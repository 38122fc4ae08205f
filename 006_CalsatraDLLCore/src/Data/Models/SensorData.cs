/*
 * Holds one set of instrument sensor readings and is serialized to XML under the type name
 * data_sensor. Each property carries a description, and most also carry a unit. Nearly every
 * measurement is a nullable float, so a reading that was never set stays null rather than becoming
 * 0. Clone returns a separate copy in which Analog, Acceleration and MagneticFlux are rebuilt
 * rather than shared.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    [XmlType(TypeName = "data_sensor")]
    public class SensorData : BaseData
    {
        [Unit("Date and time")]
        [Description("Timestamp")]
        public DateTime Timestamp { get; set; }
        [Description("Instrument Error flags (See manual for details)")]
        public InstrumentError Error { get; set; }
        [Description("Instrument Status flags (See manual for details)")]
        public InstrumentStatus Status { get; set; }
        [Unit("dB")]
        [Description("Transmit energy")]
        public float? TransmitEnergy { get; set; }
        [Unit("%")]
        [Description("Battery percentage")]
        public float? BatteryPercentage { get; set; }
        [Unit("V")]
        [Description("Battery")]
        public float? Battery { get; set; }
        [Unit("m/s")]
        [Description("SoundSpeed")]
        public float? SoundSpeed { get; set; }
        [Unit("deg")]
        [Description("Heading")]
        public float? Heading { get; set; }
        [Unit("deg")]
        [Description("Pitch")]
        public float? Pitch { get; set; }
        [Unit("deg")]
        [Description("Roll")]
        public float? Roll { get; set; }
        [Unit("dbar")]
        [Description("Pressure")]
        public float? Pressure { get; set; }
        [Unit("celsius")]
        [Description("Temperature")]
        public float? Temperature { get; set; }
        [Unit("celsius")]
        [Description("Pressure sensor temperature")]
        public float? PressureSensorTemperature { get; set; }
        [Unit("celsius")]
        [Description("RTC temperature")]
        public float? RTCTemperature { get; set; }
        [Unit("celsius")]
        [Description("Magnetometer temperature")]
        public float? MagnetometerTemperature { get; set; }
        [Description("Accelerometer")]
        public DataVector<float> Acceleration { get; set; }
        [Description("Magnetometer")]
        public DataVector<float> MagneticFlux { get; set; }
        /// <summary>
        /// Each analog channel is nullable on its own, and the array as a whole may also be null.
        /// </summary>
        [Description("Analog")]
        public UInt16?[] Analog { get; set; }

        [Description("Ensemble counter")]
        public UInt32 EnsembleCounter { get; set; }

        /// <summary>
        /// The rotation matrix comes as one float vector rather than separate properties.
        /// </summary>
        [Description("AHRS Rotation Matrix")]
        public DataVector<float> AhrsRotMatrix { get; set; }
        /// <summary>
        /// The four quaternion parts are stored separately, so each one can be absent on its own.
        /// </summary>
        [Description("AHRS Quaternion W")]
        public float? AhrsQuaternionW { get; set; }
        [Description("AHRS Quaternion X")]
        public float? AhrsQuaternionX { get; set; }
        [Description("AHRS Quaternion Y")]
        public float? AhrsQuaternionY { get; set; }
        [Description("AHRS Quaternion Z")]
        public float? AhrsQuaternionZ { get; set; }
        [Unit("deg/sec")]
        [Description("AHRS Gyro X")]
        public float? AhrsGyroX { get; set; }
        [Unit("deg/sec")]
        [Description("AHRS Gyro Y")]
        public float? AhrsGyroY { get; set; }
        [Unit("deg/sec")]
        [Description("AHRS Gyro Z")]
        public float? AhrsGyroZ { get; set; }
        [Unit("deg")]
        [Description("StdDev Heading")]
        public float? StdDevHeading { get; set; }
        [Unit("deg")]
        [Description("StdDev Pitch")]
        public float? StdDevPitch { get; set; }
        [Unit("deg")]
        [Description("StdDev Roll")]
        public float? StdDevRoll { get; set; }
        [Unit("dbar")]
        [Description("StdDev Pressure")]
        public float? StdDevPressure { get; set; }
        [Unit("dbar")]
        [Description("Absolute Pressure")]
        public float? AbsPressure { get; set; }
        [Unit("dbar")]
        [Description("Atmospheric Pressure")]
        public float? AtmPressure { get; set; }
        [Description("Power Level")]
        public float? PowerLevel { get; set; }

        public override object Clone()
        {
            // MemberwiseClone copies every property. Value-type readings are fully duplicated,
            // while reference-type properties still point at the original objects.
            SensorData res = (SensorData)MemberwiseClone();

            if (Analog != null)
            {
                // Cloning the array means changing a channel in the copy leaves the original
                // untouched.
                res.Analog = (UInt16?[])Analog.Clone();
            }
            if (Acceleration != null)
            {
                // Builds a fresh vector around the same Data value, so the two objects stop
                // sharing one DataVector instance.
                res.Acceleration = new DataVector<float>(Acceleration.Data);
            }
            if (MagneticFlux != null)
            {
                res.MagneticFlux = new DataVector<float>(MagneticFlux.Data);
            }
            return res;
        }
    }
}
