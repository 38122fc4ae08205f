/*
 * Converts between a StringDataRecord and a DataBlock payload laid out as one ID byte followed by
 * ASCII text.
 */
using System;
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class StringRecord
    {
        public static StringDataRecord DeSerialize(this StringDataRecord stringData, DataBlock block)
        {
            if (stringData == null)
                stringData = new StringDataRecord();
            stringData.RawData = block;
            // The block must hold at least one byte; an ID-only block gives empty Content.
            stringData.ID=block.Data[0];
            stringData.Content = System.Text.Encoding.ASCII.GetString(block.Data, 1, block.Data.Length - 1);
            return stringData;
        }

        public static DataBlock Serialize(this StringDataRecord data, InstrumentFamily family = InstrumentFamily.AD2CP)
        {
            var stringRecord = new MemoryStream();

            using (var writer = new BinaryWriter(stringRecord))
            {
                writer.Write(Convert.ToByte(data.ID));
                writer.Write(System.Text.Encoding.ASCII.GetBytes(data.Content));
            }
            // ToArray is called after the writer has closed the MemoryStream, which MemoryStream
            // allows.
            return AD2CPDataPacket.ToDataBlock(DataBlockTypes.Ad2cpString, stringRecord.ToArray(), family);
        }
    }

}
