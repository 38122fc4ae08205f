/*
 * One-way WPF converter that displays the Description attribute text declared on the bound
 * object's class.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace Calsatra.SeaConfig.ViewControls.ViewHelper
{
    public sealed class ClassDescriptionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding.DoNothing leaves the target's current value unchanged for a null source.
            if (value == null)
                return Binding.DoNothing;

            // Searches the object's runtime type, including base classes.
            return ((DescriptionAttribute)value.GetType().GetCustomAttribute(typeof(DescriptionAttribute), true)).Description;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion runs only from source to target.
            throw new NotSupportedException();
        }
    }
}
