// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): a password box (masked) with a watermark; Text and Password are the password.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkPasswordBox : ContentControl
    {
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkPasswordBox), new PropertyMetadata(null, OnWatermarkChanged));

        private readonly PasswordBox box = new PasswordBox();

        public WatermarkPasswordBox()
        {
            Content = box;
        }

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public string Password
        {
            get { return box.Password; }
            set { box.Password = value; }
        }

        public string Text
        {
            get { return box.Password; }
            set { box.Password = value; }
        }

        /// <summary>
        /// Here the watermark is always the tooltip, even with a password entered, whereas the
        /// toolkit draws it inside the empty box.
        /// </summary>
        private static void OnWatermarkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WatermarkPasswordBox)d).box.ToolTip = e.NewValue;
        }
    }
}
