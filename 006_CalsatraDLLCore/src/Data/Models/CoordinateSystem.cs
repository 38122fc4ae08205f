/*
 * Values 0–3, with ENU as zero and so the default value.
 */
namespace Calsatra.Core.Data.Models
{
    public enum CoordinateSystem
    {
        ENU = 0,
        XYZ = 1,
        BEAM = 2,
        SDU = 3
    }
}
