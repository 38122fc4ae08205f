namespace Calsatra.SeaConfig.Core
{
    /// <summary>The frequency series of the connected instrument (CoreContext.SetContextBy): 55/75 kHz, or 100 to 1000 kHz.</summary>
    public enum InstrumentFreqSeries
    {
        /// <summary>
        /// Covers both the 55 and 75 kHz heads; everything else is S500.
        /// </summary>
        S55,
        S500
    }
}
