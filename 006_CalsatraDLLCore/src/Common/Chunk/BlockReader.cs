using System.Collections.Generic;

namespace Calsatra.Core.Common.Chunk
{
    /// <summary>
    /// Reads blocks (chunks) out of appended data with a chunk decoder.
    /// </summary>
    public class BlockReader
    {
        /// <summary>
        /// All buffered state lives in the decoder. Readers sharing one decoder also share its data
        /// and its Reset.
        /// </summary>
        private readonly ChunkDecoder decoder;

        public BlockReader(ChunkDecoder decoder)
        {
            this.decoder = decoder;
        }

        /// <summary>
        /// A reader of chunks that start with syncId and have one of the valid types.
        /// </summary>
        public BlockReader(byte syncId, Dictionary<byte, ChunkMeta> validTypes, ChecksumCalculationHandle checksumCalculation, int maxBufferSize)
            : this(new MetaChunkDecoder(syncId, validTypes, checksumCalculation, maxBufferSize))
        {
        }

        public void AppendData(byte[] data, int offset, int count)
        {
            decoder.AppendData(data, offset, count);
        }

        /// <summary>
        /// The next complete block, or null when none is in the data appended so far.
        /// </summary>
        /// <param name="returnType">The kind of block the caller reads (the decoder finds that kind).</param>
        /// <param name="endOfStream">True when no more data will be appended.</param>
        public ChunkBlock GetNextBlock(ReturnTypes returnType, bool endOfStream = false)
        {
            // With endOfStream false, null only means that more data is needed. The stream reader
            // appends data and asks again.
            return decoder.GetNextChunk(endOfStream);
        }

        /// <summary>
        /// Drops all appended data.
        /// </summary>
        public void Reset()
        {
            decoder.Reset();
        }
    }
}
