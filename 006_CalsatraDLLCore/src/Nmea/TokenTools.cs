/*
 * Parsing helpers for NMEA fields. They turn ddmm.mmmm coordinates into Latitude or Longitude with
 * range checks, six-digit date and time pairs into a UTC DateTime, and time fields with or without
 * hundredths into a TimeSpan. Failures surface as FormatException from the checks here or as the
 * exceptions thrown by the parse calls they make.
 */
using System;
using System.Globalization;

namespace Calsatra.Core.Nmea
{
    using System.Linq;

    using Calsatra.Core.GISTools;

    static class TokenTools
    {
        /// <summary>
        /// The two digits before the dot, plus everything after it, are minutes, and the rest is
        /// degrees. For "4807.038", dotPos is 4, giving 48 degrees and 07.038 minutes, so 48 +
        /// 7.038 / 60 = 48.1173.
        /// </summary>
        private static double ToDeg(string posStr)
        {
            var culture = CultureInfo.InvariantCulture;
            var dotPos = posStr.IndexOf('.');
            // At least two digits must come before the dot, so "7.5" or a value without a dot is
            // rejected. With exactly two, the degree part is empty and double.Parse throws.
            if (dotPos == -1 || dotPos < 2)
            {
                throw new FormatException("Degrees format does not match NMEA formatring");
            }

            var sPos = dotPos - 2;
            var minutesText = posStr.Substring(sPos);
            var degrees = double.Parse(posStr.Substring(0, sPos), culture);
            var minutes = double.Parse(minutesText, culture);

            return degrees + (minutes / 60.0);
        }

        public static Longitude ParseLongitude(string degStr, string dirStr)
        {
            // Enum.Parse matches the direction token by member name or number and throws
            // ArgumentException when nothing matches or the token is empty.
            var longitude = new Longitude(
                (LongitudeDirection)Enum.Parse(typeof(LongitudeDirection), dirStr), 
                ToDeg(degStr));

            if (!longitude.IsInRange())
            {
                throw new FormatException("Longitude Degree must be from 0 to 180");
            }

            return longitude;
        }

        public static Latitude ParseLatitude(string degStr, string dirStr)
        {
            var latitude = new Latitude(
                (LatitudeDirection)Enum.Parse(typeof(LatitudeDirection), dirStr), 
                ToDeg(degStr));

            if (!latitude.IsInRange())
            {
                throw new FormatException("Latitude Degree must be from 0 to 90");
            }

            return latitude;
        }

        public static DateTime ParseDateTime(string dateToken, string timeToken)
        {
            // Both tokens must be exactly six characters, MMddyy and HHmmss.
            if (dateToken.Length != 6 || timeToken.Length != 6)
            {
                throw new FormatException("Date or time string is invalid");
            }

            int value;
            // The tokens must parse as integers; value is only a throwaway target for TryParse.
            if (!int.TryParse(dateToken, out value) || !int.TryParse(timeToken, out value))
            {
                throw new FormatException("Date or time string is invalid");
            }

            var month = int.Parse(dateToken.Substring(0, 2));
            var day = int.Parse(dateToken.Substring(2, 2));
            // Two-digit years map to 2000 through 2099, so yy of 99 gives 2099.
            var year = int.Parse(dateToken.Substring(4, 2)) + 2000;

            var hour = int.Parse(timeToken.Substring(0, 2));
            var min = int.Parse(timeToken.Substring(2, 2));
            var sec = int.Parse(timeToken.Substring(4, 2));

            // Out-of-range parts such as month 13 or hour 24 make the DateTime constructor throw
            // ArgumentOutOfRangeException. The result is marked as UTC.
            return new DateTime(year, month, day, hour, min, sec, DateTimeKind.Utc);
        }

        public static TimeSpan ParseTime(string timeText)
        {
            // Texts of 1 to 8 characters take the whole-second path, and any fraction is dropped,
            // so "123045.5" gives 12:30:45. A text shorter than six characters makes Substring
            // throw.
            if (timeText.Length > 0 && timeText.Length < 9)
            {
                
                var hhmmss = timeText.Substring(0, 6);
                // If the first six characters are not an integer, control falls through; because
                // the text is under nine characters, it then reaches the final zero result.
                if (int.TryParse(hhmmss, out var _))
                {
                    var hour = int.Parse(hhmmss.Substring(0, 2), System.Globalization.CultureInfo.InvariantCulture);
                    var min = int.Parse(hhmmss.Substring(2, 2), System.Globalization.CultureInfo.InvariantCulture);
                    var sec = int.Parse(hhmmss.Substring(4, 2), System.Globalization.CultureInfo.InvariantCulture);

                    return new TimeSpan(hour, min, sec);
                }

            }

            if (timeText.Length >= 9)
            {
                // Nine or more characters are read as hhmmss.ff, with index 6 skipped unchecked
                // and anything past index 8 ignored.
                var timeToken = timeText.Substring(0, 9);
                var hour = int.Parse(timeToken.Substring(0, 2), System.Globalization.CultureInfo.InvariantCulture);
                var min = int.Parse(timeToken.Substring(2, 2), System.Globalization.CultureInfo.InvariantCulture);
                var sec = int.Parse(timeToken.Substring(4, 2), System.Globalization.CultureInfo.InvariantCulture);
                // Digits 7 and 8 are hundredths, so "123045.67" gives 67 × 10 = 670 ms, i.e.
                // 12:30:45.670.
                var ms = int.Parse(timeToken.Substring(7, 2), System.Globalization.CultureInfo.InvariantCulture) * 10; // hundredths

                return new TimeSpan(0, hour, min, sec, ms);
            }

            // Empty text, or short text whose first six characters are not an integer, gives a
            // zero TimeSpan.
            return new TimeSpan();
        }
    }
}
