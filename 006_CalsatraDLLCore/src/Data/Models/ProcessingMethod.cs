/*
 * Values 1–4; no zero member, so the default value names none.
 */
namespace Calsatra.Core.Data.Models
{
    public enum ProcessingMethod
    {
        PUV = 0x01,
        SUV = 0x02,
        MLM = 0x03,
        MLMST = 0x04
    }
}
