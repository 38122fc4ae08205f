namespace Calsatra.Core.Common
{
    /// <summary>
    /// Instrument family, written as the family byte of an AD2CP packet header.
    /// </summary>
    public enum InstrumentFamily : byte
    {
        /// <summary>
        /// The values are the bytes written, so they must not be renumbered.
        /// </summary>
        AD2CP = 0x10,
        ECO = 0x16,
        LCADCP = 0x30,
        AWAC = 0x40
    }
}
