// Stand-in for SciChart (not served by any registry): the zoom-to-data modifier (double click).
using System.Windows;

namespace SciChart.Charting.ChartModifiers
{
    public class ZoomExtentsModifier : ChartModifierBase
    {
        public static readonly DependencyProperty XyDirectionProperty =
            DependencyProperty.Register("XyDirection", typeof(XyDirection), typeof(ZoomExtentsModifier), new PropertyMetadata(XyDirection.XYDirection));

        public XyDirection XyDirection
        {
            get { return (XyDirection)GetValue(XyDirectionProperty); }
            set { SetValue(XyDirectionProperty, value); }
        }
    }
}
