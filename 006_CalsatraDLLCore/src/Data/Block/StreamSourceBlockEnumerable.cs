/*
 * Reads at most blockSize bytes per ReadData call and returns null once Read reports 0 bytes.
 */
using System;
using System.IO;

namespace Calsatra.Core.Data.Block
{
    public class StreamSourceBlockEnumerable : BlockEnumerable
    {
        protected readonly Stream stream;
        private readonly byte[] buffer;

        public StreamSourceBlockEnumerable(IBlockReader reader, Stream stream, int blockSize = 5 * 1024) : base(reader)
        {
            this.stream = stream;
            buffer = new byte[blockSize];
        }

        protected override byte[] ReadData()
        {
            int len = stream.Read(buffer, 0, buffer.Length);
            if (len == 0)
            {
                return null;
            }
            // A full read hands back the shared buffer itself, which the next call overwrites.
            // Only a short read gets a new array of exactly the length read.
            if (len == buffer.Length)
            {
                return buffer;
            }
            byte[] res = new byte[len];
            Array.Copy(buffer, 0, res, 0, len);
            return res;
        }
    }
}
