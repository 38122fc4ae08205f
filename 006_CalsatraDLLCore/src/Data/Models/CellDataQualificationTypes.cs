namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Mask bits 1, 2, 4, 5, 6, 8 and 9. Bits 0, 3 and 7 have no name.
    /// </summary>
    public enum CellDataQualificationTypes
    {
        FishMask = 0x0002, //Bit 1
        CorrelationMask = 0x0004, //Bit 2
        AmbResMask = 0x0010, //Bit 4
        SidelobeMask = 0x0020, //Bit 5
        PctGoodMask = 0x0040, //Bit 6
        BinMapMask = 0x0100, //Bit 8
        TiltMask = 0x0200 //Bit 9
    }
}
