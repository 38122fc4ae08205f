// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): the arguments of a ButtonSpinner's Spin event.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinDirection Direction { get; private set; }
    }
}
