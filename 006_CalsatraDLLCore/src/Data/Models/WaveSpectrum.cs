using System.ComponentModel;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>WaveSpectrum</c> Represents a wave spectrum.
    /// </summary>
    public class WaveSpectrum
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
        /// Frequency step.
        /// </summary>
        [Unit("Hz")]
        [Description("Frequency step")]
        public float frequencyStep { get; set; }

        /// <summary>
        /// Number of spectrum bins.
        /// </summary>
        [Description("Number of spectral bins")]
        public ushort numBins { get; set; }

        /// <summary>
        /// Energy spectrum date.
        /// </summary>
        [Unit("m^2/Hz")]
        [Description("Energy spectrum data")]
        public float[] Energy { get; set; }

        /// <summary>
        /// A member-wise copy; its arrays are shared until replaced.
        /// </summary>
        public WaveSpectrum ShallowCopy()
        {
            return (WaveSpectrum)MemberwiseClone();
        }
    }
}
