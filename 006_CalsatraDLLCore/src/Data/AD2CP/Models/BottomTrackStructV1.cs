using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Bottom track data record header, version 1 (78 bytes); beam data follow at offsetOfData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BottomTrackStructV1
    {
        /// <summary>
        /// Structure Version Number
        /// </summary>
        public byte version;

        /// <summary>
        /// Byte Offset to Data
        /// </summary>
        public byte offsetOfData;

        /// <summary>
        /// Enabled data bitfield (EnabledBottomTrackDataTypes)
        /// </summary>
        public ushort enabledData;

        /// <summary>
        /// Unit serial number
        /// </summary>
        public uint serialNumber;

        /// <summary>
        /// Year since 1900
        /// </summary>
        public byte year;

        /// <summary>
        /// Month (0-11)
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
        /// Microseconds since the second, divided by 100
        /// </summary>
        public ushort microSeconds100;

        /// <summary>
        /// Velocity of sound, in 0.1 m/s
        /// </summary>
        public ushort soundSpeed;

        /// <summary>
        /// Water temperature, in 0.01 C
        /// </summary>
        public short temperature;

        /// <summary>
        /// Water pressure, in 0.001 dBar
        /// </summary>
        public uint pressure;

        /// <summary>
        /// Instrument heading, in 0.01 degree
        /// </summary>
        public ushort heading;

        /// <summary>
        /// Instrument pitch, in 0.01 degree
        /// </summary>
        public short pitch;

        /// <summary>
        /// Instrument roll, in 0.01 degree
        /// </summary>
        public short roll;

        /// <summary>
        /// Number of beams (bits 12-15), coordinate system (bits 10-11), number of cells (bits 0-9)
        /// </summary>
        public ushort beams_cy_cells;

        /// <summary>
        /// Cell size, in mm
        /// </summary>
        public ushort cellSize;

        /// <summary>
        /// Blanking, in cm
        /// </summary>
        public ushort blanking;

        /// <summary>
        /// Velocity range, in mm/s
        /// </summary>
        public ushort velocityRange;

        /// <summary>
        /// Battery voltage, in 0.1 V
        /// </summary>
        public ushort battery;

        /// <summary>
        /// Magnetometer raw, XYZ
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public short[] magnHxHyHz;

        /// <summary>
        /// Accelerometer raw, XYZ (16384 = 1 g)
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public short[] accl3D;

        /// <summary>
        /// Ambiguity velocity, in 10^velocityScaling m/s
        /// </summary>
        public uint ambVelocity;

        /// <summary>
        /// Data set description (beam to channel map, 4 bits each)
        /// </summary>
        public ushort dataSetDefinition;

        /// <summary>
        /// Transmit energy
        /// </summary>
        public ushort transmitEnergy;

        /// <summary>
        /// Velocity scaling exponent (10^n m/s)
        /// </summary>
        public sbyte velocityScaling;

        /// <summary>
        /// Power level, in dB
        /// </summary>
        public sbyte powerLevel;

        /// <summary>
        /// Magnetometer temperature, in 0.001 C
        /// </summary>
        public short magnetometerTemperature;

        /// <summary>
        /// Real time clock temperature, in 0.01 C
        /// </summary>
        public short realTimeClockTemperature;

        /// <summary>
        /// Error bit field
        /// </summary>
        public uint error;

        /// <summary>
        /// Bit field that indicates the status/condition of the instrument
        /// </summary>
        public uint status;

        /// <summary>
        /// Ensemble counter
        /// </summary>
        public uint ensembleCounter;
    }
}
