/*
 * Wraps opaque byte content in an AD2CP data block whose subtype carries a 4-bit record ID, and
 * reads such blocks back.
 */
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using System.IO;
using System.Linq;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class B64StringRecord
    {
        public static B64StringDataRecord DeSerialize(this B64StringDataRecord stringData, DataBlock block)
        {
            if (stringData == null) stringData = new B64StringDataRecord();

            stringData.RawData = block;
            // The ID is the low nibble of the subtype.
            stringData.ID = (byte)(block.Type.SubType & 0x0F);

            stringData.Content = block.Data.ToArray();

            return stringData;
        }

        public static DataBlock Serialize(this B64StringDataRecord data, InstrumentFamily family = InstrumentFamily.AD2CP)
        {
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(ms))
            {

                writer.Write(data.Content);
            }

            // Adds the masked ID to the base subtype, so an ID of 0x13 is stored as 3.
            var blockType = new DataBlockType(DataBlockTypes.Ad2cpB64String.MainType, (ushort)(DataBlockTypes.Ad2cpB64String.SubType
                                                                                            + (data.ID & 0x0F)), 0x00);

            return AD2CPDataPacket.ToDataBlock(blockType, ms.ToArray(), family);

        }
    }
}
