/*
 * Three enums of axis and boundary choices; the two axis enums order their members differently, so
 * their integer values don't match by name.
 */
namespace Calsatra.SeaShow.GUI
{
    public enum AxisAdjustmentMethod
    {
        Normal,
        FromZero,
        Symetric,
        Angular
    }


    enum AxisSetupSelectorType
    {
        FromZero,
        Symetric,
        Normal,
        Angle
    }

    enum BoundryAdjustmentMethod
    {
        Exact,
        Ticks,
        Close,
        /// <summary>
        /// Alias with Exact's value, so the two names compare equal.
        /// </summary>
        NotAdjust = Exact // the name AxisHelper uses
    }
}
