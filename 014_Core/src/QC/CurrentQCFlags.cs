/*
 * QC outcome flags and the selection of QC checks to run, both as 32-bit flag sets.
 */
using System;

namespace Calsatra.Core.QC
{
    [Flags]
    public enum CurrentQCFlags:uint
    {
        /// <summary>
        /// The low two bits form a grade rather than independent flags. Bad (3) includes the Good
        /// and Suspicious bits, so test the grade by masking with QARTOD and comparing the result.
        /// </summary>
        Good = 0x00000001,
        Suspicious = 0x00000002,
        Bad = 0x00000003,
        /// <summary>
        /// This equals Bad (3); for example, masking Bad|LowSNR (0x13) with it gives 3.
        /// </summary>
        QARTOD = Suspicious | Bad,
        OutsideWaterPressure = 0x00000004,
        OutsideWaterAmplitude = 0x00000008,
        LowSNR = 0x00000010,
        AmplitudeSpike = 0x00000020,
        VelocitySpike = 0x00000040,
        CellOutOfRange = 0x00000080,
        LowPressure = 0x00000100,
        HighTilt = 0x00000200,
        WrongOrientation = 0x00000400,
        ManualQC = 0x00000800,
        AmplitudeDiff = 0x00001000,   // below min
        LowCorrelation = 0x00002000   // Mean Corr 
    }

    [Flags]
    public enum QCChecks:uint
    {
        PressureCheck = 0x00000001,
        TiltCheck = 0x00000002,
        OrientationCheck = 0x00000004,
        SurfacePressureCheck = 0x00000008,
        SurfaceAmplitudeCheck = 0x00000010,
        LowSNRCheck = 0x00000020,
        AmplitudeSpikeCheck = 0x00000040,
        VelocitySpikeCheck = 0x00000080,
        AmplitudeDiffCheck = 0x00000100,
        LowCorrelationCheck = 0x00000200,

        /// <summary>
        /// This sets all 32 bits, including bits that have no named check.
        /// </summary>
        All = 0xffffffff
    }
}
