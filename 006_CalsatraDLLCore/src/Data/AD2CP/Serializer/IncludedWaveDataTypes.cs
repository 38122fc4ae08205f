/*
 * Single-bit masks over bits 0–4 with a UInt64 base. The UInt16 includedData of
 * ProcessedWaveStructV1 needs a cast to compare.
 */
using System;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public enum IncludedWaveDataTypes : UInt64
    {
        WaveParameters = 0x0000000000000001, // Bit 0
        EnergySpectra = 0x0000000000000002, // Bit 1
        WaveBandParameters = 0x0000000000000004, // Bit 2
        FourierCoefficients = 0x0000000000000008, // Bit 3
        WaveDirectionSpectra = 0x0000000000000010 // Bit 4
    }
}
