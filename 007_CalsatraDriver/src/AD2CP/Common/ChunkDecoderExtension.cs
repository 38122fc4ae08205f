/*
 * Splits a chunk block's Data into the fixed 10-byte command header and the bytes after it, each
 * copied into a new array.
 */
using System;

using Calsatra.Core.Common.Chunk;

namespace Calsatra.Driver.AD2CP.Common
{
    public static class ChunkBlockExtension
    {
        public static byte[] GetCommandHeader(this ChunkBlock cb)
        {
            var result = new byte[CommandHeader.SizeOfPacket];
            Array.Copy(cb.Data, 0, result, 0, result.Length);

            return result;
        }

        public static byte[] GetCommandData(this ChunkBlock cb)
        {
            // Data shorter than the header gives a negative length and throws; a header-only chunk
            // yields an empty array.
            var result = new byte[cb.Data.Length - CommandHeader.SizeOfPacket];
            Array.Copy(cb.Data, CommandHeader.SizeOfPacket, result, 0, result.Length);

            return result;
        }
    }
}
