namespace Calsatra.Core.Common
{
    /// <summary>
    /// The Calsatra checksum: seed 0xB58C plus the sum of the little-endian 16 bit words,
    /// an odd last byte is added as the high byte.
    /// </summary>
    public static class CalsatraChecksum
    {
        private const ushort Seed = 0xB58C;

        /// <summary>
        /// Checksum of the whole array, null when there is no data.
        /// </summary>
        public static ushort? CalculateCalsatraChecksum(this byte[] data)
        {
            if (data == null)
                return null;

            return CalculateCalsatraChecksum(data, 0, data.Length);
        }

        /// <summary>
        /// Checksum of size bytes from index, null when the range is outside the data.
        /// </summary>
        public static ushort? CalculateCalsatraChecksum(byte[] data, int index, int size)
        {
            // A size of 0 returns the seed 0xB58C.
            if (data == null || index < 0 || size < 0 || index + size > data.Length)
                return null;

            ushort checkSum = Seed;
            // Stops before an odd last byte. The ushort cast wraps modulo 65536. Example:
            // {01,02,03} gives 0xB58C+0x0201+0x0300 = 0xBA8D.
            for (int i = index; i < index + size - 1; i = i + 2)
            {
                checkSum = (ushort)(checkSum + (data[i + 1] << 8) + data[i]);
            }
            if (size % 2 == 1)
            {
                checkSum = (ushort)(checkSum + (data[index + size - 1] << 8));
            }
            return checkSum;
        }
    }

    /// <summary>
    /// Calculates a checksum over nBytes of data from offset.
    /// </summary>
    public delegate ushort ChecksumCalculator(byte[] data, int offset, int nBytes);

    /// <summary>
    /// Reports the progress of a long operation (0 to 1).
    /// </summary>
    public delegate void ProgressCallBack(double progress);
}
