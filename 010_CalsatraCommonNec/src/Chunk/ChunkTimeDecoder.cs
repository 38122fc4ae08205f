/*
 * Declares a delegate that maps a chunk id and its bytes to an optional DateTime.
 */
namespace Calsatra.Common.Chunk
{
    using System;

    public delegate DateTime? ChunkTimeDecoder(byte chunkId, byte[] chunkData);
}
