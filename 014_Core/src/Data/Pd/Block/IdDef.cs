namespace Calsatra.Core.Data.Pd.Block
{
    /// <summary>
    /// Chunk ids (byte after the 0xA5 sync) the default Pd reader knows. The names are historic and do not all
    /// say what the chunk holds: BatteryData is the user configuration (512 bytes), Undocumented_04 the head
    /// configuration (224 bytes), PlanarMotionData the hardware configuration (48 bytes).
    /// </summary>
    public enum IdDef : byte
    {
        /// <summary>
        /// Each value is the type byte at offset 1 of a chunk. The reader accepts only ids that
        /// have a definition in its table (Builder.BuildDefaultReader); any other id is skipped as
        /// unrecognized.
        /// </summary>
        BatteryData = 0x00,
        AQDVelocityData = 0x01,
        Undocumented_04 = 0x04,
        PlanarMotionData = 0x05,
        AWACProfile = 0x20,
        AQPProfiler_3Beams = 0x21,
        AQPProfiler_2Beams = 0x22,
        AQPProfiler_1Beams = 0x23,
        Continental_3Beams = 0x24,
        /// <summary>HR profile (PdDataTypes.HRProfileData).</summary>
        CurrentData = 0x2A,
        Ad2cpAvg_4Beams = 0x2B,
        Ad2cpAvg_DF7 = 0x2C,
        /// <summary>AWAC wave sample.</summary>
        AWACWave = 0x30,
        ProcessedCurrentData = 0x6A,
        // The two processed-data ids below are not given anywhere in the sources; they only need to differ
        // from the others (the reader's table is a dictionary keyed by id).
        ProcessedEarthCoordinateCurrentData = 0x6B,
        ProcessedInstrumentCoordinateCurrentData = 0x6C
    }
}
