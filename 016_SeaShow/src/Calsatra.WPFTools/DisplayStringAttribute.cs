using System;

namespace Calsatra.WPFTools
{
    /// <summary>
    /// Text shown for an enum member (see Converters.EnumDisplayStringConverter).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DisplayStringAttribute : Attribute
    {
        public DisplayStringAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }

        /// <summary>
        /// Display text of an enum value: its DisplayString, else its name.
        /// </summary>
        public static string GetDisplayString(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            if (field != null)
            {
                var attribute = (DisplayStringAttribute)GetCustomAttribute(field, typeof(DisplayStringAttribute));
                if (attribute != null)
                    return attribute.Value;
            }
            return value.ToString();
        }
    }
}
