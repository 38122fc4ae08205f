// Stand-in for SciChart (not served by any registry): a series drawn on a surface.
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public interface IRenderableSeries
    {
        IDataSeries DataSeries { get; set; }

        string YAxisId { get; set; }
    }
}
