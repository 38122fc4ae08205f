// Stand-in for SciChart (not served by any registry): where a legend stands.
namespace SciChart.Charting.Visuals
{
    public enum LegendPlacement
    {
        Right,
        Top,
        Left,
        Bottom,
        Inside
    }
}
