// Stand-in for SciChart (not served by any registry): the pan modifier.
using System.Windows;

namespace SciChart.Charting.ChartModifiers
{
    public class ZoomPanModifier : ChartModifierBase
    {
        public static readonly DependencyProperty ZoomExtentsYProperty =
            DependencyProperty.Register("ZoomExtentsY", typeof(bool), typeof(ZoomPanModifier), new PropertyMetadata(true));

        public bool ZoomExtentsY
        {
            get { return (bool)GetValue(ZoomExtentsYProperty); }
            set { SetValue(ZoomExtentsYProperty, value); }
        }
    }
}
