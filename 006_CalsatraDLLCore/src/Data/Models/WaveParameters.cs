using System.ComponentModel;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>WaveParameters</c> Represents wave parameters.
    /// </summary>
    public class WaveParameters
    {
        /// <summary>
        /// Significant wave height.
        /// </summary>
        [Unit("m")]
        [Description("Significant wave height")]
        public float heightS { get; set; }

        /// <summary>
        /// Significant  1/3 wave height.
        /// </summary>
        [Unit("m")]
        [Description("Significant 33% wave height")]
        public float height3 { get; set; }

        /// <summary>
        /// Significant  1/10 wave height.
        /// </summary>
        [Unit("m")]
        [Description("Top 10% wave height")]
        public float height10 { get; set; }

        /// <summary>
        /// Max wave height.
        /// </summary>
        [Unit("m")]
        [Description("Max wave height")]
        public float heightMax { get; set; }

        /// <summary>
        /// Mean wave height.
        /// </summary>
        [Unit("m")]
        [Description("Mean wave height")]
        public float heightMean { get; set; }

        /// <summary>
        /// Mean wave period.
        /// </summary>
        [Unit("s")]
        [Description("Mean wave period")]
        public float periodMean { get; set; }

        /// <summary>
        /// Peak wave period.
        /// </summary>
        [Unit("s")]
        [Description("Peak wave period")]
        public float periodPeak { get; set; }

        /// <summary>
        /// Zero-crossing wave period.
        /// </summary>
        [Unit("s")]
        [Description("Mean zero-crossing wave period")]
        public float periodZ { get; set; }

        /// <summary>
        /// Significant 1/3 wave period.
        /// </summary>
        [Unit("s")]
        [Description("Mean 1/3 wave period")]
        public float period3 { get; set; }

        /// <summary>
        /// Significant 1/10 wave period.
        /// </summary>
        [Unit("s")]
        [Description("Mean 1/10 wave period")]
        public float period10 { get; set; }

        /// <summary>
        /// Max wave period.
        /// </summary>
        [Unit("s")]
        [Description("Max wave period")]
        public float periodMax { get; set; }

        /// <summary>
        /// Wave energy period.
        /// </summary>
        [Unit("s")]
        [Description("Wave energy period")]
        public float periodEnergy { get; set; }

        /// <summary>
        /// Direction at peak period.
        /// </summary>
        [Unit("deg")]
        [Description("Direction at peak period")]
        public float directionPeakPeriod { get; set; }

        /// <summary>
        /// Spreading at peak period.
        /// </summary>
        [Unit("deg")]
        [Description("Spreading at peak period")]
        public float spreadingPeakPeriod { get; set; }

        /// <summary>
        /// Mean wave direction.
        /// </summary>
        [Unit("deg")]
        [Description("Mean wave direction")]
        public float directionMean { get; set; }

        /// <summary>
        /// Unidirectivity index [0-1].
        /// </summary>
        [Description("Unidirectivity index [0-1]")]
        public float uniDirectivityIndex { get; set; }

        /// <summary>
        /// Mean pressure during wave burst.
        /// </summary>
        [Unit("m")]
        [Description("Mean pressure during wave burst")]
        public float pressureMean { get; set; }

        /// <summary>
        /// Mean current speed during wave burst in m/s.
        /// </summary>
        [Unit("m/s")]
        [Description("Mean current speed during wave burst")]
        public float currentSpeedMean { get; set; }
            
        /// <summary>
        /// Mean current direction during wave burst in degrees.
        /// </summary>
        [Unit("deg")]
        [Description("Mean current direction during wave burst")]
        public float currentDirectionMean { get; set; }

        /// <summary>
        ///  Mean AST distance during wave burst in metres.
        /// </summary>
        [Unit("m")]
        [Description("Mean AST distance during wave burst")]
        public float astDistanceMean { get; set; }

        /// <summary>
        /// A member-wise copy.
        /// </summary>
        public WaveParameters ShallowCopy()
        {
            return (WaveParameters)MemberwiseClone();
        }
    }
}
