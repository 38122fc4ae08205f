/*
 * Packed 76-byte profile header that stores most measurements as integers. Sound speed,
 * temperature, heading, pitch and roll are 16-bit values and pressure is 32-bit. Cell geometry,
 * battery, magnetometer and accelerometer arrays, signed scaling and power bytes, temperatures,
 * and the error, status and ensemble counter words follow. Pack = 1 keeps every field at the byte
 * after the previous one.
 */
using System;
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ProfileStructV3
    {
        public byte version;
        public byte offsetOfData;

        public UInt16 enabledData;
        public UInt32 serialNumber;
        public byte year;
        public byte month;
        public byte day;
        public byte hour;
        public byte minute;
        public byte seconds;
        public UInt16 microSeconds100;
        public UInt16 soundSpeed;
        public Int16 temperature;
        public UInt32 pressure;
        public UInt16 heading;
        public Int16 pitch;
        public Int16 roll;

        public UInt16 beams_cy_cells;

        public UInt16 cellSize;
        public UInt16 blanking;
        public byte nominalCorrelation;
        public byte pressureSensorTemperature;
        public UInt16 battery;

        /// <summary>
        /// Three Int16 values inline (6 bytes), so magnHxHyHz starts at offset 40 and accl3D at
        /// offset 46.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Int16[] magnHxHyHz;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public Int16[] accl3D;

        public UInt16 ambVelocity_echoSounder;
        public UInt16 dataSetDefinition;
        public UInt16 transmitEnergy;

        public SByte velocityScaling;
        public SByte powerLevel;

        public Int16 magnetometerTemperature;
        public Int16 realTimeClockTemperature;

        public UInt32 error;
        public UInt32 status;
        public UInt32 ensembleCounter;
    }
}
