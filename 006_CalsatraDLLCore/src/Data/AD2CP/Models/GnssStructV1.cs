/*
 * Packed 124-byte layout of a GNSS record. A 32-byte header carries the version, data offset,
 * enabled-data mask, timestamp, heading, pitch and roll. A 92-byte block of fix time, position,
 * velocity, accuracy and heading fields follows. With Pack = 1 the fields sit back to back, so the
 * 14-byte spare is what places iTOW at offset 32.
 */
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct GnssStructV1
    {
        public byte version;
        public byte offsetOfData;
        public ushort enabledData;
        public byte year;
        public byte month;
        public byte day;
        public byte hour;
        public byte minute;
        public byte seconds;
        public ushort microSeconds100;
        public ushort heading;
        public short pitch;
        public short roll;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public byte[] spare;
        public uint iTOW;
        public ushort yearUtc;
        public byte monthUtc;
        public byte dayUtc;
        public byte hourUtc;
        public byte minUtc;
        public byte secUtc;
        public byte validFlags;
        public uint tAccuracy;
        public int nano;
        public byte fixType;
        public byte flags;
        public byte flags2;
        public byte numSV;
        public int lon;
        public int lat;
        public int height;
        public int hMSL;
        public uint hAcc;
        public uint vAcc;
        public int velN;
        public int velE;
        public int velD;
        public int gSpeed;
        public int headMot;
        public uint sAcc;
        public uint headAcc;
        public ushort pDOP;
        /// <summary>
        /// reserved takes six bytes inline, which puts headVeh at offset 116 and ends the struct at
        /// byte 124.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
        public byte[] reserved;
        public int headVeh;
        public short magDec;
        public ushort magAcc;
    }
}
