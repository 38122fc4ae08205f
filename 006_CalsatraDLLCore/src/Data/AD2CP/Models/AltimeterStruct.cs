using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Altimeter (leading edge) data of an average/burst record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AltimeterStruct
    {
        /// <summary>
        /// Altimeter distance (leading edge), in m
        /// </summary>
        public float distanceLE;

        /// <summary>
        /// Altimeter quality (leading edge)
        /// </summary>
        public ushort qualityLE;

        /// <summary>
        /// Altimeter status
        /// </summary>
        public ushort status;
    }

    /// <summary>
    /// Acoustic surface tracking (AST) data of an average/burst record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AltimeterASTStruct
    {
        /// <summary>
        /// AST distance, in m
        /// </summary>
        public float distanceAST;

        /// <summary>
        /// AST quality
        /// </summary>
        public ushort qualityAST;

        /// <summary>
        /// AST time offset, in 100 us
        /// </summary>
        public short offsetAST_100us;

        /// <summary>
        /// Pressure at the AST measurement
        /// </summary>
        public float altiPressure;

        /// <summary>
        /// Spare
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] spare;
    }

    /// <summary>
    /// Header of the raw altimeter samples; numberOfSamples Int16 samples follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct AltimeterRawStruct
    {
        /// <summary>
        /// Number of raw altimeter samples
        /// </summary>
        public uint numberOfSamples;

        /// <summary>
        /// Distance between the samples
        /// </summary>
        public ushort samplesDistance;
    }
}
