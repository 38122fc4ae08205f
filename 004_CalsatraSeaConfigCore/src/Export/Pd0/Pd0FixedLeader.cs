/*
 * Lays out the PD0 fixed leader as packed sequential fields, so it marshals byte for byte with no
 * padding between them. Most fields are public; the two serial numbers are kept as fixed-size byte
 * arrays behind string properties that convert through ASCII. Setting a serial builds a new
 * zero-filled array cut to its fixed size, and reading one drops the trailing zeros again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Calsatra.SeaConfig.Core.Export.Pd0
{
    /// <summary>PD0 fixed leader data (ID 0000h, 59 bytes), the instrument's hardware and setup.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Pd0FixedLeader
    {
        public UInt16 Id;
        public byte CpuFWVersion;
        public byte CpuFWRevision;
        public UInt16 SystemConfiguration;
        public byte RealSimulatedFlag;
        public byte LagLength;
        public byte NBeams;
        public byte NCells;
        public UInt16 PingsPerEnsemble;
        /// <summary>Depth cell length, cm.</summary>
        public UInt16 DepthCellLength;
        /// <summary>Blank after transmit, cm.</summary>
        public UInt16 BlankingAfterTransmit;
        public byte ProfilingMode;
        public byte LowCorrelationTreshold;
        public byte NCodeReps;
        public byte PercentGoodMinimum;
        /// <summary>Error velocity maximum, mm/s.</summary>
        public UInt16 ErrorVelocityMaximum;
        public byte TppMinutes;
        public byte TppSeconds;
        public byte TppHundredths;
        public byte CoordinateTransform;
        public Int16 HeadingAlignment;
        public UInt16 HeadingBias;
        public byte SensorSource;
        public byte SensorAvialable;
        /// <summary>Distance to the middle of the first cell, cm.</summary>
        public UInt16 Bin1Distance;
        public UInt16 TransmitPulseLength;
        public UInt16 WPReferenceLayerAverage;
        public byte FalseTargetTreshold;
        public byte Spare1;
        public UInt16 TransmitLagDistance;
        /// <summary>
        /// SizeConst fixes this array at 8 bytes in the marshaled layout; it is written only
        /// through CpuBoardSerialNo, which always supplies exactly 8 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        private byte[] cpuBoardSerialNo;
        public UInt16 SystemBandwidth;
        public byte SystemPower;
        public byte BaseFrequencyIndex;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        private byte[] instrumentSerialNo;
        public byte BeamAngle;

        /// <summary>CPU board serial number, 8 ASCII characters (padded with zeros).</summary>
        public string CpuBoardSerialNo
        {
            // On a default struct the array is null, so the getter returns null rather than an
            // empty string.
            get { return Text(cpuBoardSerialNo); }
            set { cpuBoardSerialNo = Bytes(value, 8); }
        }

        /// <summary>Instrument serial number, 4 ASCII characters (padded with zeros).</summary>
        public string InstrumentSerialNo
        {
            get { return Text(instrumentSerialNo); }
            set { instrumentSerialNo = Bytes(value, 4); }
        }

        /// <summary>
        /// Trailing zero bytes are padding, so stored bytes "AB\0\0" read back as "AB".
        /// </summary>
        private static string Text(byte[] field)
        {
            return field == null ? null : Encoding.ASCII.GetString(field).TrimEnd('\0');
        }

        /// <summary>
        /// Always returns exactly size bytes, matching the field's SizeConst; a null value gives
        /// all zeros.
        /// </summary>
        private static byte[] Bytes(string value, int size)
        {
            var field = new byte[size];
            if (value != null)
            {
                // At most size characters are copied: "123456789" into 8 bytes keeps "12345678".
                // Characters outside ASCII become '?' bytes.
                Encoding.ASCII.GetBytes(value, 0, Math.Min(value.Length, size), field, 0);
            }

            return field;
        }
    }
}
