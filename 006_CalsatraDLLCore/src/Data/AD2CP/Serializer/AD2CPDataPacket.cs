/*
 * Builds AD2CP binary blocks. Each block has a header of sync byte, header size, block subtype,
 * family, payload length, payload checksum and header checksum, followed by the payload. Serialize
 * turns a string record into a block that always uses the short header. ToDataBlock wraps any byte
 * array and switches to the long header when the payload exceeds 0xFFFF bytes. In both methods the
 * header checksum is taken over the header bytes written so far, so it covers every header field
 * except itself.
 */
using System.IO;
using Calsatra.Core.Data.Models;
using System.Text;
using System;
using Calsatra.Core.Common;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public class AD2CPDataPacket
    {
        const byte BlockSyncId = 0xA5;
        /// <summary>
        /// 1+1+1+1+2+2+2 bytes: sync, size, subtype, family, 16-bit length and the two checksums.
        /// </summary>
        private const byte AD2CPBlockShortSize = 10;
        /// <summary>
        /// The same layout with a 32-bit length field, giving 1+1+1+1+4+2+2 bytes.
        /// </summary>
        private const byte AD2CPBlockLongSize = 12;

        public static byte[] Serialize(StringDataRecord data)
        {
            var ms = new MemoryStream();
            using (var bw = new BinaryWriter(ms))
            {
                var payload = Encoding.ASCII.GetBytes(data.Content);
                // The payload is the record ID byte, then the ASCII content, then a terminating
                // zero, so the content "Hello" gives 7 bytes.
                var arr = new byte[payload.Length + 1 + 1];
                arr[0] = Convert.ToByte(data.ID);
                Array.Copy(payload, 0, arr, 1, payload.Length);
                arr[arr.Length - 1] = 0x00;

                bw.Write(BlockSyncId);  //ID
                bw.Write(AD2CPBlockShortSize); //Size
                bw.Write((byte)DataBlockTypes.Ad2cpString.SubType);  //Ad2cpBlockType
                bw.Write((byte)InstrumentFamily.AD2CP);  //Family
                // Convert.ToUInt16 throws OverflowException when the payload passes 65,535 bytes,
                // because this method has no long-header path.
                bw.Write(Convert.ToUInt16(arr.Length)); //Payload size
                bw.Write(CalsatraChecksum.CalculateCalsatraChecksum(arr, 0, arr.Length).Value);  //Payload checksum
                // This snapshot holds the 8 bytes written so far, which is the full header minus
                // its own checksum.
                var headerBytes = ms.ToArray();
                bw.Write(CalsatraChecksum.CalculateCalsatraChecksum(headerBytes, 0, headerBytes.Length).Value);  //Header checksum
                bw.Write(arr);
                var ret = ms.ToArray();
                ms.Close();
                return ret;
            }
        }

        public static DataBlock ToDataBlock(DataBlockType type, byte[] dataArray, InstrumentFamily family = InstrumentFamily.AD2CP)
        {
            //calculate checksum
            var cs = CalsatraChecksum.CalculateCalsatraChecksum(dataArray);
            if (!cs.HasValue)
            {
                throw new FormatException("Unable to calculate checksum.");
            }

            var ms = new MemoryStream();
            // A payload of exactly 65,535 bytes still gets the 10-byte header, while 65,536 bytes
            // switches to the 12-byte one.
            var isBlockSizeAllowed = dataArray.Length <= 0xFFFF;
            // normal packet 10 bytes, >0xFFFF packet 12 bytes
            var blockSize = isBlockSizeAllowed ? AD2CPBlockShortSize : AD2CPBlockLongSize;

            using (var bw = new BinaryWriter(ms))
            {
                bw.Write(BlockSyncId);
                bw.Write(blockSize);
                bw.Write((byte)type.SubType);
                bw.Write(Convert.ToByte(family));

                // longer data >= 0xFFFF its UINT
                if (isBlockSizeAllowed)
                {
                    bw.Write(Convert.ToUInt16(dataArray.Length)); // packetsize 2 bytes
                }
                else
                {
                    bw.Write(Convert.ToUInt32(dataArray.Length)); // packetsize 4 bytes UINT
                }

                bw.Write(cs.Value);

                // The snapshot covers the header up to and including the payload checksum, and the
                // header checksum is computed over it before it is appended.
                var headerBytes = ms.ToArray();
                var hs = CalsatraChecksum.CalculateCalsatraChecksum(headerBytes);
                if (!hs.HasValue)
                {
                    throw new FormatException("Unable to calculate checksum.");
                }

                bw.Write(hs.Value);
                bw.Write(dataArray);

                return new DataBlock(type, ms.ToArray(), blockSize, dataArray.Length, blockSize);
            }
        }
    }
}
