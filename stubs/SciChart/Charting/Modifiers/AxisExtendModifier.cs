// Stand-in for SciChart (not served by any registry): the modifier that stretches an axis by dragging it.
namespace SciChart.Charting.ChartModifiers
{
    public class AxisExtendModifier : ChartModifierBase
    {
    }
}
