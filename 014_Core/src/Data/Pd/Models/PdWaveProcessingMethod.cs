namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Processing Method as per PD68 spec 7.13.1
    /// </summary>
    public enum PdWaveProcessingMethod : byte
    {
        /// <summary>
        /// Set from data[11]. Unnamed byte values pass through unchanged.
        /// </summary>
        MyProcType = 0x00,
        MySecondProcType = 0x01
    }
}
