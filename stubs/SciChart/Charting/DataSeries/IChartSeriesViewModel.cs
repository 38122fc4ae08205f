// Stand-in for SciChart (not served by any registry): the namespace of the series view models (imported by the online-data view, nothing of it used).
namespace SciChart.Charting.Model.ChartSeries
{
    public interface IChartSeriesViewModel
    {
    }
}
