// Stand-in for SciChart (not served by any registry): the rollover (cursor readout) modifier and its per-series attached settings.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SciChart.Charting.ChartModifiers
{
    /// <summary>
    /// Nothing in the surface's drawing reads any of these settings, so no vertical line, tooltip
    /// or per-series readout is ever shown, and IncludeSeries and TooltipContainerStyle only store
    /// values. SciChart's rollover modifier instead draws a line under the mouse with a readout for
    /// each included series.
    /// </summary>
    public class RolloverModifier : ChartModifierBase
    {
        public static readonly DependencyProperty IncludeSeriesProperty =
            DependencyProperty.RegisterAttached("IncludeSeries", typeof(bool), typeof(RolloverModifier), new PropertyMetadata(true));

        public static readonly DependencyProperty TooltipContainerStyleProperty =
            DependencyProperty.RegisterAttached("TooltipContainerStyle", typeof(Style), typeof(RolloverModifier), new PropertyMetadata(null));

        public static readonly DependencyProperty RolloverLineStrokeProperty =
            DependencyProperty.Register("RolloverLineStroke", typeof(Color), typeof(RolloverModifier), new PropertyMetadata(Colors.Gray));

        public static readonly DependencyProperty SourceModeProperty =
            DependencyProperty.Register("SourceMode", typeof(SourceMode), typeof(RolloverModifier), new PropertyMetadata(SourceMode.AllVisibleSeries));

        public static readonly DependencyProperty VerticalLineDrawProperty =
            DependencyProperty.Register("VerticalLineDraw", typeof(bool), typeof(RolloverModifier), new PropertyMetadata(true));

        public static readonly DependencyProperty RolloverModifierControlTemplateProperty =
            DependencyProperty.Register("RolloverModifierControlTemplate", typeof(ControlTemplate), typeof(RolloverModifier), new PropertyMetadata(null));

        public static void SetIncludeSeries(DependencyObject element, bool value)
        {
            element.SetValue(IncludeSeriesProperty, value);
        }

        public static bool GetIncludeSeries(DependencyObject element)
        {
            return (bool)element.GetValue(IncludeSeriesProperty);
        }

        public static void SetTooltipContainerStyle(DependencyObject element, Style value)
        {
            element.SetValue(TooltipContainerStyleProperty, value);
        }

        public static Style GetTooltipContainerStyle(DependencyObject element)
        {
            return (Style)element.GetValue(TooltipContainerStyleProperty);
        }

        public Color RolloverLineStroke
        {
            get { return (Color)GetValue(RolloverLineStrokeProperty); }
            set { SetValue(RolloverLineStrokeProperty, value); }
        }

        public SourceMode SourceMode
        {
            get { return (SourceMode)GetValue(SourceModeProperty); }
            set { SetValue(SourceModeProperty, value); }
        }

        public bool VerticalLineDraw
        {
            get { return (bool)GetValue(VerticalLineDrawProperty); }
            set { SetValue(VerticalLineDrawProperty, value); }
        }

        public ControlTemplate RolloverModifierControlTemplate
        {
            get { return (ControlTemplate)GetValue(RolloverModifierControlTemplateProperty); }
            set { SetValue(RolloverModifierControlTemplateProperty, value); }
        }
    }
}
