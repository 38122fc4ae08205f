using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Block
{
    /// <summary>
    /// Bytes are pushed in chunks through Append and blocks are pulled with Next. Next returns null
    /// until enough bytes have arrived, so one block can span several Append calls.
    /// </summary>
    public interface IBlockReader
    {
        void Reset();

        /// <summary>
        /// Append data to the BlockReader
        /// </summary>
        /// <param name="data">bytes to append</param>
        /// <returns>true if there are more bytes to read, otherwise false</returns>
        bool Append(byte[] data);

        /// <summary>
        /// Append data to the BlockReader
        /// </summary>
        /// <param name="data">bytes to append</param>
        /// <param name="offset">offset in the buffer</param>
        /// <param name="nBytes">number of bytes to append</param>
        /// <returns></returns>
        bool Append(byte[] data, int offset, int nBytes);

        /// <summary>
        /// Get the next decoded block
        /// </summary>
        /// <returns>decoded block or null if more bytes are needed</returns>
        DataBlock Next(bool atEndOfFile = false);
    }
}
