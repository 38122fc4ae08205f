/*
 * Values 0–3, with Pressure as zero and so the default value.
 */
namespace Calsatra.Core.Data.Models
{
    public enum SpectrumType
    {
        Pressure = 0x00,
        Velocity = 0x01,
        AutoDepth = 0x02,
        ASTOnly = 0x03,
    }
}
