// Stand-in for SciChart (not served by any registry): an axis of a chart surface.
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals.Axes
{
    public interface IAxis
    {
        string Id { get; set; }

        IRange VisibleRange { get; set; }

        IRange GrowBy { get; set; }
    }
}
