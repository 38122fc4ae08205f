using System;
using System.Linq;

namespace Calsatra.Convert {
    /// <summary>
    /// Each reader tests the raw bytes at startIndex, in array order, for a fixed marker before
    /// converting, so the null test does not depend on machine byte order; BitConverter then reads
    /// in machine byte order. A null array, or fewer bytes from startIndex than the type's size,
    /// throws.
    /// </summary>
    public static class BitNullConvert {
        /// <summary>
        /// Attempt to convert binary value to a boolean value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0xFF.</returns>
        public static bool? ToBoolean(byte[] value, int startIndex) {
            // Only one byte is read: 0xFF gives null, 0x00 false and any other byte true. Example:
            // 0x01 gives true.
            if (value[startIndex] == 0xFF) {
                return null;
            }
            return BitConverter.ToBoolean(value, startIndex);
        }

        /// <summary>
        /// Attempt to convert binary value to a char value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0xFF</returns>
        public static char? ToChar(byte[] value, int startIndex) {
            // Only the first of the two bytes is tested, so any pair starting with 0xFF gives null
            // whatever the second byte is.
            if (value[startIndex] == 0xFF) {
                return null;
            }
            return BitConverter.ToChar(value, startIndex);
        }

        /// <summary>
        /// Attempt to convert binary value to a short value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0x80</returns>
        public static short? ToInt16(byte[] value, int startIndex) {
            // Null needs exactly 0x80 then 0x00; the second byte is read only when the first
            // matches. Any other pair, such as 0x80 0x01, converts normally.
            if (value[startIndex] == 0x80 &&
                value[startIndex+1] == 0x00) {
                return null;
            }
            return BitConverter.ToInt16(value, startIndex);
        }

        /// <summary>
        /// Attempt to convert binary value to a int value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0x80</returns>
        public static int? ToInt32(byte[] value, int startIndex) {
            // Null needs 0x80 followed by three 0x00 bytes; 0x80 with any nonzero later byte
            // converts normally.
            if (value[startIndex] == 0x80 &&
                value[startIndex + 1] == 0x00 &&
                value[startIndex + 2] == 0x00 &&
                value[startIndex + 3] == 0x00) {
                return null;
            }
            return BitConverter.ToInt32(value, startIndex);
        }

        /// <summary>
        /// Attempt to convert binary value to a long value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0x80</returns>
        public static long? ToInt64(byte[] value, int startIndex) {
            // Null needs 0x80 followed by seven 0x00 bytes; any other pattern converts normally.
            if (value[startIndex] == 0x80 &&
                value[startIndex + 1] == 0x00 &&
                value[startIndex + 2] == 0x00 &&
                value[startIndex + 3] == 0x00 &&
                value[startIndex + 4] == 0x00 &&
                value[startIndex + 5] == 0x00 &&
                value[startIndex + 6] == 0x00 &&
                value[startIndex + 7] == 0x00) {
                return null;
            }
            return BitConverter.ToInt64(value, startIndex);
        }

        /// <summary>
        /// Attempt to convert binary value to a ushort value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0xFF</returns>
        public static ushort? ToUInt16(byte[] value, int startIndex) {
            // Both bytes must be 0xFF; a single 0xFF, as in FF 00, converts normally. All bits set
            // reads as ushort.MaxValue in either byte order, so that value is never returned.
            if (value[startIndex] == 0xFF &&
                value[startIndex + 1] == 0xFF) {
                return null;
            }
            return BitConverter.ToUInt16(value, startIndex);
        }

        /// <summary>
        /// Attempt to convert binary value to a uint value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0xFF</returns>
        public static uint? ToUInt32(byte[] value, int startIndex) {
            // All four bytes must be 0xFF. That pattern is uint.MaxValue in either byte order, so
            // uint.MaxValue is never returned.
            if (value[startIndex] == 0xFF &&
                value[startIndex + 1] == 0xFF &&
                value[startIndex + 2] == 0xFF &&
                value[startIndex + 3] == 0xFF) {
                return null;
            }
            return BitConverter.ToUInt32(value, startIndex);
        }

        /// <summary>
        /// Attempt to convert binary value to a ulong value.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <returns>Converted value from byte array, or null if all bytes are 0xFF</returns>
        public static ulong? ToUInt64(byte[] value, int startIndex) {
            // All eight bytes must be 0xFF, so ulong.MaxValue is never returned.
            if (value[startIndex] == 0xFF &&
                value[startIndex + 1] == 0xFF &&
                value[startIndex + 2] == 0xFF &&
                value[startIndex + 3] == 0xFF &&
                value[startIndex + 4] == 0xFF &&
                value[startIndex + 5] == 0xFF &&
                value[startIndex + 6] == 0xFF &&
                value[startIndex + 7] == 0xFF) {
                return null;
            }
            return BitConverter.ToUInt64(value, startIndex);
        }

        /// <summary>
        /// This function casts the value converted from the byte array to double with
        /// the multiplyer and returns it.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <param name="mul">Multiplyer to multiple the resulting double value with.</param>
        /// <returns>Converted value from byte array multiplied by mul factor, or null if all bytes are 0x80</returns>
        public static double? ToDoubleFromInt16(byte[] value, int startIndex, double mul) {
            short? val = ToInt16(value, startIndex);
            // The null marker passes through unscaled; otherwise the result is mul times the raw
            // value. Example: raw 250 with mul 0.1 gives 25.0.
            return val == null ? null : (double?)(mul * val);
        }

        /// <summary>
        /// This function casts the value converted from the byte array to double with
        /// the multiplyer and returns it.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <param name="mul">Multiplyer to multiple the resulting double value with.</param>
        /// <returns>Converted value from byte array multiplied by mul factor, or null if all bytes are 0xFF</returns>
        public static double? ToDoubleFromUInt16(byte[] value, int startIndex, double mul) {
            ushort? val = ToUInt16(value, startIndex);
            // Example: raw 1000 with mul 0.01 gives 10.0. The all-0xFF pattern is null, never
            // scaled.
            return val == null ? null : (double?)(mul * val);
        }

        /// <summary>
        /// This function casts the value converted from the byte array to double with
        /// the multiplyer and returns it.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <param name="mul">Multiplyer to multiple the resulting double value with.</param>
        /// <returns>Converted value from byte array multiplied by mul factor, or null if all bytes are 0x80</returns>
        public static double? ToDoubleFromInt32(byte[] value, int startIndex, double mul) {
            int? val = ToInt32(value, startIndex);
            // Every int is exact in a double, so only the multiply can round. Example: raw -1200
            // with mul 0.5 gives -600.0.
            return val == null ? null : (double?)(mul * val);
        }

        /// <summary>
        /// This function casts the value converted from the byte array to double with
        /// the multiplyer and returns it. This is conversion from ADCP velocity stored
        /// as 32 bit in instruments raw data sctructures.
        /// </summary>
        /// <param name="value">Value to convert and test for null value marker.</param>
        /// <param name="startIndex">Start index into the value array.</param>
        /// <param name="mul">Multiplyer to multiple the resulting double value with.</param>
        /// <returns>Converted value from byte array multiplied by mul factor, or null if all bytes are 0xFF</returns>
        public static double? ToDoubleFromUInt32(byte[] value, int startIndex, double mul) {
            uint? val = ToUInt32(value, startIndex);
            // Every uint is exact in a double. Example: raw 3000000000 with mul 0.001 gives
            // 3000000.0; all-0xFF bytes give null.
            return val == null ? null : (double?)(mul * val);
        }
    }
}
