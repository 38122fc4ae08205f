using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    /// <summary>
    /// Integrated wave processing parameters
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WaveParametersStruct
    {
        /// <summary>
        /// Significant wave height in 0.05 Hz to 0.5 Hz band [meter]
        /// </summary>
        public float heightS;

        /// <summary>
        /// Mean height of 1/3 highest waves in the 0.05 Hz to 0.5 Hz band [meter]
        /// </summary>
        public float height3;

        /// <summary>
        /// Mean height of 1/10 highest waves in the 0.05 Hz to 0.5 Hz band [meter]
        /// </summary>
        public float height10;

        /// <summary>
        /// Maximum wave height in the 0.05 Hz to 0.5 Hz band [meter]
        /// </summary>
        public float heightMax;

        /// <summary>
        /// Mean wave height in the 0.05 Hz to 0.5 Hz band [meter]
        /// </summary>
        public float heightMean;

        /// <summary>
        /// Mean wave period to in the 0.05 Hz to 0.5 Hz band [second]
        /// </summary>
        public float periodMean;

        /// <summary>
        /// Dominant wave period derived from the energy spectrum f(Ep) [second]
        /// </summary>
        public float periodPeak;

        /// <summary>
        /// Average zero up-crossing period T02 in the 0.05 Hz to 0.5 Hz band [second]
        /// </summary>
        public float periodZ;

        /// <summary>
        /// Mean up-crossing period of 1/3 highest estimated waves in the 0.05 Hz to 0.5 Hz band [second]
        /// </summary>
        public float period3;

        /// <summary>
        /// Mean up-crossing period of 1/10 highest estimated waves in the 0.05 Hz to 0.5 Hz band [second]
        /// </summary>
        public float period10;

        /// <summary>
        /// Mean up-crossing period of highest estimated wave in the 0.05 Hz to 0.5 Hz band [second]
        /// </summary>
        public float periodMax;

        /// <summary>
        /// Mean wave period derived from energy spectrum f(E10) in the 0.05 Hz to 0.5 Hz band [second]
        /// </summary>
        public float periodEnergy;

        /// <summary>
        /// Mean wave direction at the peak wave period [Degree]
        /// </summary>
        public float directionPeakPeriod;

        /// <summary>
        /// Directional spreading at the peak wave period [Degree]
        /// </summary>
        public float spreadingPeakPeriod;

        /// <summary>
        /// Mean wave direction [Degree]
        /// </summary>
        public float directionMean;

        /// <summary>
        /// Mean uni-directivity index in the 0.05 Hz to 0.5 Hz band [%]
        /// </summary>
        public float uniDirectivityIndex;

        /// <summary>
        /// Mean raw pressure value during wave burst [dbar]
        /// </summary>
        public float pressureMean;

        /// <summary>
        /// Mean velocity magnitude during wave burst [m/s]
        /// </summary>
        public float currentSpeedMean;

        /// <summary>
        /// Mean velocity direction during wave burst [Degree]
        /// </summary>
        public float currentDirectionMean;

        /// <summary>
        /// Mean high-frequency AST sensor distance for the first fourier coefficent dataset during wave burst [meter]
        /// </summary>
        public float astDistanceMean;

        /// <summary>
        /// Spare
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public byte[] spare;
    }
}
