/*
 * [Flags] with one member per bit across bits 0–12 and no gaps. LowPressure | HighTilt gives
 * 0x802. The UInt32 error field of ProcessedWaveStructV1 needs a cast to this type.
 */
using System;

namespace Calsatra.Core.Data.Models
{
    [Flags]
    public enum ProcessedWaveErrorTypes
    {
        NoPressure = 0x00000001, //NoWave
        LowPressure = 0x00000002, //LowWave
        LowAmplitude = 0x00000004, //LowWaveAmplitude
        WhiteNoise = 0x00000008, //WaveWhiteNoise
        UnreasonableEstimate = 0x00000010, //Unreasonable
        NeverProcessed = 0x00000020, //WaveError
        ASTOutOfBounds = 0x00000040, //ASTOutOfBounds
        DirectionAmbiguity = 0x00000080, //WaveDirectionAmbiguity
        NoPressurePeak = 0x00000100,
        CloseToClip = 0x00000200,
        ASTHeightLoss = 0x00000400,
        HighTilt = 0x00000800,
        Correlation = 0x00001000
    }
}
