/*
 * Record type codes that are read from byte 1 of a record, after the 0xA5 sync byte, and checked
 * by the wave serializers.
 */
namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Type defined in PD68 spec 7.7.5
    /// </summary>
    public enum PdDataTypes : byte
    {
        UserConfig = 0x00,
        HeadConfig = 0x04,
        HardwareConfig = 0x05,
        AWACProfile = 0x20,
        
        AQPProfiler_3Beams = 0x21,
        AQPProfiler_2Beams = 0x22,
        AQPProfiler_1Beams = 0x23,
        Continental_3Beams = 0x24,

        /// <summary>
        /// Ad2cp Average 4 beams.
        /// </summary>
        Ad2cpAvg_4Beams = 0x2B,
        /// <summary>
        /// Ad2cp Average DF7.
        /// </summary>
        Ad2cpAvg_DF7 = 0x2C,

        WaveHeader = 0x31,
        WaveSample = 0x30,
        WaveSampleSUV = 0x36,

        EasyQData = 0x40,
        EasyQRange = 0x41,
        StageCheckData = 0x42,
        /// <summary>
        /// Codes 0x60 to 0x63 are the types that WaveSerializer, WaveBandSerializer,
        /// WaveSpectrumSerializer and WaveFourierCoefSerializer require.
        /// </summary>
        WaveEstimates = 0x60,
        WaveBandEstimates = 0x61,
        WaveSpectrum = 0x62,
        WaveFourierCoef = 0x63,
        ProcessedCurrentData = 0x6A,
        CalsatraVariant = 0x76,

        AQDVelocityData = 0x01,
        AQPDiagnosticsDataHeader = 0x06,
        VCTVelocityDataHeader = 0x12,
        VCTVelocityData = 0x10,
        VCTSystemData = 0x11,
        VCTRVlocityDataHeader = 0x50,
        VCTRVelocityData = 0x51,
        VCTRDistanceData = 0x02,
        PdProbe = 0x07,
        /// <summary>
        /// StageCheck and StageCheckData share the value 0x42, so either name matches that byte.
        /// </summary>
        StageCheck = 0x42,
        DiagnosticData = 0x80,
        HRProfileData = 0x2A
    }

}
