/*
 * Abstract base for chart wrappers that gives them a shared colour palette; its protected
 * constructor means only derived classes create instances.
 */
using System.Windows;
using System.Windows.Media;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Charting.Visuals.Axes;

namespace Calsatra.SeaConfig.ViewControls
{
    public abstract class ChartControl
    {
        protected ChartControl() { }

        /// <summary>
        /// Five colours addressed by index; the array is static and public, so any caller can
        /// change its entries.
        /// </summary>
        public static Color[] Strokes = {Colors.MediumSlateBlue, Colors.Green, Colors.Red, Colors.Gold, Colors.Yellow};
    }
}
