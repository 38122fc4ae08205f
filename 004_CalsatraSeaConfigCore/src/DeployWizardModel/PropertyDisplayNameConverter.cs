/*
 * Resolves the DisplayName attribute text of a property in two ways. In XAML bindings, the bound
 * object and a property name given as ConverterParameter pick the property. From code, a lambda
 * such as () => vm.PowerLevel picks it and yields "Power level (dB)" on ProfileConsqVM. The
 * binding path reports problems as returned text, not as thrown exceptions.
 */
using System;
using System.Windows.Data;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public sealed class PropertyDisplayNameConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value,
            Type targetType,
            object parameter,
             System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;

            var propName = parameter as string;

            if (string.IsNullOrEmpty(propName))
            {
                // Errors are returned as the exception's ToString text, so a missing parameter
                // appears as the displayed label and does not break the binding.
                return (new ArgumentNullException("parameter")).ToString();
            }
            var propType = value.GetType();
            // Only public instance properties of the runtime type are found; static or non-public
            // properties are reported as not found.
            var propInfo = propType.GetProperty(propName,
                BindingFlags.Public | BindingFlags.Instance);
            if (propInfo == null)
            {
                return (
                    new ArgumentOutOfRangeException("parameter", parameter,
                        "Property \"" + propName +
                        "\" not found in PropertyType \"" +
                        propType.Name + "\".")
                ).ToString();
            }

            // This check guarantees that the GetCustomAttributes result below has an element at
            // index 0.
            if (!propInfo.IsDefined(typeof(DisplayNameAttribute), true))
            {
                return (
                    new ArgumentOutOfRangeException("parameter", parameter,
                        "Property \"" + propName +
                        "\" of PropertyType \"" +
                        propType.Name +
                        "\" has no associated DisplayName attribute.")
                ).ToString();
            }

            // yay, got our attribute
            return ((DisplayNameAttribute)propInfo.GetCustomAttributes(
                typeof(DisplayNameAttribute), true)[0]).DisplayName;
        }

        public object ConvertBack(object value,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion IValueConverter Members

        /// <summary>
        /// Gets the display name of the property referenced by the expression.
        /// </summary>
        public static string GetDisplayName<T>(Expression<Func<T>> parameterlamda)
        {
            // The body must be a direct member access. Any other body leaves exp null, so the next
            // line throws NullReferenceException. A field access leaves propInfo null and throws
            // on the line after.
            MemberExpression exp = parameterlamda.Body as MemberExpression;
            PropertyInfo propInfo = exp.Member as PropertyInfo;

            // Looks the member up by name on the static type of the expression before the dot and
            // takes the first match. A property without DisplayName makes satt null, which raises
            // ArgumentException.
            DisplayNameAttribute satt = (DisplayNameAttribute)Attribute.GetCustomAttribute(exp.Expression.Type.GetMember(propInfo.Name)[0], typeof(DisplayNameAttribute));
            if (satt == null)
                throw new ArgumentException("lamda does not contain Display attribute ");

            return satt.DisplayName;
        }
    }
}
