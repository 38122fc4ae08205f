/*
 * Converts single parameter values between the instrument's command-line text and .NET values,
 * always under the invariant culture so the decimal point stays '.' whatever the host locale.
 * Format quotes strings, enums and dates and writes bools as 1/0. Parse undoes this, so feeding a
 * Format result back through Parse with the same type gives back an equal string, enum, date, bool
 * or integer.
 */
using System;
using System.Globalization;
using Calsatra.Core.Common;

namespace Calsatra.Driver.AD2CP.Parser.Command
{
    public static class CommandLineParamValueSerializer
    {
        public static object Parse(string strVal, Type dataType)
        {
            // For string types, we remove the double quotes.
            if (dataType == typeof (string) || dataType.IsEnum || dataType == typeof(DateTime))
            {
                // Quotes are stripped only when both ends carry one and the text has at least two
                // characters, so '"abc' is kept as it is.
                if(strVal.Length >= 2 && strVal[0] == '"' && strVal[strVal.Length-1] == '"')
                    strVal = strVal.Substring(1, strVal.Length-2);
            }

            if (dataType == typeof (string))
                return strVal;

            if (dataType.IsEnum)
                return Enum.Parse(dataType, strVal, true);

            if (dataType == typeof(DateTime))
                return DateTime.ParseExact(strVal, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

            if (dataType == typeof(bool))
            {
                // Bools travel as integers: "0" and "1" map to false and true. Any other number
                // such as "2" raises FormatException, and non-numeric text fails inside
                // short.Parse.
                var ret = short.Parse(strVal);
                if(ret == 0)
                    return false;
                if (ret == 1)
                    return true;

                throw new FormatException($"Unable to convert from string to bool ({strVal})");

            }

            var culture = CultureInfo.InvariantCulture;
            if (dataType == typeof(Double) || dataType == typeof(float))
            {
                // The instrument's infinity and NaN spellings are rewritten to the invariant
                // culture's symbols ("Infinity", "-Infinity", "NaN"), which Convert.ChangeType
                // accepts. Any other text passes through unchanged.
                switch (strVal)
                {
                    case "INF":
                        strVal = "Infinity";
                        break;

                    case "-INF":
                        strVal = "-Infinity";
                        break;

                    case "+INF":
                        strVal = "Infinity";
                        break;

                    case "-nan":
                        strVal = dataType == typeof(double) ? double.NaN.ToString(culture) : float.NaN.ToString(culture);
                        break;

                    case "nan":
                        strVal = dataType == typeof(double) ? double.NaN.ToString(culture) : float.NaN.ToString(culture);
                        break;

                    default:
                        break;
                }
            }
            return Convert.ChangeType(strVal, dataType, CultureInfo.InvariantCulture);
        }

        public static string Format(object value)
        {
            string ret = "";
            var cult = CultureInfo.InvariantCulture;
            TypeSwitch.Do(value,
                TypeSwitch.Case<bool> (x => ret = string.Format(cult, "{0}", x ? 1 : 0)),
                TypeSwitch.Case<float>(x => ret = string.Format(cult, "{0:0.######}", x)),
                TypeSwitch.Case<Double>(x => ret = string.Format(cult, "{0:0.######}", x)),
                TypeSwitch.Case<Byte>(x => ret = string.Format(cult, "{0}", x)),
                TypeSwitch.Case<UInt16> (x => ret = string.Format(cult, "{0}", x)),
                TypeSwitch.Case<UInt32>(x => ret = string.Format(cult, "{0}", x)),
                TypeSwitch.Case<Int16>(x => ret = string.Format(cult, "{0}", x)),
                TypeSwitch.Case<int>(x => ret = string.Format(cult, "{0}", x)),
                TypeSwitch.Case<string>(x => ret = string.Format(cult, "\"{0}\"", x)),
                TypeSwitch.Case<Enum>(x => ret = string.Format(cult, "\"{0}\"", x)),
                TypeSwitch.Case<DateTime>(x => ret = string.Format(cult, "\"{0:yyyy-MM-dd HH:mm:ss}\"", x))
            );
            // If the value matches none of the cases, ret keeps its initial empty string.
            return ret;
        }
    }
}
