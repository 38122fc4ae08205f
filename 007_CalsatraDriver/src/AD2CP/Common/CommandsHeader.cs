using System.IO;

namespace Calsatra.Driver.AD2CP.Common
{
    public class CommandHeader
    {
        public const byte SyncByte = 0xA5;
        /// <summary>
        /// Size in bytes of the serialized header: 1 + 1 + 2 + 2 + 2 + 2 = 10. It must stay in step
        /// with the fields Serialize writes.
        /// </summary>
        public const int SizeOfPacket = 10;

        public CommandHeader()
        {
        }

        /// <summary>
        /// Constructor that initializes the mandatory fields
        /// </summary>
        public CommandHeader(ushort id, ushort dataSize)
        {
            Sync = SyncByte;
            HeaderSize = SizeOfPacket;
            Id = id;
            DataSize = dataSize;
        }

        /// <summary>
        /// The sync byte is used to synchronize with the start of a header
        /// </summary>
        public byte Sync
        {
            get;
            set;
        }

        /// <summary>
        /// Size of the header
        /// </summary>
        public byte HeaderSize
        {
            get;
            set;
        }

        /// <summary>
        /// The ID field is used to decode the packet
        /// </summary>
        public ushort Id
        {
            get;
            set;
        }

        /// <summary>
        /// Size of the data following the header
        /// </summary>
        public ushort DataSize
        {
            get;
            set;
        }

        /// <summary>
        /// A checksum is computed on the data following the header
        /// </summary>
        public ushort DataChecksum
        {
            get;
            set;
        }

        /// <summary>
        /// A 16-bit word-wise checksum is computed over all preceding fields in the header.
        /// </summary>
        public ushort HeaderChecksum
        {
            get;
            set;
        }
    }

    public static class DataModelExtension
    {
        /// <summary>
        /// Reads the fields in the same order and widths that Serialize writes, little-endian.
        /// Fewer than 10 bytes throws at the read that runs out, and bytes past the tenth are
        /// ignored.
        /// </summary>
        public static void Deserialize(this CommandHeader obj, byte[] data)
        {
            using (var memoryStream = new MemoryStream(data))
            using (var reader = new BinaryReader(memoryStream))
            {
                obj.Sync = reader.ReadByte();
                obj.HeaderSize = reader.ReadByte();
                obj.Id = reader.ReadUInt16();
                obj.DataSize = reader.ReadUInt16();
                obj.DataChecksum = reader.ReadUInt16();
                obj.HeaderChecksum = reader.ReadUInt16();
            }
        }

        /// <summary>
        /// Always produces exactly SizeOfPacket bytes, with the ushort fields little-endian.
        /// </summary>
        public static byte[] Serialize(this CommandHeader obj)
        {
            using (var memoryStream = new MemoryStream())
            using (var writer = new BinaryWriter(memoryStream))
            {
                writer.Write(obj.Sync);
                writer.Write(obj.HeaderSize);
                writer.Write(obj.Id);
                writer.Write(obj.DataSize);
                writer.Write(obj.DataChecksum);
                writer.Write(obj.HeaderChecksum);

                return memoryStream.ToArray();
            }
        }
    }
}
