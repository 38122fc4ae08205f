// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): its content beside an up and a down button that raise Spin.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class ButtonSpinner : ContentControl
    {
        public ButtonSpinner()
        {
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var buttons = new FrameworkElementFactory(typeof(StackPanel));
            buttons.SetValue(DockPanel.DockProperty, Dock.Right);
            // Both buttons are always enabled here, whereas the toolkit's ButtonSpinner disables
            // those outside ValidSpinDirection and hides them when ShowButtonSpinner is false.
            buttons.AppendChild(SpinButton("\u25B2", SpinDirection.Increase));
            buttons.AppendChild(SpinButton("\u25BC", SpinDirection.Decrease));
            panel.AppendChild(buttons);
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(content);
            Template = new ControlTemplate(typeof(ButtonSpinner)) { VisualTree = panel };
        }

        public event EventHandler<SpinEventArgs> Spin;

        protected virtual void OnSpin(SpinEventArgs e)
        {
            Spin?.Invoke(this, e);
        }

        private static FrameworkElementFactory SpinButton(string glyph, SpinDirection direction)
        {
            var button = new FrameworkElementFactory(typeof(RepeatButton));
            button.SetValue(ContentProperty, glyph);
            button.SetValue(FontSizeProperty, 7.0);
            button.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((sender, e) =>
            {
                var spinner = ((FrameworkElement)sender).TemplatedParent as ButtonSpinner;
                spinner?.OnSpin(new SpinEventArgs(direction));
            }));
            return button;
        }
    }
}
