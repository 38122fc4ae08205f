/*
 * Values 0–3 with Invalid as zero; CompoundArea's value 3 equals 1 | 2.
 */
namespace Calsatra.Core.Data.Tools
{
    public enum CellArea
    {
        Invalid = 0x00,
        FirstCellLowPartOrZCellStart = 0x01,
        LastCellUpperPart = 0x02,
        CompoundArea = 0x03
    }
}
