/*
 * Packed 32-byte block: four UInt16 deviations (8 bytes), a float absolute pressure, then ten
 * inline Int16 spares.
 */
using System;
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StdDevStruct
    {
        public UInt16 pitch;
        public UInt16 roll;
        public UInt16 heading;
        public UInt16 pressure;
        public float absPressure;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 10)]
        public Int16[] spare;
    }
}
