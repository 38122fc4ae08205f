/*
 * Bit masks for a UInt16 field. Members combine with | and are tested with &. No member uses bit
 * 0x0010.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    [Flags]
    public enum EnabledBottomTrackDataTypes : UInt16
    {
        Pressure = 0x0001,
        Temperature = 0x0002,
        Compass = 0x0004,
        Tilt = 0x0008,

        Velocity = 0x0020,
        Amplitude = 0x0040,
        Correlation = 0x0080,
        Distance = 0x0100,
        Fom = 0x0200,
        Ahrs = 0x0400,
        Window = 0x0400,
        Aux = 0x0800
    }
}
