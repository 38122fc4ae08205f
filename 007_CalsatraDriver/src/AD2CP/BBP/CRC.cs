namespace Calsatra.Driver.AD2CP.BBP
{
    /// <summary>
    /// Checksums of the BBP data download (DOWNLOAD,...,CRC=1).
    /// </summary>
    public static class CRC
    {
        /// <summary>
        /// CRC-16/XMODEM: polynomial 0x1021, initial value 0, no reflection, no final xor.
        /// </summary>
        public static int CRC16_XMODEM(byte[] data)
        {
            // The register is kept in an int and masked to 16 bits after every shift. Empty data
            // returns 0, and null data throws on the foreach.
            int crc = 0;
            foreach (byte b in data)
            {
                // Each byte is xored into the high byte of the 16-bit register, which MSB-first
                // processing needs.
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                {
                    if ((crc & 0x8000) != 0)
                        crc = ((crc << 1) ^ 0x1021) & 0xFFFF;
                    else
                        crc = (crc << 1) & 0xFFFF;
                }
            }
            // The result is always in 0..0xFFFF.
            return crc;
        }
    }
}
