/*
 * UInt16 bit masks 0x0004 and 0x0008, without a [Flags] attribute.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public enum EnabledGnssDataTypes : UInt16
    {
        Compass = 0x0004,
        Accelerometer = 0x0008,
    }
}
