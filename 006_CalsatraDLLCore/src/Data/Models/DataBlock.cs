using System;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Holds a generic data block.
    /// Can be associated with an offset and size in a larger byte array. 
    /// </summary>
    public class DataBlock
    {
        /// <summary>
        /// The data block type is the combination of main type, sub type and version.
        /// </summary>
        public DataBlockType Type;

        /// <summary>
        /// Data
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// The raw bytes of this packet, including header. Only filled in when a header size is given.
        /// </summary>
        public byte[] RawBytes;

        /// <summary>
        /// Offset
        /// </summary>
        public int Offset;

        /// <summary>
        /// Size
        /// </summary>
        public int Size;

        /// <summary>
        /// Size of the associated header, or 0 if no header.
        /// </summary>
        public int HeaderSize;

        /// <summary>
        /// Position
        /// </summary>
        public long Position;

        /// <summary>
        /// True if the data is a copy of the larger data array (detached), false otherwise.
        /// </summary>
        public bool IsDetached;

        /// <summary>
        /// Used by the constructors that take no type. Sub type and version are 0, and a version of
        /// 0 on the compared side matches any version in DataBlockType.Equals.
        /// </summary>
        private static readonly DataBlockType Unknown = new DataBlockType(MainType.Unknown, 0, 0);

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="type">Type of data block.</param>
        /// <param name="data">The data.</param>
        /// <param name="offset">Offset into data.</param>
        /// <param name="size">Size of data block.</param>
        /// <param name="position">Start position of data block in a larger context (i.e. a file), 
        /// this is not set internally but it's used to keep track of where data has been erased or corrupted.</param>
        public DataBlock(DataBlockType type, byte[] data, int offset, int size, long position = 0)
        {
            Data = data;
            Type = type;
            Offset = offset;
            Size = size;
            Position = position;
            IsDetached = false;
        }

        /// <summary>
        /// The header must sit directly before Offset in Data. This needs Offset &gt;= headerSize
        /// and Offset + Size &lt;= Data.Length, or Array.Copy throws. Example: offset 10,
        /// headerSize 4 and size 20 copy bytes 6 to 29 into a 24-byte RawBytes.
        /// </summary>
        public DataBlock(DataBlockType type, byte[] data, int offset, int size, int headerSize, long position = 0)
        {
            Data = data;
            Type = type;
            Offset = offset;
            Size = size;
            Position = position;
            IsDetached = false;
            HeaderSize = headerSize;
            // With a headerSize of 0 or less, RawBytes stays null.
            if (headerSize > 0)
            {
                var rawBytesSize = headerSize + Size;
                var rawBytes = new byte[rawBytesSize];
                // RawBytes is always a separate copy, so a later Detach or any write to Data does
                // not change it.
                Array.Copy(this.Data, Offset - headerSize, rawBytes, 0, rawBytesSize);
                RawBytes = rawBytes;
            }
        }

        /// <summary>
        /// Initialize without data block type.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="offset">Offset into data.</param>
        /// <param name="size">Size of data block.</param>
        /// <param name="position">Start position of data block in a larger context (i.e. a file), 
        /// this is not set internally but it's used to keep track of where data has been erased or corrupted</param>
        public DataBlock(byte[] data, int offset, int size, long position = 0)
        {
            Data = data;
            Type = Unknown;
            Offset = offset;
            Size = size;
            Position = position;
            IsDetached = false;
        }

        /// <summary>
        /// Initialize without offset or size.
        /// </summary>
        /// <param name="type">Type of data block.</param>
        /// <param name="data">The data.</param>
        /// <param name="position">Start position of data block in a larger context (i.e. a file), 
        /// this is not set internally but it's used to keep track of where data has been erased or corrupted.</param>
        public DataBlock(DataBlockType type, byte[] data, long position = 0)
        {
            Data = data;
            Type = type;
            Offset = 0;
            // Size comes from the whole array, so a null data throws here.
            Size = data.Length;
            Position = position;
            IsDetached = false;
        }

        /// <summary>
        /// Initialize without data block type, offset, nor size.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <param name="position">Start position of data block in a larger context (i.e. a file), 
        /// this is not set internally but it's used to keep track of where data has been erased or corrupted.</param>
        public DataBlock(byte[] data, long position = 0)
        {
            Data = data;
            Type = Unknown;
            Offset = 0;
            Size = data.Length;
            Position = position;
            IsDetached = false;
        }

        /// <summary>
        /// Detach the data.
        /// A copy is created of the original data array with offset and size together
        /// with the data is returned. Internally the data is replaced by the copy.
        /// </summary>
        public byte[] Detach()
        {
            // A second call returns the existing copy without copying again.
            if (IsDetached)
                return Data;

            // Only the block's Size bytes are kept. Offset then becomes 0, so the indexer still
            // reaches the same bytes as before.
            var newData = new byte[Size];
            System.Array.Copy(Data, Offset, newData, 0, Size);
            Data = newData;
            Offset = 0;
            IsDetached = true;
            return Data;
        }

        /// <summary>
        /// Detach from offset and add addOffset.
        /// </summary>
        /// <param name="addOffset">Extra offset (should be smaller than data size, not checked).</param>
        public byte[] Detach(int addOffset)
        {
            // When the block is already detached, addOffset is ignored and Offset and Size stay
            // unchanged.
            if (IsDetached)
                return Data;

            // This trims the front of the block before copying. Example: Offset 10, Size 20 and
            // addOffset 4 copy 16 bytes starting at index 14.
            Offset += addOffset;
            Size -= addOffset;

            var newData = new byte[Size];
            System.Array.Copy(Data, Offset, newData, 0, Size);
            Data = newData;
            Offset = 0;
            IsDetached = true;
            return Data;
        }
        /// <summary>
        /// idx is relative to Offset. It is checked only against the length of Data, not against
        /// Size.
        /// </summary>
        public byte this[int idx] => Data[(idx + Offset)];
    }
}
