// Stand-in for SciChart (not served by any registry): the data of one series.
namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }
    }
}
