// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): shows its content, blocked and with a wait cursor while busy.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false, OnIsBusyChanged));

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var indicator = (BusyIndicator)d;
            bool busy = (bool)e.NewValue;
            indicator.IsHitTestVisible = !busy;
            indicator.Cursor = busy ? Cursors.Wait : null;
        }
    }
}
