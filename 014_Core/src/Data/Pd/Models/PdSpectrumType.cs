namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Spectrum Type enum as per PD68 spec 7.13.1
    /// </summary>
    public enum PdSpectrumType : byte
    {
        /// <summary>
        /// The serializers cast a single byte through Enum.ToObject, so unnamed values arrive as
        /// bare numbers.
        /// </summary>
        MySpectrumType = 0x00,
        MySecondSpectrumType = 0x01
    }
}
