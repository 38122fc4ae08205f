// Stand-in for SciChart (not served by any registry): the default viewport manager (the axes keep the ranges they are given).
namespace SciChart.Charting.ViewportManagers
{
    public class DefaultViewportManager : IViewportManager
    {
    }
}
