using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// Provides a <see cref="System.TimeSpan"/> representation of a Calsatra Timespan structure.
    /// </summary>
    [TypeConverter(typeof(TimeSpanTypeConverter))]
    public struct XmlTimeSpan : IXmlSerializable
    {
        #region Fields
        /// <summary>
        /// The default struct holds TimeSpan.Zero.
        /// </summary>
        private System.TimeSpan _value;
        #endregion

        #region Conversion methods
        /// <summary>
        /// Converts a <see cref="System.TimeSpan"/> structure into an instance of <see cref="XmlTimeSpan"/>.
        /// </summary>
        /// <param name="value">The standard time span to be converted.</param>
        /// <returns>An instance of <see cref="XmlTimeSpan"/>.</returns>
        public static implicit operator XmlTimeSpan(System.TimeSpan value)
        {
            // Both conversions are implicit, so a TimeSpan can be passed where an XmlTimeSpan is
            // asked for, as in Add and Subtract.
            return new XmlTimeSpan()
            {
                _value = value
            };
        }
        /// <summary>
        /// Converts a <see cref="XmlTimeSpan"/> structure into an instance of <see cref="System.TimeSpan"/>.
        /// </summary>
        /// <param name="value">The Calsatra time span to be converted.</param>
        /// <returns>An instance of <see cref="System.TimeSpan"/>.</returns>
        public static implicit operator System.TimeSpan(XmlTimeSpan value)
        {
            return value._value;
        }
        #endregion

        #region Parsing
        /// <summary>
        /// Converts a string representation of a TimeSpan structure into an equivalent Calsatra TimeSpan structure.
        /// </summary>
        /// <param name="input">A string that contains a TimeSpan value.</param>
        /// <returns>Calsatra TimeSpan structure</returns>
        public static XmlTimeSpan Parse(string input)
        {
            // Uses the current culture and throws FormatException on text that is not a time span.
            return (XmlTimeSpan)System.TimeSpan.Parse(input);
        }

        /// <summary>
        /// Converts a string representation of a TimeSpan structure into an equivalent Calsatra TimeSpan structure.
        /// </summary>
        /// <param name="input">A string that contains a TimeSpan value.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>Calsatra TimeSpan structure</returns>
        public static XmlTimeSpan Parse(string input, IFormatProvider formatProvider)
        {
            return (XmlTimeSpan)System.TimeSpan.Parse(input, formatProvider);
        }

        /// <summary>
        /// Get the value in standard time.
        /// </summary>
        /// <returns>The time as standard time.</returns>
        public System.TimeSpan AsSysTimespan()
        {
            return _value;
        }
        #endregion

        #region Operators
        /// <summary>
        /// Returns the result of adding the specified time to the value of this 
        /// instance.
        /// </summary>
        /// <param name="ts">A Calsatra time.</param>
        /// <returns> A Calsatra time whose value is the sum of the values of this instance and ts</returns>
        public XmlTimeSpan Add(XmlTimeSpan ts)
        {
            // ts converts implicitly to TimeSpan. Results beyond the TimeSpan range throw
            // OverflowException.
            return (XmlTimeSpan)_value.Add(ts);
        }

        /// <summary>
        /// Returns the result of subtracting the specified Calsatra time from the value of 
        /// this instance.
        /// </summary>
        /// <param name="ts">A Calsatra time.</param>
        /// <returns>A Calsatra time whose value is the result of the value of this instance minus 
        /// the value of ts</returns>
        public XmlTimeSpan Subtract(XmlTimeSpan ts)
        {
            return (XmlTimeSpan)_value.Subtract(ts);
        }

        /// <summary>
        /// Returns a TimeSpan whose value is the absolute value of the current
        /// TimeSpan object.
        /// </summary>
        /// <returns>A Calsatra time whose value is the absolute value of the current
        /// Calsatra time.</returns>
        public XmlTimeSpan Duration()
        {
            // TimeSpan.MinValue has no positive counterpart and throws OverflowException here and
            // in Negate.
            return (XmlTimeSpan)_value.Duration();
        }

        /// <summary>
        /// Returns a TimeSpan whose value is the negated value of the current
        /// TimeSpan object.
        /// </summary>
        /// <returns>A Calsatra time whose value is the negated value of the current
        /// Calsatra time.</returns>
        public XmlTimeSpan Negate()
        {
            return (XmlTimeSpan)_value.Negate();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of ticks that represent the value of the current 
        /// Calsatra time.
        /// </summary>
        public long Ticks
        {
            // One tick is 100 ns, so one second is 10,000,000 ticks.
            get { return _value.Ticks; }
        }

        /// <summary>
        /// Gets the value of the current Calsatra time structure expressed in whole 
        /// and fractional milliseconds.
        /// </summary>
        public double TotalMilliseconds
        {
            get { return _value.TotalMilliseconds; }
        }

        /// <summary>
        /// Gets the value of the current Calsatra time structure expressed in whole
        /// and fractional seconds.
        /// </summary>
        public double TotalSeconds
        {
            get { return _value.TotalSeconds; }
        }

        /// <summary>
        /// Gets the value of the current Calsatra time structure expressed in whole 
        /// and fractional minutes.
        /// </summary>
        public double TotalMinutes
        {
            get { return _value.TotalMinutes; }
        }

        /// <summary>
        /// Gets the value of the current Calsatra time structure expressed in whole 
        /// and fractional hours.
        /// </summary>
        public double TotalHours
        {
            get { return _value.TotalHours; }
        }

        /// <summary>
        /// Gets the value of the current Calsatra time structure expressed in whole and
        /// fractional days.
        /// </summary>
        public double TotalDays
        {
            get { return _value.TotalDays; }
        }
        #endregion

        #region IXmlSerializable
        /// <summary>
        /// Do not use, returns null.
        /// </summary>
        /// <returns>null.</returns>
        public XmlSchema GetSchema()
        {
            // IXmlSerializable expects null here.
            return null;
        }

        /// <summary>
        /// Reads the instance from the XML stream.
        /// </summary>
        /// <param name="reader">The XML stream.</param>
        public void ReadXml(XmlReader reader)
        {
            // ReadElementContentAsString reads the element and moves past its end tag, as
            // XmlSerializer expects. An empty or malformed element throws FormatException.
            _value = System.TimeSpan.Parse(reader.ReadElementContentAsString());
        }

        /// <summary>
        /// Writes the instance to the XML stream.
        /// </summary>
        /// <param name="writer">The XML stream.</param>
        public void WriteXml(XmlWriter writer)
        {
            // XmlSerializer has already written the start element, so only the text goes here, in
            // the constant format. 90 minutes is 01:30:00, and 1 day 2 hours 3 minutes is
            // 1.02:03:00.
            writer.WriteValue(_value.ToString());
        }
        #endregion

        /// <summary>
        /// Converts the Calsatra TimeSpan value into a string representation.
        /// </summary>
        /// <returns>A string representation of the value.</returns>
        public override string ToString()
        {
            return _value.ToString();
        }
    }

    /// <summary>
    /// A type converter for TimeSpan values.
    /// </summary>
    public class TimeSpanTypeConverter : TimeSpanConverter
    {
        /// <summary>
        /// Can convert to string or DateTime.
        /// </summary>
        /// <param name="context">A type descriptor context.</param>
        /// <param name="culture">A CultureInfo object.</param>
        /// <param name="value">An instance to convert to string or DateTime.</param>
        /// <param name="destinationType">The type to convert to, String or DateTime only.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, 
            object value, Type destinationType)
        {
            // TimeSpanConverter knows only TimeSpan, so an XmlTimeSpan is unwrapped before it is
            // turned into text.
            if (destinationType == typeof(string) && value is XmlTimeSpan)
            {
                System.TimeSpan innerSpan = ((XmlTimeSpan)value).AsSysTimespan();
                return base.ConvertTo(context, culture, innerSpan, destinationType);
            }

            // Any other value or destination type goes to TimeSpanConverter unchanged.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
