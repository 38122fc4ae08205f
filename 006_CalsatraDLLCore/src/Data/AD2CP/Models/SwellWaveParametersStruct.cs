using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Wave processing on the high frequency range 
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SwellWaveParametersStruct
    {
        /// <summary>
        /// Actual low frequency wave parameters range [in Hertz]
        /// </summary>
        public float frequencyLow;

        /// <summary>
        /// Actual high frequency wave parameters range [in Hertz]
        /// </summary>
        public float frequencyHigh;

        /// <summary>
        /// Significant wave height hs for the high frequency range [meter]  
        /// </summary>
        public float heightS;

        /// <summary>
        /// Mean wave period for the high frequency range [second]
        /// </summary>
        public float periodMean;

        /// <summary>
        /// Dominant wave period for the high frequency range derived from the energy spectrum f(Ep) [second]
        /// </summary>
        public float periodPeak;

        /// <summary>
        /// Mean wave direction at the peak wave period [Degree]
        /// </summary>
        public float directionPeakPeriod;

        /// <summary>
        /// Mean wave direction [Degree]
        /// </summary>
        public float directionMean;

        /// <summary>
        /// Directional spreading at the peak wave period [Degree]
        /// </summary>
        public float spreadingPeakPeriod;

        /// <summary>
        /// Spare
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] spare;
    }
}
