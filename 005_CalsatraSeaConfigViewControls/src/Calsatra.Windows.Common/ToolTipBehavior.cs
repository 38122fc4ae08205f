using System.Windows;
using System.Windows.Controls;

namespace Calsatra.Windows.Common
{
    /// <summary>
    /// Switches the tooltips of a window on or off: set ToolTipEnabled on the window (from CoreContext.EnableTooltips);
    /// the value is inherited by every element below it, which turns its own tooltip on or off.
    /// </summary>
    public static class ToolTipBehavior
    {
        public static readonly DependencyProperty ToolTipEnabledProperty =
            DependencyProperty.RegisterAttached("ToolTipEnabled", typeof(bool), typeof(ToolTipBehavior),
                new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits, OnToolTipEnabledChanged));

        public static bool GetToolTipEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(ToolTipEnabledProperty);
        }

        public static void SetToolTipEnabled(DependencyObject element, bool value)
        {
            element.SetValue(ToolTipEnabledProperty, value);
        }

        private static void OnToolTipEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ToolTipService.SetIsEnabled(d, (bool)e.NewValue);
        }
    }
}
