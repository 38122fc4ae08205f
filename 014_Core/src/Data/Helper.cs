/*
 * Computes a 16-bit additive checksum over a byte range and exposes a shared block sync byte.
 */
namespace Calsatra.Core.Data
{
    public static class Helper
    {
        public static ushort CalculateCalsatraChecksum(byte[] data, int index, int size)
        {
            ushort checkSum = 0xB58C;
            for (int i = index; i < index + size - 1; i = i + 2)
            {
                checkSum = (ushort)(checkSum + (data[i + 1] << 8) + data[i]);
            }
            // Words are summed little-endian onto the 0xB58C seed and wrap at 16 bits. An odd
            // trailing byte is added as a high byte only; for example, size 3 adds data[i] +
            // (data[i+1] << 8), then data[i+2] << 8.
            if (size % 2 == 1)
            {
                checkSum = (ushort)(checkSum + (data[index + size - 1] << 8));
            }
            return checkSum;
        }

        public static byte BlockSyncId = 165;
    }
}
