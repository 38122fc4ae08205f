using System.ComponentModel;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>FourierCoefficients</c> Represent Fourier coefficients.
    /// </summary>
    public class FourierCoefficients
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
        /// Fourier coefficients A1
        /// </summary>
        [Description("Fourier coefficients - A1")]
        public float[] A1 { get; set; }

        /// <summary>
        /// Fourier coefficients B1
        /// </summary>
        [Description("Fourier coefficients - B1")]
        public float[] B1 { get; set; }

        /// <summary>
        /// Fourier coefficients A2
        /// </summary>
        [Description("Fourier coefficients - A2")]
        public float[] A2 { get; set; }

        /// <summary>
        /// Fourier coefficients B2
        /// </summary>
        [Description("Fourier coefficients - B2")]
        public float[] B2 { get; set; }

        /// <summary>
        /// A member-wise copy; its arrays are shared until replaced.
        /// </summary>
        public FourierCoefficients ShallowCopy()
        {
            return (FourierCoefficients)MemberwiseClone();
        }
    }
}
