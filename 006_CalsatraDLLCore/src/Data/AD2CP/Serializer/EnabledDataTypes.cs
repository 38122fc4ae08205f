/*
 * [Flags] masks for a UInt16 field. Every bit except 0x0010 has a member, so Velocity | Amplitude
 * | Correlation gives 0x00E0.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    [Flags]
    public enum EnabledDataTypes : UInt16
    {
        Pressure = 0x0001,
        Temperature = 0x0002,
        Magnetometer = 0x0004,
        Accelerometer = 0x0008,

        Velocity = 0x0020,
        Amplitude = 0x0040,
        Correlation = 0x0080,
        Altimeter = 0x0100,
        AltimeterRaw = 0x0200,
        Ast = 0x0400,
        Echo = 0x0800,
        Imu = 0x1000,
        PctGood = 0x2000,
        StDev = 0x4000,
        Spectrum = 0x8000
    }
}
