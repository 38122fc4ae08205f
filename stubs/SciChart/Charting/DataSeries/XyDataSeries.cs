// Stand-in for SciChart (not served by any registry): x/y values of a line, optionally a first-in first-out buffer; appended from any thread.
using System;
using System.Collections.Generic;
using System.Windows;
using SciChart.Core.Extensions;

namespace SciChart.Charting.Model.DataSeries
{
    public class XyDataSeries<TX, TY> : IDataSeries, IPointSource
        where TX : IComparable
        where TY : IComparable
    {
        private readonly object syncRoot = new object();
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        public string SeriesName { get; set; }

        /// <summary>Most values kept; null keeps all.</summary>
        public int? FifoCapacity { get; set; }

        public int Count
        {
            get { lock (syncRoot) { return xValues.Count; } }
        }

        /// <summary>
        /// An append raises no change notice here, so a surface redraws only when something
        /// invalidates it. In SciChart, appending to a series that is attached to a surface
        /// schedules a redraw by itself.
        /// </summary>
        public void Append(TX x, TY y)
        {
            lock (syncRoot)
            {
                xValues.Add(x);
                yValues.Add(y);
                if (FifoCapacity.HasValue && xValues.Count > FifoCapacity.Value)
                {
                    int remove = xValues.Count - FifoCapacity.Value;
                    xValues.RemoveRange(0, remove);
                    yValues.RemoveRange(0, remove);
                }
            }
        }

        public void Clear()
        {
            lock (syncRoot)
            {
                xValues.Clear();
                yValues.Clear();
            }
        }

        List<Point> IPointSource.GetPoints()
        {
            lock (syncRoot)
            {
                var points = new List<Point>(xValues.Count);
                for (int i = 0; i < xValues.Count; i++)
                {
                    points.Add(new Point(xValues[i].ToDouble(), yValues[i].ToDouble()));
                }
                return points;
            }
        }
    }
}
