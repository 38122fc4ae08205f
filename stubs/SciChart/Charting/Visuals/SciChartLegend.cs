// Stand-in for SciChart (not served by any registry): a legend placed on a surface (the surface writes the series names itself).
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals
{
    public class SciChartLegend : Control
    {
        public static readonly DependencyProperty LegendPlacementProperty =
            DependencyProperty.Register("LegendPlacement", typeof(LegendPlacement), typeof(SciChartLegend), new PropertyMetadata(LegendPlacement.Inside));

        public LegendPlacement LegendPlacement
        {
            get { return (LegendPlacement)GetValue(LegendPlacementProperty); }
            set { SetValue(LegendPlacementProperty, value); }
        }
    }
}
