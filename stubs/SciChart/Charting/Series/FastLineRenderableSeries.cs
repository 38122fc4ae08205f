// Stand-in for SciChart (not served by any registry): a line through the x/y values.
namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class FastLineRenderableSeries : BaseRenderableSeries
    {
    }
}
