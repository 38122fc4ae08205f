// Stand-in for SciChart (not served by any registry): the directions a zoom modifier acts in.
namespace SciChart.Charting
{
    public enum XyDirection
    {
        YDirection,
        XYDirection
    }
}
