// Stand-in for SciChart (not served by any registry): a heat map of z values on non-uniform x and y positions given by mapping functions.
using System;

namespace SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries
{
    public class NonUniformHeatmapDataSeries<TX, TY, TZ> : IDataSeries
        where TX : IComparable
        where TY : IComparable
        where TZ : IComparable
    {
        public NonUniformHeatmapDataSeries(TZ[,] zValues, Func<int, TX> xCellMapping, Func<int, TY> yCellMapping)
        {
            ZValues = zValues;
            XCellMapping = xCellMapping;
            YCellMapping = yCellMapping;
        }

        public string SeriesName { get; set; }

        /// <summary>[y, x] as given.</summary>
        public TZ[,] ZValues { get; private set; }

        public Func<int, TX> XCellMapping { get; private set; }

        public Func<int, TY> YCellMapping { get; private set; }
    }
}
