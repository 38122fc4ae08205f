/*
 * Formats byte counts as readable sizes when the format string starts with "fs", dividing by
 * powers of 1024 and adding a unit. Any other format, a string argument or a non-IConvertible
 * value falls back to the value's own formatting.
 */
using System;

namespace Calsatra.SeaConfig.Core.Misc
{
    /// <summary>Formats a byte count with the "fs" format ("{0:fs}", "{0:fs1}") as B, kB, MB or GB; other formats as usual.</summary>
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private const string FileSizeFormat = "fs";
        private const decimal OneKiloByte = 1024M;
        private const decimal OneMegaByte = OneKiloByte * 1024M;
        private const decimal OneGigaByte = OneMegaByte * 1024M;

        /// <summary>
        /// Returning itself for ICustomFormatter is what lets string.Format route "{0:fs}" items to
        /// Format.
        /// </summary>
        public object GetFormat(Type formatType)
        {
            return formatType == typeof(ICustomFormatter) ? this : null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Strings are IConvertible but are excluded, so text passes through DefaultFormat
            // instead of being converted to a number.
            if (format == null || !format.StartsWith(FileSizeFormat, StringComparison.Ordinal) || arg is string || !(arg is IConvertible))
            {
                return DefaultFormat(format, arg);
            }

            decimal size = System.Convert.ToDecimal(arg);
            string suffix;
            // Example: 1536 is at least 1024 but below 1024*1024, so it becomes 1536/1024 = 1.5
            // with " kB", and "fs" gives "1.5 kB".
            if (size >= OneGigaByte)
            {
                size /= OneGigaByte;
                suffix = " GB";
            }
            else if (size >= OneMegaByte)
            {
                size /= OneMegaByte;
                suffix = " MB";
            }
            else if (size >= OneKiloByte)
            {
                size /= OneKiloByte;
                suffix = " kB";
            }
            else
            {
                suffix = " B";
            }

            // The text after "fs" gives the decimal places of an N format: "fs" means 1 and "fs2"
            // means 2.
            var precision = format.Substring(FileSizeFormat.Length);
            if (string.IsNullOrEmpty(precision))
            {
                precision = "1";
            }

            return string.Format("{0:N" + precision + "}{1}", size, suffix);
        }

        private static string DefaultFormat(string format, object arg)
        {
            var formattable = arg as IFormattable;
            if (formattable != null)
            {
                return formattable.ToString(format, null);
            }

            return arg != null ? arg.ToString() : string.Empty;
        }
    }
}
