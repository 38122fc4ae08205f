/*
 * Defines the wave error flags, each member one bit from the lowest up, so a status word combines
 * them with bitwise OR and is tested with HasFlag; each Description gives its display text.
 */
namespace Calsatra.DataModels.Pd
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Wave Error Flags (PD68, Sec7.13.4.1)
    /// Each error flag starting from LSB.
    /// </summary>
    [Flags]
    public enum PdWaveErrors
    {
        /// <summary>
        /// Bits 0 to 11 are defined; a value of 0 has no named member and means no flag is set.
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
