/*
 * Values 0–3, with Fixed as zero and so the default value.
 */
namespace Calsatra.Core.Data.Models
{
    public enum AutoOrientation
    {
        Fixed = 0x0000,
        AutoUpDown = 0x0001,
        Auto3d = 0x0002,
        Ahrs3d = 0x0003
    }
}
