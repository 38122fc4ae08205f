// Stand-in for SciChart (not served by any registry): which series a rollover modifier reads.
namespace SciChart.Charting.ChartModifiers
{
    public enum SourceMode
    {
        AllVisibleSeries
    }
}
