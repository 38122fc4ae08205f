/*
 * Binding converter that shows an enum value by its DisplayString text and passes any other value
 * through unchanged; conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Calsatra.WPFTools.Converters
{
    /// <summary>
    /// Shows an enum value by its DisplayString attribute.
    /// </summary>
    public class EnumDisplayStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var e = value as Enum;
            return e == null ? value : DisplayStringAttribute.GetDisplayString(e);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the source untouched, so edits made through a two-way
            // binding are dropped.
            return Binding.DoNothing;
        }
    }
}
