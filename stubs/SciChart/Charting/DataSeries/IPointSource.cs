// Stand-in for SciChart (not served by any registry): what the surface reads to draw a line series (x and y as numbers).
using System.Collections.Generic;
using System.Windows;

namespace SciChart.Charting.Model.DataSeries
{
    internal interface IPointSource
    {
        List<Point> GetPoints();
    }
}
