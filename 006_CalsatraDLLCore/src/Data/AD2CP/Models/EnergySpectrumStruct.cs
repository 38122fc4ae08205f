using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Wave energy spectra
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EnergySpectrumStruct
    {
        /// <summary>
        /// Actual low analysis frequency [in Hertz]
        /// </summary>
        public float frequencyLow;

        /// <summary>
        /// Actual high analysis frequency [in Hertz]
        /// </summary>
        public float frequencyHigh;

        /// <summary>
        /// Frequency step [in Hertz]
        /// </summary>
        public float frequencyStep;

        /// <summary>
        /// Number of frequency bins in Energy Spectra
        /// </summary>
        public ushort numBins;

        /// <summary>
        /// Spare
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public byte[] spare;
    }
}
