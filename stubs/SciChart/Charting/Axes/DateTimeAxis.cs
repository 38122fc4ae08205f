// Stand-in for SciChart (not served by any registry): an axis of times.
namespace SciChart.Charting.Visuals.Axes
{
    public class DateTimeAxis : AxisCore
    {
    }
}
