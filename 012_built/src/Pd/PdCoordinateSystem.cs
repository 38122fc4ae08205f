/*
 * Coordinate system codes: ENU is zero, XYZ one and BEAM two.
 */
namespace Calsatra.DataModels.Pd {
    public enum PdCoordinateSystem {
        ENU = 0x00,
        XYZ = 0x01,
        BEAM = 0x02
    }
}
