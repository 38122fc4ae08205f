using System;
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Processed Wave Data Record
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ProcessedWaveStructV1
    {
        /// <summary>
        /// Structure Version Number (0x01)
        /// </summary>
        public byte version;

        /// <summary>
        /// Byte Offset to Data – Between 16 & 255
        /// </summary>
        public byte offsetOfData;

        /// <summary>
        /// Included Data Bit Field
        /// </summary>
        public ushort includedData;

        /// <summary>
        /// Unit serial number
        /// </summary>
        public UInt32 serialNumber;

        /// <summary>
        /// Year since 1900, ie. a value of 116 is year 2016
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
        /// Microseconds since the second, divided by 100, ie the resolution is 1/100 of a microsecond
        /// </summary>
        public ushort microSeconds100;

        /// <summary>
        /// Wave Processing index, from 0 to (Wave Energy Spectra/Wave Burst) Interval, restarting from 0 after each alignment
        /// </summary>
        public ushort waveCounter;

        /// <summary>
        /// Bitfield indicating errors in activity, see below.
        /// </summary>
        public UInt32 error;

        /// <summary>
        /// Bitfield representing the: Orientation, SourceIsDvlExternal, IsWaveMode, IsMagneticInterfered, DvlWaterMassRelative, DvlWaterMassTimeElapsed, WakeUpReason, BatteryStatus, and RemoteOnOff status, see below.
        /// </summary>
        public UInt32 status;

        /// <summary>
        /// Indicates type of spectrum measurements for the first dataset, either Pressure (0x00 0x00), Velocity (0x01 0x00), Auto Depth (0x02 0x00), or AST Only (0x03 0x00) format
        /// </summary>
        public byte spectrumType;

        /// <summary>
        /// Processing method for the first dataset PUV (0x01 0x00) or SUV (0x02 0x00)
        /// </summary>
        public byte processingMethod;

        /// <summary>
        /// Target cell (row number) from bottom of vertical profile cells containing wave data.
        /// </summary>
        public byte targetCell;

        /// <summary>
        /// spare
        /// </summary>
        public byte unused;

        /// <summary>
        /// Number of Measurement Elevations with no measurements.
        /// </summary>
        public UInt16 numberOfNoDetects;

        /// <summary>
        /// Number of Measurement Elevations rejected due to recording error.
        /// </summary>
        public UInt16 numberOfBadDetects;

        /// <summary>
        /// The cut-off threshold, in units of Hertz, used by wave processing to differentiate between infragravity waves and dominant waves. This the threshold between the low and high frequency data in Wave Band Data. Only applicable for 1Hz Wave Burst.
        /// </summary>
        public float cutOffFrequency;

        /// <summary>
        /// The processing time in seconds for the most recent wave burst
        /// </summary>
        public float processingTime;

        /// <summary>
        /// Number of Zero Crossings used to calculate the Average Zero Crossing Period T02.
        /// </summary>
        public UInt16 numberOfZeroCrossings;

        /// <summary>
        /// Wave processing algorithm version number which is same as DVL firmware version number, little endian order, i.e. Version 1.1.0 is byte order {0x00 0x01 0x01 0x00}.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] versionString;

        /// <summary>
        /// Spare
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 54)]
        public byte[] spare;
    }
}
