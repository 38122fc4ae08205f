/*
 * Holds a fixed-size byte buffer that callers fill with Append and that subclasses read from by
 * implementing Next. BufferLength counts the filled bytes and BufferPos marks how far reading has
 * got. AbsBufferPos is the stream offset of the buffer's first byte, so Remove can drop bytes from
 * the front without losing track of positions. Reset empties the buffer and starts the offset
 * count again at zero.
 */
using System;
using Common.Logging;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Block
{
    public abstract class BlockReader : IBlockReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(BlockReader));
        protected byte[] DataBuffer;
        protected int BufferLength;
        protected int BufferPos;
        /// <summary>
        /// These are bytes that have been appended but not yet consumed, lying between BufferPos
        /// and BufferLength.
        /// </summary>
        protected int Remains => BufferLength - BufferPos;
        protected long AbsBufferPos;

        /// <summary>
        /// The default capacity is 10 KiB, and Append never grows it.
        /// </summary>
        protected BlockReader(int bufferSize = 10 * 1024)
        {
            DataBuffer = new byte[bufferSize];
        }

        public abstract DataBlock Next(bool atEndOfFile = false);

        public virtual void Reset()
        {
            BufferLength = 0;
            BufferPos = 0;
            AbsBufferPos = 0;
        }

        /// <summary>
        /// Shifts the contents left by nBytes, adds nBytes to AbsBufferPos, and moves BufferPos
        /// back, clamping at zero. nBytes must not exceed BufferLength.
        /// </summary>
        protected void Remove(int nBytes)
        {
            AbsBufferPos += nBytes;
            Array.Copy(DataBuffer, nBytes, DataBuffer, 0, BufferLength - nBytes);
            BufferPos = Math.Max(BufferPos - nBytes, 0);
            BufferLength -= nBytes;
        }

        public bool Append(byte[] data)
        {
            return Append(data, 0, data.Length);
        }

        /// <summary>
        /// Returns true when all the new bytes now sit in the buffer. For example, with capacity
        /// 10240, BufferLength 9000, BufferPos 6000 and 2000 new bytes, the first test fails. The
        /// second test passes, since 3000 + 2000 fits, so the 6000 consumed bytes are dropped and
        /// the data is copied in at offset 3000.
        /// </summary>
        public bool Append(byte[] data, int offset, int nBytes)
        {
            if (data.Length < nBytes)
            {
                return false;
            }
            // append data if buffer has free space
            if (BufferLength + nBytes <= DataBuffer.Length)
            {
                Array.Copy(data, offset, DataBuffer, BufferLength, nBytes);
                BufferLength += nBytes;
                return true;
            }
            // remove processed data to have space for new block if unprocessed  data + new block < buffer size
            if (Remains + nBytes <= DataBuffer.Length)
            {
                Remove(BufferPos);
                Array.Copy(data, offset, DataBuffer, Remains, nBytes);
                BufferLength += nBytes;

                return true;
            }
            // if more dropped than in the buffer
            if (nBytes >= DataBuffer.Length)
            {
                Remove(BufferLength);
                // Keeps only the last DataBuffer.Length bytes of the input. The call then ends
                // with the buffer full, BufferPos at 0, and a result of false.
                Array.Copy(data, offset + nBytes - DataBuffer.Length, DataBuffer, 0, DataBuffer.Length);
                BufferLength += nBytes;
                log.WarnFormat("{0}bytes appended. Whole buffer({1}) is dumped", nBytes, DataBuffer.Length);
            }
            else // remove some unprocessed data
            {
                // Drops just enough of the oldest bytes, unread ones included, to make room. With
                // BufferLength 10000, 1000 new bytes and capacity 10240, it removes 760.
                int removeLen = BufferLength + nBytes - DataBuffer.Length;
                Remove(removeLen);
                log.WarnFormat("{0}bytes appended to buffer({1}bytes) with unprocessed data({2}). Remove some unprocessed data({3})", nBytes, DataBuffer.Length, Remains, removeLen);
                Array.Copy(data, offset, DataBuffer, BufferLength, nBytes);
                BufferLength += nBytes;
                return true;
            }

            // at this point buffer is full
            BufferPos = 0;
            BufferLength = DataBuffer.Length;
            return false;
        }
    }
}
