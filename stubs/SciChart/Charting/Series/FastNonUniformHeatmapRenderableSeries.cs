// Stand-in for SciChart (not served by any registry): a heat map series with its colour scale.
namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class FastNonUniformHeatmapRenderableSeries : BaseRenderableSeries
    {
        public HeatmapColorPalette ColorMap { get; set; } = new HeatmapColorPalette();
    }
}
