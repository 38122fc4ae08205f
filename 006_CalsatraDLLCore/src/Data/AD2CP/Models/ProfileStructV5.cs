/*
 * Packed 206-byte profile header that stores measurements as floats, with a 16-bit data offset and
 * a 32-bit included-data mask. Standard deviations, beam and cell geometry, battery readings,
 * temperatures, magnetometer and accelerometer arrays, scaling and power values, error and status,
 * depth-averaged current, atmospheric pressure, ping count and 64 spare bytes follow. The data
 * offset and masks are wider than in ProfileStructV3, so serialNumber sits at offset 10 here
 * instead of 4.
 */
using System;
using System.Runtime.InteropServices;
using Calsatra.Core.Common;

namespace Calsatra.Core.Data.AD2CP.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ProfileStructV5
    {
        public byte version;
        public byte instrumentType;
        public UInt16 offsetOfData;
        public UInt16 instrumentConfig;
        public UInt32 includedData;
        public UInt32 serialNumber;
        public byte year;
        public byte month;
        public byte day;
        public byte hour;
        public byte minute;
        public byte seconds;
        public UInt16 microSeconds100;
        public float soundSpeed;
        public float temperature;
        public float pressure;
        public float heading;
        public float pitch;
        public float roll;
        public float stdPressure;
        public float stdHeading;
        public float stdPitch;
        public float stdRoll;
        public byte nBeams;
        public byte coordinateSystem;
        public UInt16 nCells;
        public float cellSize;
        public float blanking;
        public byte nominalCorrelation;
        public byte batteryPercentage;
        public float batteryVoltage;
        public float pressureSensorTemperature;
        public float magnetometerTemperature;
        public float realTimeClockTemperature;
        /// <summary>
        /// magnHxHyHz is three Int16 values (6 bytes) while accl3D is three floats (12 bytes); they
        /// start at offsets 92 and 98.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Int16[] magnHxHyHz;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] accl3D;
        public float ambiguityVelocity;
        public float velocityScaling;
        public float powerLevel;
        /// <summary>
        /// error is two bytes here, so status starts at offset 124.
        /// </summary>
        public UInt16 error;
        public UInt32 status;
        public float avgDepthSpeed;
        public float avgDepthDirection;
        public float atmosphericPressure;
        public UInt16 numAvgPings;

        /// <summary>
        /// The 64 spare bytes run from offset 142 to the end of the struct at 206.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public byte[] spares;
    }
}
