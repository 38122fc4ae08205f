// Stand-in for SciChart (not served by any registry): what decides the visible ranges of a surface.
namespace SciChart.Charting.ViewportManagers
{
    public interface IViewportManager
    {
    }
}
