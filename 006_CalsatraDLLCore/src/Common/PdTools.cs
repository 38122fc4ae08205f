using System;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// Paradopp helpers: the 6 byte BCD clock (minute, second, day, hour, year, month) and the sound speed.
    /// </summary>
    public static class PdTools
    {
        private const int ClockSize = 6;

        /// <summary>
        /// Reads the BCD clock at offset; null when the bytes hold no valid time.
        /// </summary>
        public static DateTime? ClockToDateTime(this byte[] data, int offset)
        {
            // Short or missing data gives null rather than an exception.
            if (data == null || offset < 0 || offset + ClockSize > data.Length)
                return null;

            var minute = FromBcd(data[offset]);
            var second = FromBcd(data[offset + 1]);
            var day = FromBcd(data[offset + 2]);
            var hour = FromBcd(data[offset + 3]);
            var year = FromBcd(data[offset + 4]);
            var month = FromBcd(data[offset + 5]);

            // A nibble above 9 in any byte marks the clock invalid.
            if (minute < 0 || second < 0 || day < 0 || hour < 0 || year < 0 || month < 0)
                return null;

            // Month is checked first, and the || keeps DaysInMonth from getting a month outside 1
            // to 12. Years read as 2000 to 2099.
            if (month < 1 || month > 12 || day < 1 || day > DateTime.DaysInMonth(2000 + year, month) ||
                hour > 23 || minute > 59 || second > 59)
                return null;

            return new DateTime(2000 + year, month, day, hour, minute, second);
        }

        /// <summary>
        /// The 6 byte BCD clock of the time (year as two digits after 2000).
        /// </summary>
        public static byte[] DateTimeToClock(this DateTime time)
        {
            // Years after 2099 wrap, as only two digits are kept.
            return new[]
            {
                ToBcd(time.Minute),
                ToBcd(time.Second),
                ToBcd(time.Day),
                ToBcd(time.Hour),
                ToBcd(time.Year % 100),
                ToBcd(time.Month)
            };
        }

        /// <summary>
        /// The 6 byte BCD clock of the time; 6 zero bytes (no valid time) for null.
        /// </summary>
        public static byte[] DateTimeToClock(this DateTime? time)
        {
            // Zero bytes read back as null, since month 0 fails the check.
            return time.HasValue ? DateTimeToClock(time.Value) : new byte[ClockSize];
        }

        /// <summary>
        /// Speed of sound in sea water (m/s) from salinity (PSU), temperature (degrees C) and pressure (dBar),
        /// after Medwin's formula with the pressure taken as depth.
        /// </summary>
        public static float CalculateSoundspeed(float salinity, float temperature, float pressure)
        {
            var t = temperature;
            // Pressure in dBar stands in for depth in metres. At salinity 35, 0 degrees and 0 dBar
            // this gives 1449.2 m/s.
            return 1449.2f + 4.6f * t - 0.055f * t * t + 0.00029f * t * t * t
                   + (1.34f - 0.010f * t) * (salinity - 35f) + 0.016f * pressure;
        }

        private static int FromBcd(byte b)
        {
            int high = b >> 4, low = b & 0x0F;
            // 0x59 reads 59; 0x5A reads -1.
            return high > 9 || low > 9 ? -1 : high * 10 + low;
        }

        private static byte ToBcd(int value)
        {
            // value must be 0 to 99: 45 gives 0x45.
            return (byte)(((value / 10) << 4) | (value % 10));
        }
    }
}
