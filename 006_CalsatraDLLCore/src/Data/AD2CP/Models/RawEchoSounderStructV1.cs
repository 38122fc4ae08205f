using System;
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Raw Echo Sounder Record
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RawEchoSounderStructV1
    {
        /// <summary>
        /// Structure Version Number (0x01)
        /// </summary>
        public byte version;
        /// <summary>
        /// Byte Offset to Data - Between 16 & 255 depending on the message bitfield
        /// </summary>
        public byte offsetOfData;
        /// <summary>
        /// Year since 1900, i.e. a value of 116 is year 2016
        /// </summary>
        public byte year;
        /// <summary>
        /// Month
        /// </summary>
        public byte month;
        /// <summary>
        /// Day
        /// </summary>
        public byte day;
        /// <summary>
        /// Hour
        /// </summary>
        public byte hour;
        /// <summary>
        /// Minute
        /// </summary>
        public byte minute;
        /// <summary>
        /// Second
        /// </summary>
        public byte seconds;
        /// <summary>
        /// Microsecond 100 - 1/100 microseconds since the second
        /// </summary>
        public ushort microSeconds100;
        ///<summary>
        ///Bit field indicating errors in activity and is non-zero if there is an error. The error-bit-field will normally be set to 0x00000000.
        ///</summary>
        public ushort error;
        ///<summary>
        ///DVL status bit-field (See below)
        ///</summary>
        public uint status;
        ///<summary>
        ///Unit serial number
        ///</summary>
        public uint serialNumber;
        ///<summary>
        ///Number of complex samples
        ///</summary>
        public uint nComplexSamples;
        ///<summary>
        ///Index of excitation start
        ///</summary>
        public uint indStartSamp;
        ///<summary>
        ///Measured sampling frequency
        ///</summary>
        public float rawSampleRate;
    }
}
