/*
 * Single-bit masks over bits 0–8 with a UInt64 base. Velocity | Amplitude | Correlation gives 0x7.
 * The UInt32 includedData of ProfileStructV5 needs an explicit cast to compare.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public enum IncludedDataTypes : UInt64
    {
        Velocity = 0x0000000000000001, //Bit 0
        Amplitude = 0x0000000000000002, //Bit 1
        Correlation = 0x0000000000000004, //Bit 2
        PctGood = 0x0000000000000008, //Bit 3
        Qualification = 0x0000000000000010, //Bit 4
        Altimeter = 0x0000000000000020, //Bit 5
        RechargeBattery = 0x0000000000000040, //Bit 6
        CTD = 0x0000000000000080, //Bit 7
        STM = 0x0000000000000100 //Bit 8
    }
}
