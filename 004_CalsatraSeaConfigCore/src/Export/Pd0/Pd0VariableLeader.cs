using System;
using System.Runtime.InteropServices;

namespace Calsatra.SeaConfig.Core.Export.Pd0
{
    /// <summary>PD0 variable leader data (ID 0080h, 65 bytes): ensemble number, time and sensors.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Pd0VariableLeader
    {
        /// <summary>
        /// Order and sizes form the wire layout. With Pack = 1 these fields total the 65 bytes, so
        /// any insert, reorder or resize shifts every later offset.
        /// </summary>
        public UInt16 Id;
        public UInt16 EnsembleNumber;
        public RtcClockFormat RtcClock;
        public byte EnsembleMsb;
        public UInt16 BitResult;
        /// <summary>Speed of sound, m/s.</summary>
        public UInt16 SpeedOfSound;
        /// <summary>Depth of transducer, dm.</summary>
        public UInt16 DepthOfTransducer;
        /// <summary>Heading, 0.01 degree.</summary>
        public UInt16 Heading;
        public Int16 Pitch;
        public Int16 Roll;
        /// <summary>Salinity, ppt.</summary>
        public UInt16 Salinity;
        /// <summary>Temperature, 0.01 degree C.</summary>
        public Int16 Temperature;
        public byte MptMinutes;
        public byte MptSeconds;
        public byte MptHundredths;
        public byte HeadingStdDev;
        public byte PitchStdDev;
        public byte RollStdDev;
        /// <summary>
        /// Marshalled inline as exactly 8 bytes, at offsets 34 to 41 of the leader.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] AdcChannel;
        public UInt32 ErrorStatusWord;
        public UInt16 Reserved;
        /// <summary>Pressure, decapascal.</summary>
        public UInt32 Pressure;
        public UInt32 PressureVariance;
        public byte Spare;
        public RtcClock2000Format RtcClock2000;
    }
}
