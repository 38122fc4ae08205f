namespace Calsatra.Core.Data.Models
{
    public enum MainType
    {
        Unknown = 0x00,
        Handwritten = 0x01,
        PdType = 0x02,
        Ad2cpType = 0x03,
        EcoType = 0x04,
        AwacType = 0x05,
        LcadcpType = 0x06,

        // Paradopp blocks: the Pd block reader tags its blocks PcdTel, its readers test them as BaseData
        PcdTel = PdType,
        /// <summary>
        /// These equal PdType (0x02), so naming the value 2 may return any alias.
        /// </summary>
        BaseData = PdType,
        Instrument = PdType
    }
}
