/*
 * Maps a packed 212-byte record. It opens with a 36-byte header holding the version, data offset,
 * serial number, timestamp, beam count, error and status words, and three float readings. Eleven
 * four-float arrays of per-beam and XYZ values follow. Pack = 1 removes padding, so each field
 * starts at the byte after the previous one and the struct can be marshalled directly to or from a
 * byte buffer.
 */
using System;
using System.Runtime.InteropServices;
using Calsatra.Core.Common;

namespace Calsatra.Core.Data.AD2CP.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct DvlStructV21
    {
        public byte version;
        public byte offsetOfData;
        public uint serialNumber;
        public byte year;
        public byte month;
        public byte day;
        public byte hour;
        public byte minute;
        public byte seconds;
        public UInt16 microSeconds100;
        public UInt16 nBeams;
        public UInt32 error;
        public UInt32 status;
        public float soundSpeed;
        public float temperature;
        public float pressure;

        /// <summary>
        /// Each ByValArray is stored inline as exactly four floats (16 bytes), so velBeam starts at
        /// offset 36 and the last array, timeVelEstXyz, starts at offset 196.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] velBeam;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] distBeam;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] fomBeam;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] timeDiff1Beam;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] timeDiff2Beam;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] timeVelEstBeam;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] velXyz;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] fomXyz;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] timeDiff1Xyz;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] timeDiff2Xyz;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] timeVelEstXyz;
    }
}
