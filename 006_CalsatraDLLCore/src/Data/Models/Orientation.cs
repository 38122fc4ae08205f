/*
 * Values 0–2, with Up as zero and so the default value.
 */
namespace Calsatra.Core.Data.Models
{
    public enum Orientation
    {
        Up = 0x0000,
        Down = 0x0001,
        Ahrs = 0x0002,
    }
}
