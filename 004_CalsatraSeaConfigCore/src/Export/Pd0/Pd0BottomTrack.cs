using System;
using System.Runtime.InteropServices;

namespace Calsatra.SeaConfig.Core.Export.Pd0
{
    /// <summary>PD0 bottom-track data (ID 0600h, 85 bytes), per beam 1 to 4.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Pd0BottomTrack
    {
        /// <summary>
        /// Pack = 1 with these field sizes and SizeConst lengths gives exactly 85 bytes, and the
        /// serializer writes this image as is. Adding, reordering or resizing a field moves every
        /// later offset.
        /// </summary>
        public UInt16 BottomTrackId;
        public UInt16 PingsPerEnsemble;
        public UInt16 DelayBeforeReAcquire;
        public byte CorrectionMagnitudeMin;
        public byte EvaluationAmplitudeMin;
        public byte PercentGoodMin;
        /// <summary>
        /// The serializer sets this to 5.
        /// </summary>
        public byte Mode;
        /// <summary>Error velocity maximum, mm/s.</summary>
        public UInt16 ErrorVelocityMax;
        public UInt32 Reserved1;
        /// <summary>Range to bottom, low 16 bits, cm.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public UInt16[] RangeLsb;
        /// <summary>Velocity, mm/s; -32768 is bad.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Int16[] Velocity;
        /// <summary>
        /// Per-beam correlation. The serializer scales percent to 0-255, so 80% becomes 204.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Correlation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] EvalAmp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] PercentGood;
        /// <summary>Reference layer minimum, near and far boundaries, dm.</summary>
        public UInt16 RefLayerMin;
        public UInt16 RefLayerNear;
        public UInt16 RefLayerFar;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Int16[] RefLayerVelocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] RefCorrelation;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] RefInt;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] RefPercentGood;
        /// <summary>Maximum tracking depth, dm.</summary>
        public UInt16 MaxDepth;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] RssiAmp;
        public byte Gain;
        /// <summary>Range to bottom, bits 16-23.</summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] RangeMsb;
        /// <summary>
        /// These 4 bytes end the 85-byte block. They must stay last so the size still matches the
        /// ID 0600h layout.
        /// </summary>
        public UInt32 Reserved2;
    }
}
