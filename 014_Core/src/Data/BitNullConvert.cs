using System;

namespace Calsatra.Core.Data
{
    public static class BitNullConvert
    {
        /// <summary>
        /// Returns null only when the single byte is 0xFF. Any other nonzero byte decodes as true
        /// and 0 decodes as false.
        /// </summary>
        public static bool? ToBoolean(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0xFF)
            {
                return null;
            }
            return BitConverter.ToBoolean(value, startIndex);
        }

        /// <summary>
        /// Only the first of the two char bytes is tested, so any char whose first byte is 0xFF
        /// comes back as null, whatever the second byte holds.
        /// </summary>
        public static char? ToChar(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0xFF)
            {
                return null;
            }
            return BitConverter.ToChar(value, startIndex);
        }

        /// <summary>
        /// The sentinel is compared byte by byte in array order, before BitConverter applies
        /// machine byte order, so it matches 0x80 at startIndex followed by 0x00. A buffer that is
        /// too short throws, either from the indexer or from BitConverter.
        /// </summary>
        public static short? ToInt16(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0x80 && value[startIndex + 1] == 0x00)
            {
                return null;
            }
            return BitConverter.ToInt16(value, startIndex);
        }

        public static int? ToInt32(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0x80 &&
                value[startIndex + 1] == 0x00 &&
                value[startIndex + 2] == 0x00 &&
                value[startIndex + 3] == 0x00)
            {
                return null;
            }
            return BitConverter.ToInt32(value, startIndex);
        }

        public static long? ToInt64(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0x80 &&
                value[startIndex + 1] == 0x00 &&
                value[startIndex + 2] == 0x00 &&
                value[startIndex + 3] == 0x00 &&
                value[startIndex + 4] == 0x00 &&
                value[startIndex + 5] == 0x00 &&
                value[startIndex + 6] == 0x00 &&
                value[startIndex + 7] == 0x00)
            {
                return null;
            }
            return BitConverter.ToInt64(value, startIndex);
        }

        /// <summary>
        /// Two 0xFF bytes mean null, so ushort.MaxValue can never be returned as a value; the wider
        /// unsigned readers behave the same way with their own maximum values.
        /// </summary>
        public static ushort? ToUInt16(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0xFF && value[startIndex + 1] == 0xFF)
            {
                return null;
            }
            return BitConverter.ToUInt16(value, startIndex);
        }

        public static uint? ToUInt32(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0xFF
                && value[startIndex + 1] == 0xFF
                && value[startIndex + 2] == 0xFF
                && value[startIndex + 3] == 0xFF)
            {
                return null;
            }
            return BitConverter.ToUInt32(value, startIndex);
        }

        public static ulong? ToUInt64(byte[] value, int startIndex)
        {
            if (value[startIndex] == 0xff
                && value[startIndex + 1] == 0xff
                && value[startIndex + 2] == 0xff
                && value[startIndex + 3] == 0xff
                && value[startIndex + 4] == 0xff
                && value[startIndex + 5] == 0xff
                && value[startIndex + 6] == 0xff
                && value[startIndex + 7] == 0xff)
            {
                return null;
            }
            return BitConverter.ToUInt64(value, startIndex);
        }

        /// <summary>
        /// Example: bytes that decode to 250 with mul 0.01 give 2.5, while a sentinel gives null
        /// rather than 0.
        /// </summary>
        public static double? ToDoubleFromInt16(byte[] value, int startIndex, double mul)
        {
            var tmp = ToInt16(value, startIndex);
            if (tmp.HasValue)
            {
                return mul * tmp.Value;
            }
            return null;
        }

        public static double? ToDoubleFromUInt16(byte[] value, int startIndex, double mul)
        {
            var tmp = ToUInt16(value, startIndex);
            if (tmp.HasValue)
            {
                return mul * tmp.Value;
            }
            return null;
        }

        public static double? ToDoubleFromInt32(byte[] value, int startIndex, double mul)
        {
            var tmp = ToInt32(value, startIndex);
            if (tmp.HasValue)
            {
                return mul * tmp.Value;
            }
            return null;
        }

        /// <summary>
        /// Every uint converts to double exactly before scaling, because doubles hold whole numbers
        /// up to 2^53 without loss.
        /// </summary>
        public static double? ToDoubleFromUInt32(byte[] value, int startIndex, double mul)
        {

            var tmp = ToUInt32(value, startIndex);
            if (tmp.HasValue)
            {
                return mul * tmp.Value;
            }
            return null;
        }
    }
}
