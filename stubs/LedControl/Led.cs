// Stand-in for LedControl.Led (source not in the tree): a round lamp lit in ColorOn while IsActive, grey otherwise.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Calsatra.SeaConfig.ViewControls.LedControl
{
    public class Led : ContentControl
    {
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(Led), new PropertyMetadata(false, (d, e) => ((Led)d).UpdateLamp()));

        public static readonly DependencyProperty ColorOnProperty = DependencyProperty.Register(
            nameof(ColorOn), typeof(Color), typeof(Led), new PropertyMetadata(Colors.Green, (d, e) => ((Led)d).UpdateLamp()));

        private readonly Ellipse lamp = new Ellipse { Stroke = Brushes.DimGray, StrokeThickness = 1 };

        public Led()
        {
            Content = lamp;
            UpdateLamp();
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        public Color ColorOn
        {
            get => (Color)GetValue(ColorOnProperty);
            set => SetValue(ColorOnProperty, value);
        }

        private void UpdateLamp()
        {
            lamp.Fill = new SolidColorBrush(IsActive ? ColorOn : Colors.Gray);
        }
    }
}
