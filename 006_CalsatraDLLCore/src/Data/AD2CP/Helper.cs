/*
 * AD2CP helpers: the block sync byte, a deprecated wrapper that forwards to CalsatraChecksum and
 * returns its Value, and a setter for a bit field inside a ushort.
 */
using System;
using Calsatra.Core.Common;

namespace Calsatra.Core.Data.AD2CP
{
    public static class Helper
    {
        public static byte BlockSyncId = 0xA5;

        [Obsolete("This Method is Deprecated use CalsatraChecksum.CalculateCalsatraChecksum(byte[] data, int index, int size)")]
        public static ushort CalculateCalsatraChecksum(byte[] data, int index, int size)
        {
            return CalsatraChecksum.CalculateCalsatraChecksum(data, index, size).Value;
        }

        internal static ushort SetBitRange<T>(this ushort valueToMod, int startIndex, int endIndex, T rangeValueToAssign)
        {
            // The field width is endIndex - startIndex + 1, both ends inclusive, so for bits 2 to
            // 4 the largest value allowed is 7.
            var maxValue = (ushort)((1 << ((endIndex - startIndex) + 1)) - 1);
            if (Convert.ToUInt16(rangeValueToAssign) > maxValue) throw new Exception("Value To Large For Range");

            // The field is cleared first and the shifted value is then added. For example, setting
            // bits 2-4 of 0xFFFF to 5 gives 0xFFE3 + 0x14 = 0xFFF7.
            for (var i = startIndex; i <= endIndex; i++)
            {
                valueToMod &= (ushort)(~(1 << i));
            }
            var valueToAssign = (ushort)(Convert.ToUInt16(rangeValueToAssign) << startIndex);
            return (ushort)(valueToMod + valueToAssign);
        }
    }
}
