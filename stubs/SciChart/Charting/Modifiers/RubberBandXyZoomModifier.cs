// Stand-in for SciChart (not served by any registry): the rubber-band zoom modifier.
using System.Windows;

namespace SciChart.Charting.ChartModifiers
{
    public class RubberBandXyZoomModifier : ChartModifierBase
    {
        public static readonly DependencyProperty IsXAxisOnlyProperty =
            DependencyProperty.Register("IsXAxisOnly", typeof(bool), typeof(RubberBandXyZoomModifier), new PropertyMetadata(false));

        public bool IsXAxisOnly
        {
            get { return (bool)GetValue(IsXAxisOnlyProperty); }
            set { SetValue(IsXAxisOnlyProperty, value); }
        }
    }
}
