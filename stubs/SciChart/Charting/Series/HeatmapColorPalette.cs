// Stand-in for SciChart (not served by any registry): the z values at the two ends of a heat map's colour scale.
namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class HeatmapColorPalette
    {
        public double Minimum { get; set; }

        public double Maximum { get; set; } = 1;
    }
}
