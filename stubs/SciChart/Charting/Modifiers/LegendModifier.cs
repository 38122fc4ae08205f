// Stand-in for SciChart (not served by any registry): the modifier that feeds a legend.
namespace SciChart.Charting.ChartModifiers
{
    public class LegendModifier : ChartModifierBase
    {
    }
}
