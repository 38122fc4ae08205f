/*
 * Builds one fast line series per DataSeriesDefine on a SciChart surface and keeps the backing XY
 * data series in a list in definition order. The append methods address series by that position,
 * so the order of definitions decides which value feeds which line. A FIFO capacity bounds how
 * many points each series holds.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;

namespace Calsatra.SeaConfig.ViewControls
{
    public class LineChartControl<TX, TY> : ChartControl
        where TX: IComparable
        where TY: IComparable
    {
        private List<XyDataSeries<TX,TY>> dataSeriesContainer;

        public LineChartControl(SciChartSurface surface, IEnumerable<DataSeriesDefine> dataSeriesDefines, Style style, int? fifoSize = null)
        {
            // Replacing the collection discards any series already on the surface.
            surface.RenderableSeries = new System.Collections.ObjectModel.ObservableCollection<IRenderableSeries>();
            dataSeriesContainer = new List<XyDataSeries<TX, TY>>();

            foreach(var dataSeriesDefine in dataSeriesDefines)
            {
                var dataSeries = new XyDataSeries<TX, TY>();
                // A null size leaves the series unbounded; with 100, only the latest 100 points
                // are kept.
                dataSeries.FifoCapacity = fifoSize;

                dataSeriesContainer.Add(dataSeries);

                dataSeries.SeriesName = dataSeriesDefine.DataSeriesName;
                var line = new FastLineRenderableSeries();
                line.DataSeries = dataSeries;
                line.Stroke = dataSeriesDefine.DataStroke;
                line.AntiAliasing = false;

                if(!String.IsNullOrEmpty(dataSeriesDefine.YAxisID))
                {
                    line.YAxisId = dataSeriesDefine.YAxisID;
                }

                surface.RenderableSeries.Add(line);

                // Adds the line to rollover tooltips, shown with the given container style.
                SciChart.Charting.ChartModifiers.RolloverModifier.SetIncludeSeries(line, true);
                SciChart.Charting.ChartModifiers.RolloverModifier.SetTooltipContainerStyle(line, style);
            }
        }

        /// <summary>
        /// Gives every series the same capacity, even those built without one.
        /// </summary>
        public void FifoSize(int fifoSize)
        {
            foreach(var dataSeries in this.dataSeriesContainer)
            {
                dataSeries.FifoCapacity = fifoSize;
            }
        }

        public void AppendData(params Tuple<TX, TY>[] data)
        {
            for(var n = 0; n < data.Length; ++n)
            {
                // Tuple n goes to series n; more tuples than series throws
                // ArgumentOutOfRangeException, fewer leaves the remaining series unchanged.
                dataSeriesContainer[n].Append(data[n].Item1, data[n].Item2);
            }
        }

        public void AppendData(TX x, params TY[] ys)
        {
            for(var n = 0; n < ys.Length; ++n)
            {
                // All values share one X: passing x=t and ys 1 and 2 appends (t,1) to series 0 and
                // (t,2) to series 1.
                dataSeriesContainer[n].Append(x, ys[n]);
            }
        }

        public void AppendData(int seriesIndex, TX x, TY y)
        {
            dataSeriesContainer[seriesIndex].Append(x, y);
        }

        public void ClearData()
        {
            foreach(var dataSeries in dataSeriesContainer)
            {
                dataSeries.Clear();
            }
        }
    }
}
