using System;
using System.ComponentModel;
using System.Text;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Class to hold WaveBandData as per PD68 spec 7.13.5
    /// </summary>
    public class WaveBandData
    {
        //
        // De/ser is on a per-field basis to hopefully avoid any alignment issues
        // that would occur from attempting to cast bytes to a structure directly
        //
        public static int FixedSize = 48;

        /// <summary>
        /// Filled by WaveBandSerializer. Properties read through BitConverter are never null
        /// afterwards; those read through BitNullConvert may be null.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Bits 0-15:     Spectrum Type (0 = Fourier, 1 = PUV, 2 = MLM)
        /// </summary>
        public PdSpectrumType? SpectrumType { get; set; }

        /// <summary>
        /// Bits 16-31:    Processing Method Bitfields; 0 = FFT (default), 1 = MLM
        /// </summary>
        public PdWaveProcessingMethod? ProcessingMethod { get; set; }

        //
        // Long field values reported in the middle of CURRENT MEASUREMENT
        //

        public double? LowFrequency { get; set; }
        /// <summary>
        /// Raw UInt16 scaled by 0.001, so the range is 0 to 65.535.
        /// </summary>
        public double? HighFrequency { get; set; }
        public double? Hm0 { get; set; }
        public double? Tm02 { get; set; }
        public double? Tp { get; set; }
        public double? DirTp { get; set; }
        public double? DirMean { get; set; }
        public double? SprTp { get; set; }
        /// <summary>
        /// The raw 32-bit flag word. Bits with no name are kept.
        /// </summary>
        public PdWaveErrors? Error { get; set; }

        public ushort Checksum { get; set; }

        /// <summary>
        /// A null property prints as empty text after its label.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("WaveBandData:\n");
            sb.AppendLine("  Timestamp   : " + Timestamp);
            sb.AppendLine("  SpectrumType: " + SpectrumType);
            sb.AppendLine("  Proc Method : " + ProcessingMethod);
            sb.AppendLine("  LowFreq     : " + LowFrequency);
            sb.AppendLine("  HighFreq    : " + HighFrequency);
            sb.AppendLine("  HmO         : " + Hm0);
            sb.AppendLine("  Tm02        : " + Tm02);
            sb.AppendLine("  Tp          : " + Tp);
            sb.AppendLine("  DirTp       : " + DirTp);
            sb.AppendLine("  DirMean     : " + DirMean);
            sb.AppendLine("  SprTp       : " + SprTp);
            sb.AppendLine("  Error       : 0x" + Error);
            // Always four hex digits with zero padding, for example 0x00AB.
            sb.AppendLine("  Checksum    : 0x" + Checksum.ToString("X4"));
            return sb.ToString();
        }
    }

    /// <summary>
    /// Wave Error Flags (PD68, Sec7.13.4.1)
    /// Each error flag starting from LSB.
    /// </summary>
    [Flags]
    public enum PdWaveErrors
    {
        /// <summary>
        /// Each bit is one condition, and several can be set at once, for example 0x00000003 means
        /// NoPressure and LowPressure.
        /// </summary>
        [Description("No pressure")] NoPressure = 0x00000001,
        [Description("Low pressure")] LowPressure = 0x00000002,
        [Description("Low amplitude")] LowAmplitude = 0x00000004,
        [Description("White noise")] WhiteNoise = 0x00000008,
        [Description("Unreasonable estimates")] UnreasonableEst = 0x00000010,
        [Description("Never processed")] NeverProcessed = 0x00000020,
        [Description("AST out of bound")] AstOutOfBound = 0x00000040,
        [Description("Directional ambiguity")] DirAmbiguity = 0x00000080,
        [Description("No pressure peak")] NoPresPeak = 0x00000100,
        [Description("Close to clip")] Close2Clip = 0x00000200,
        [Description("High AST loss")] AstHighLoss = 0x00000400,
        [Description("High tilt")] HighTilt = 0x00000800
    }
}
