// Stand-in for SciChart (not served by any registry): conversions of axis values (numbers, dates, time spans).
using System;
using System.Globalization;

namespace SciChart.Core.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>A date as its ticks, a time span as its ticks, anything else as a number.</summary>
        public static double ToDouble(this IComparable value)
        {
            if (value is DateTime dateTime)
            {
                return dateTime.Ticks;
            }
            if (value is TimeSpan timeSpan)
            {
                return timeSpan.Ticks;
            }
            return System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>A time span as it is, a number as ticks.</summary>
        public static TimeSpan ToTimeSpan(this IComparable value)
        {
            if (value is TimeSpan timeSpan)
            {
                return timeSpan;
            }
            return TimeSpan.FromTicks((long)value.ToDouble());
        }
    }
}
