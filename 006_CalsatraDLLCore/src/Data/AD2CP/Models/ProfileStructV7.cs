using System;
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Average Instrument Orientation, Velocity, Amplitude, Correlation and Temperature Data Record with firmware version 2.1 and higher.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ProfileStructV7
    {
        /// <summary>
        /// Structure Version Number (0x07)
        /// </summary>
        public byte version;

        /// <summary>
        /// Instrument type (ActiveProfileVector = $an)
        /// </summary>
        public byte instrumentType;

        /// <summary>
        /// Byte Offset to Data - Between 16 and 255
        /// </summary>
        public ushort offsetOfData;

        /// <summary>
        /// Instrument configuration bitfield, see below
        /// </summary>
        public uint instrumentConfig;

        /// <summary>
        /// Included Data Bitfield, see below
        /// </summary>
        public uint includedData;

        /// <summary>
        /// Valid Data bitfield
        /// </summary>
        public ulong validData;

        /// <summary>
        /// Unit serial number
        /// </summary>
        public uint serialNumber;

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
        public UInt16 microSeconds100;

        /// <summary>
        /// Velocity of sound, in m/sec
        /// </summary>
        public float soundSpeed;

        /// <summary>
        /// Water temperature, C
        /// </summary>
        public float temperature;

        /// <summary>
        /// Water pressure, Bar
        /// </summary>
        public float pressure;

        /// <summary>
        /// Absolute water pressure, in Bar
        /// </summary>
        public float absPressure;

        /// <summary>
        /// Instrument heading, in degree
        /// </summary>
        public float heading;

        /// <summary>
        /// Instrument pitch, in degree
        /// </summary>
        public float pitch;

        /// <summary>
        /// Instrument roll, in degree
        /// </summary>
        public float roll;

        /// <summary>
        /// Standard deviation of pressure. Bar
        /// </summary>
        public float stdPressure;

        /// <summary>
        /// Standard deviation of heading, in degree
        /// </summary>
        public float stdHeading;

        /// <summary>
        /// Standard deviation of pitch, in degree
        /// </summary>
        public float stdPitch;
        
        /// <summary>
        /// Standard deviation of roll, in degree
        /// </summary>
        public float stdRoll;

        /// <summary>
        /// Number of beams (N)
        /// </summary>
        public byte nBeams;

        /// <summary>
        /// Coordinate system
        /// </summary>
        public byte coordinateSystem;

        /// <summary>
        /// Number of cells (C)
        /// </summary>
        public ushort nCells;

        /// <summary>
        /// Cell size, in m
        /// </summary>
        public float cellSize;

        /// <summary>
        /// Blanking distances, in m
        /// </summary>
        public float blanking;

        /// <summary>
        /// Battery voltage, in V
        /// </summary>
        public float batteryVoltage;

        /// <summary>
        /// Temp. pressure sensor, in C
        /// </summary>
        public float pressureSensorTemperature;

        /// <summary>
        /// Temp. magnetometer, in C
        /// </summary>
        public float magnetometerTemperature;

        /// <summary>
        /// Temp. real time clock, in C
        /// </summary>
        public float realTimeClockTemperature;

        /// <summary>
        /// Horzintal magnitude components of compass, XYZ
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] magnHxHyHz;

        /// <summary>
        /// Acceleration component on the three axis of accelerometer, m/s^2
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] accl3D;

        /// <summary>
        /// The velocities beyond the ambiguity velocity will be aliased, and thus do not represent true velocities, in m/s
        /// </summary>
        public float ambiguityVelocity;

        /// <summary>
        /// Multiply "ambiguity velocity" with this factor to convert measurement data counts to mm/s
        /// </summary>
        public float velocityScaling;

        /// <summary>
        /// Echo sounder power level, in dB
        /// </summary>
        public float powerLevel;

        /// <summary>
        /// Error bit field
        /// </summary>
        public uint error;
        /// <summary>
        /// Bit field that indicates the status/condition of the instrument, see below.
        /// </summary>
        public uint status;

        /// <summary>
        /// Depth-averaged speed in mm/sec. Only valid in moored configurations assuming that the instrument is configured with an AST sensor.
        /// </summary>
        public float avgDepthSpeed;

        /// <summary>
        /// Depth-averaged direction in degrees after rotation into Earth frame
        /// </summary>
        public float avgDepthDirection;

        /// <summary>
        /// Number of averaged pings
        /// </summary>
        public ushort numAvgPings;

        /// <summary>
        /// Nominal correlation
        /// </summary>
        public ushort nominalCorrelation;
    }
}
