using System;
using System.Reflection;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// String sent to the instrument for an enum value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            StringValue = value;
        }

        public string StringValue { get; private set; }
    }

    public static class StringValueExtensions
    {
        /// <summary>
        /// The [StringValue] of an enum value, or null when it has none.
        /// </summary>
        public static string GetStringValue(this Enum value)
        {
            // ToString gives a field name only for a single defined member, so a combined or
            // undefined value finds no field and returns null. A null value throws here.
            FieldInfo field = value.GetType().GetField(value.ToString());
            if (field == null)
                return null;
            var attr = (StringValueAttribute)Attribute.GetCustomAttribute(field, typeof(StringValueAttribute), false);
            // Members without the attribute, such as LogType.Sec, also give null.
            return attr != null ? attr.StringValue : null;
        }
    }
}
