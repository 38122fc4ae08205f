// Stand-in for SciChart (not served by any registry): when an axis fits its range to the data.
namespace SciChart.Charting.Visuals.Axes
{
    public enum AutoRange
    {
        Once,
        Always,
        Never
    }
}
