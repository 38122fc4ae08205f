using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Bottom track detection window of one beam (24 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BtWindowStruct
    {
        /// <summary>
        /// Window start
        /// </summary>
        public ushort start;

        /// <summary>
        /// Window end
        /// </summary>
        public ushort end;

        /// <summary>
        /// Number of window candidates
        /// </summary>
        public ushort nWindowCandidates;

        /// <summary>
        /// Transmit pulse, in cm
        /// </summary>
        public short dXmit_cm;

        /// <summary>
        /// With these four floats the window is 24 bytes: 8 bytes of 16-bit fields plus 16 of
        /// floats, with no padding because of Pack = 1.
        /// </summary>
        public float fLengthScore;

        public float fDistanceScore;

        public float fCorrelationScore;

        public float fTotalScore;
    }

    /// <summary>
    /// Bottom track auxiliary data, one value per beam (up to 4 beams).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BtAuxStruct
    {
        /// <summary>
        /// Each ByValArray marshals exactly four elements, so the auxiliary block keeps a fixed
        /// size whatever the beam count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] noiseFloor;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] filterDepth;

        /// <summary>
        /// Filtered velocity, in mm/s
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] filterVelocity;

        /// <summary>
        /// Four ushorts take 8 bytes, half the size of the neighbouring float and int arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] noDetectHistBits;

        /// <summary>
        /// Water track velocity, in mm/s
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public int[] watertrackVelocity;

        /// <summary>
        /// Absorption coefficient
        /// </summary>
        public float absCoeffAlpha;

        /// <summary>
        /// Transducer diameter, in m
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] diaTransM;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] corrFactor;

        /// <summary>
        /// One value for the record, not one per beam.
        /// </summary>
        public float PTPoffsetFromMaster;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Conf0;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] D0;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] PredErr;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] Ssm;
    }
}
