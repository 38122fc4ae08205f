// Stand-in for SciChart (not served by any registry): the side an axis stands on.
namespace SciChart.Charting.Visuals.Axes
{
    public enum AxisAlignment
    {
        Default,
        Left,
        Right,
        Top,
        Bottom
    }
}
