using System;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Error as per PD68 spec 7.14.2
    /// </summary>
    [Flags]
    public enum PdErrors : ushort
    {
        /// <summary>
        /// Bits combine. 0x0020 has no name, so a value carrying that bit prints as a number.
        /// </summary>
        None = 0,
        NoCompass = 0x0001,      // Compass not working
        InvalidProfileData = 0x0002,      // Response of transducer not close to nominal
        InvalidSensorData = 0x0004,      // Pressure, temperature, internal pitch, roll sensors not working
        TagBit = 0x0008,      // Time tag bit - measurements may be off by as much 2-cm
        FlashError = 0x0010,      // Self-test of flash chip(s) failed
        CTDSensorError = 0x0040							// Sensor error - See [10.1]
    }
}
