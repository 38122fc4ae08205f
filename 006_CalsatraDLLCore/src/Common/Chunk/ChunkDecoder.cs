using System;

using Common.Logging;

namespace Calsatra.Core.Common.Chunk
{
    /// <summary>
    /// Base of the chunk decoders: holds the received bytes; a derived class finds the chunks in them.
    /// </summary>
    public abstract class ChunkDecoder
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ChunkDecoder));

        /// <summary>The received bytes, valid from 0 to bufferLength.</summary>
        protected byte[] bufferContainer;

        /// <summary>The position where decoding goes on.</summary>
        protected int bufferPos;

        /// <summary>The number of valid bytes in bufferContainer.</summary>
        protected int bufferLength;

        /// <summary>Size of the chunk found last; it ends at bufferPos.</summary>
        protected int chunkSize;

        /// <summary>Type of the chunk found last.</summary>
        protected byte chunkType;

        protected ChunkDecoder(int maxBufferSize)
        {
            bufferContainer = new byte[maxBufferSize];
        }

        /// <summary>
        /// Bytes not yet decoded.
        /// </summary>
        protected int Remains => bufferLength - bufferPos;

        /// <summary>
        /// Looks for the next complete and valid chunk from bufferPos. On success bufferPos is moved past
        /// the chunk and chunkSize holds its size.
        /// </summary>
        /// <param name="endOfStream">True when no more data will come: then nothing is waited for.</param>
        /// <returns>True when a chunk was found.</returns>
        public abstract bool DetectNextBlock(bool endOfStream);

        /// <summary>
        /// Restarts the decoding state machine (at sync search).
        /// </summary>
        protected abstract void InitializeDecodingState();

        /// <summary>
        /// Too much data never throws: the oldest bytes are dropped with a warning, so the newest
        /// data always fits.
        /// </summary>
        public void AppendData(byte[] data, int offset, int count)
        {
            // move the bytes not yet decoded to the start
            if (bufferPos > 0)
            {
                // Compact first so that only the bytes not yet decoded count against the buffer
                // size.
                Array.Copy(bufferContainer, bufferPos, bufferContainer, 0, Remains);
                // This must come before bufferPos is cleared, while Remains still subtracts the
                // old position.
                bufferLength = Remains;
                bufferPos = 0;
            }

            if (count > bufferContainer.Length)
            {
                log.WarnFormat("Appended data ({0} bytes) exceeds the buffer ({1} bytes), older data dropped.", count, bufferContainer.Length);
                // Only the newest part of data is kept: 1500 bytes into a 1000 byte buffer skip
                // the first 500.
                offset += count - bufferContainer.Length;
                count = bufferContainer.Length;
            }

            if (bufferLength + count > bufferContainer.Length)
            {
                // Makes room by dropping the oldest buffered bytes: 800 buffered plus 300 new in
                // 1000 drops 100.
                var drop = bufferLength + count - bufferContainer.Length;
                log.WarnFormat("Buffer overflow, {0} bytes dropped.", drop);
                Array.Copy(bufferContainer, drop, bufferContainer, 0, bufferLength - drop);
                bufferLength -= drop;
                // The chunk being decoded may have lost its start, so decoding restarts at sync
                // search.
                InitializeDecodingState();
            }

            Array.Copy(data, offset, bufferContainer, bufferLength, count);
            bufferLength += count;
        }

        /// <summary>
        /// The next chunk, or null when no complete chunk is in the buffer.
        /// </summary>
        public ChunkBlock GetNextChunk(bool endOfStream = false)
        {
            if (!DetectNextBlock(endOfStream))
                return null;

            var data = new byte[chunkSize];
            // The chunk ends at bufferPos, so it starts chunkSize bytes before. The copy keeps the
            // block valid after later appends move the buffer.
            Array.Copy(bufferContainer, bufferPos - chunkSize, data, 0, chunkSize);
            return new ChunkBlock(chunkType, data);
        }

        /// <summary>
        /// Drops all data and restarts decoding.
        /// </summary>
        public void Reset()
        {
            bufferPos = 0;
            bufferLength = 0;
            chunkSize = 0;
            chunkType = 0;
            InitializeDecodingState();
        }
    }
}
