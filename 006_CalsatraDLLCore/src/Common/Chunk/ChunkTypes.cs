using System;

namespace Calsatra.Core.Common.Chunk
{
    /// <summary>
    /// Calculates the checksum of size bytes from index; null when it cannot be calculated.
    /// </summary>
    public delegate ushort? ChecksumCalculationHandle(byte[] data, int index, int size);

    /// <summary>
    /// The kind of block a caller reads: data frames from a data stream or file, or the responses
    /// to commands sent to the instrument.
    /// </summary>
    public enum ReturnTypes
    {
        Dataframe,
        CommandResponse
    }

    /// <summary>
    /// One complete chunk as received (sync byte, header, data and checksum).
    /// </summary>
    public class ChunkBlock
    {
        /// <summary>
        /// The data array is kept as given, not copied.
        /// </summary>
        public ChunkBlock(byte type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        /// <summary>
        /// The chunk type (id) byte; 0 when the decoder knows no types.
        /// </summary>
        public byte Type { get; }

        public byte[] Data { get; }
    }

    /// <summary>
    /// Describes how the size of a chunk type is found.
    /// </summary>
    public class ChunkMeta
    {
        /// <summary>
        /// When FixSize is set, the decoder ignores the size field, SizeDataLength and
        /// SizeCalculationHandler.
        /// </summary>
        public readonly ushort? FixSize;
        public readonly ushort? MaxSize;

        public readonly Func<byte[], ushort> SizeCalculationHandler;
        /// <summary>
        /// The decoder waits for this many bytes after the sync and type bytes before reading the
        /// size. The default word count reads only the first two of them.
        /// </summary>
        public readonly ushort SizeDataLength;

        public readonly bool HasTimeStamp;

        /// <param name="fixSize">A fixed chunk size in bytes, the chunk has no size field.</param>
        /// <param name="maxSize">Maximum size to prevent errors, used when the size is read from the chunk.</param>
        /// <param name="sizeHandler">A custom size calculation from the size field (if needed); without it the
        /// size field is a UInt16 number of 16 bit words.</param>
        /// <param name="sizeLength">The number of bytes of the size field.</param>
        /// <param name="hasTimestamp">True when this type has a clock time stamp.</param>
        public ChunkMeta(ushort? fixSize = null, ushort? maxSize = null, Func<byte[], ushort> sizeHandler = null, ushort sizeLength = 2, bool hasTimestamp = false)
        {
            FixSize = fixSize;
            MaxSize = maxSize;
            SizeCalculationHandler = sizeHandler;
            SizeDataLength = sizeLength;
            HasTimeStamp = hasTimestamp;
        }

        public ChunkMeta Clone()
        {
            // A shallow copy: the clone shares the SizeCalculationHandler delegate.
            return (ChunkMeta)MemberwiseClone();
        }
    }
}
