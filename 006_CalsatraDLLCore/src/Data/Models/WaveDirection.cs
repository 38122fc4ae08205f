using System.ComponentModel;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>WaveDirection</c> Represent wave direction spectrum.
    /// </summary>
    public class WaveDirection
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
        /// Step along the frequency axis.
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
        /// Directional spectrum.
        /// </summary>
        [Unit("deg")]
        [Description("Directional spectrum")]
        public float[] DirectionalSpectrum { get; set; }

        /// <summary>
        /// Directional spread spectrum.
        /// </summary>
        [Unit("deg")]
        [Description("Directional spread spectrum")]
        public float[] SpreadSpectrum { get; set; }

        /// <summary>
        /// A member-wise copy; its arrays are shared until replaced.
        /// </summary>
        public WaveDirection ShallowCopy()
        {
            return (WaveDirection)MemberwiseClone();
        }
    }
}
