// Stand-in for SciChart (not served by any registry): an axis of numbers.
namespace SciChart.Charting.Visuals.Axes
{
    public class NumericAxis : AxisCore
    {
    }
}
