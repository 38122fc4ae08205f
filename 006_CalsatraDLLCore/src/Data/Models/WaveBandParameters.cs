using System.ComponentModel;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>WaveBandParameters</c> Represents wave band parameters.
    /// </summary>
    public class WaveBandParameters
    {
        /// <summary>
        /// Lower frequency range in Hz.
        /// </summary>
        [Unit("Hz")]
        [Description("Low frequency")]
        public float frequencyLow { get; set; }

        /// <summary>
        /// High frequency range in  Hzr.
        /// </summary>
        [Unit("Hz")]
        [Description("High frequency")]
        public float frequencyHigh { get; set; }

        /// <summary>
        /// Significant wave height in meters.
        /// </summary>
        [Unit("m")]
        [Description("Significant wave height")]
        public float heightS { get; set; }

        /// <summary>
        /// Mean wave period.
        /// </summary>
        [Unit("m")]
        [Description("Mean wave period")]
        public float periodMean { get; set; }

        /// <summary>
        /// Peak wave period in seconds.
        /// </summary>
        [Unit("s")]
        [Description("Peak wave period")]
        public float periodPeak { get; set; }

        /// <summary>
        /// Direction at peak period in degrees.
        /// </summary>
        [Unit("deg")]
        [Description("Direction at peak period")]
        public float directionPeakPeriod { get; set; }

        /// <summary>
        /// Mean wave direction in degrees.
        /// </summary>
        [Unit("deg")]
        [Description("Mean wave direction")]
        public float directionMean { get; set; }

        /// <summary>
        /// Spreading at peak period in degrees.
        /// </summary>
        [Unit("deg")]
        [Description("Spreading at peak period")]
        public float spreadingPeakPeriod { get; set; }

        /// <summary>
        /// A member-wise copy.
        /// </summary>
        public WaveBandParameters ShallowCopy()
        {
            return (WaveBandParameters)MemberwiseClone();
        }
    }
}
