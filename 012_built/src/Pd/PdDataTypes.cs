/*
 * Byte identifiers for instrument record types, followed by alias names that reuse those values.
 */
namespace Calsatra.DataModels.Pd {
    public enum PdDataTypes : byte {
        UserConfig = 0x00,
        HeadConfig = 0x04,
        HardwareConfig = 0x05,
        AWACProfile = 0x20,
        AQPProfiler_3Beams = 0x21,
        AQPProfiler_2Beams = 0x22,
        AQPProfiler_1Beams = 0x23,
        WaveHeader = 0x31,
        WaveSample = 0x30,
        WaveSampleSUV = 0x36,
        DiagnosticsData = 0x42,
        WaveEstimates = 0x60,
        WaveBandEstimates = 0x61,
        WaveSpectrum = 0x62,
        WaveFourierCoef = 0x63,
        CalsatraVariant = 0x67,

        // Names the Calsatra.Convert serializers and SeaShow use for the ids above
        ProfileNBeamsVelocity = AWACProfile,
        /// <summary>
        /// Aliases share their value with the original name. As a result, Enum.ToString on such a
        /// value may return either name, and a switch cannot list both names as separate cases.
        /// Only EnhancedProfileHR brings a value of its own.
        /// </summary>
        EnhancedProfileStandard = AWACProfile,
        Profile3Velocity = AQPProfiler_3Beams,
        Profile2Velocity = AQPProfiler_2Beams,
        Profile1Velocity = AQPProfiler_1Beams,
        EnhancedProfileHR = 0x2A, // HR profile (HRProfileData in Calsatra.Core.Data.Pd.Models)
        WaveData = WaveSample,
        WaveDataSparse = WaveSampleSUV,
        WaveStandard = WaveEstimates,
        WaveBand = WaveBandEstimates
    }
}
