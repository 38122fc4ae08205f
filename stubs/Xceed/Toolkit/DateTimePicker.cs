// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): a text box that shows Value in FormatString and reads it back.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A plain text box with no drop-down calendar, unlike the toolkit's DateTimePicker.
    /// </summary>
    public class DateTimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnFormatChanged));

        public static readonly DependencyProperty FormatProperty =
            DependencyProperty.Register("Format", typeof(DateTimeFormat), typeof(DateTimePicker), new PropertyMetadata(DateTimeFormat.FullDateTime, OnFormatChanged));

        public static readonly DependencyProperty FormatStringProperty =
            DependencyProperty.Register("FormatString", typeof(string), typeof(DateTimePicker), new PropertyMetadata(null, OnFormatChanged));

        public DateTime? Value
        {
            get { return (DateTime?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public DateTimeFormat Format
        {
            get { return (DateTimeFormat)GetValue(FormatProperty); }
            set { SetValue(FormatProperty, value); }
        }

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        private string Pattern
        {
            // Any Format but Custom gives the full pattern "F" here, whereas the toolkit uses each
            // format's own pattern, such as ShortDate's.
            get { return Format == DateTimeFormat.Custom && !string.IsNullOrEmpty(FormatString) ? FormatString : "F"; }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            DateTime parsed;
            if (DateTime.TryParseExact(Text, Pattern, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed))
            {
                Value = parsed;
            }
            else
            {
                ShowValue();
            }
        }

        private void ShowValue()
        {
            Text = Value.HasValue ? Value.Value.ToString(Pattern, CultureInfo.CurrentCulture) : string.Empty;
        }

        private static void OnFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DateTimePicker)d).ShowValue();
        }
    }
}
