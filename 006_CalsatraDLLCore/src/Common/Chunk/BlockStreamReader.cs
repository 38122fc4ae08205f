using System.IO;

namespace Calsatra.Core.Common.Chunk
{
    /// <summary>
    /// Reads blocks from a stream with a block reader.
    /// </summary>
    public class BlockStreamReader
    {
        private const int ReadSize = 4096;

        private readonly BlockReader reader;
        private readonly Stream stream;
        private readonly byte[] readBuffer = new byte[ReadSize];
        private bool endOfStream;

        public BlockStreamReader(BlockReader reader, Stream stream)
        {
            this.reader = reader;
            this.stream = stream;
        }

        /// <summary>
        /// The next block of the stream, or null at its end.
        /// </summary>
        public ChunkBlock GetNextBlock(ReturnTypes returnType)
        {
            // Blocks already buffered are returned before more is read. After Read returns 0, one
            // more pass runs with endOfStream true; null then means the end.
            while (true)
            {
                var block = reader.GetNextBlock(returnType, endOfStream);
                if (block != null || endOfStream)
                    return block;

                var n = stream.Read(readBuffer, 0, readBuffer.Length);
                if (n <= 0)
                    endOfStream = true;
                else
                    reader.AppendData(readBuffer, 0, n);
            }
        }

        /// <summary>
        /// Drops the data read so far and moves the stream to the position.
        /// </summary>
        public void ResetAndSeek(long offset, SeekOrigin origin)
        {
            // Reset comes before the seek so that bytes buffered from the old position never join
            // those read from the new one. Clearing endOfStream lets reading resume.
            reader.Reset();
            stream.Seek(offset, origin);
            endOfStream = false;
        }
    }
}
