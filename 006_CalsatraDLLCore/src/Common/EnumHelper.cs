/*
 * Sets or clears flag bits of any enum value by widening both operands to a 64-bit pattern with
 * Bits, combining them bitwise, and converting the result back to the enum type.
 */
using System;

namespace Calsatra.Core.Common
{
    /// <summary>
    /// Sets and clears flags of a [Flags] enum value.
    /// </summary>
    public static class EnumHelper
    {
        public static T AddFlag<T>(this T value, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Bits(value) | Bits(flag));
        }

        public static T RemoveFlag<T>(this T value, T flag) where T : struct, Enum
        {
            return (T)Enum.ToObject(typeof(T), Bits(value) & ~Bits(flag));
        }

        private static ulong Bits(object value)
        {
            // UInt64-backed enums are read directly, because converting values above long.MaxValue
            // to Int64 would overflow; signed values are reinterpreted unchecked, so -1 becomes
            // all ones.
            return Type.GetTypeCode(value.GetType()) == TypeCode.UInt64
                ? Convert.ToUInt64(value)
                : unchecked((ulong)Convert.ToInt64(value));
        }
    }
}
