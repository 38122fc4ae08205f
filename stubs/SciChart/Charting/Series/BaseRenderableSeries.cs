// Stand-in for SciChart (not served by any registry): the base of the drawn series; DataSeries is a plain property so it may be set from a data thread.
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.Model.DataSeries;

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public abstract class BaseRenderableSeries : FrameworkElement, IRenderableSeries
    {
        public IDataSeries DataSeries { get; set; }

        public string YAxisId { get; set; }

        public Color Stroke { get; set; } = Colors.Black;

        public bool AntiAliasing { get; set; } = true;
    }
}
