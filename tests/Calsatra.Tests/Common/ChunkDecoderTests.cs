/*
 * Tests ChunkDecoder on frames built by hand. Each frame is the id byte, a type byte, a
 * little-endian size that counts the whole frame, the payload, and a little-endian 16-bit byte sum
 * of everything before it. Each test builds a decoder for one id and the single type 0x21, appends
 * bytes in pieces, and pulls frames with GetNextChunk. Together they check that leading noise and
 * a frame with a broken checksum are passed over, and that a frame split across two appends comes
 * out only once it is whole.
 */
namespace Calsatra.Tests.Common
{
    using System.Collections.Generic;
    using Calsatra.Common.Chunk;
    using Xunit;

    public class ChunkDecoderTests
    {
        private const byte Id = 0xA5;

        /// <summary>
        /// Adds the bytes as a ushort, so the sum wraps modulo 65536. It has the nullable signature
        /// the decoder's checksum delegate takes, but it never returns null.
        /// </summary>
        private static ushort? Sum(byte[] data, int index, int size)
        {
            ushort sum = 0;
            for (int i = index; i < index + size; i++)
            {
                sum += data[i];
            }

            return sum;
        }

        // id, type, size (little-endian, bytes), payload, checksum (little-endian)
        private static byte[] Chunk(byte type, params byte[] payload)
        {
            // The frame holds a 4-byte header, the payload and a 2-byte checksum, so a 4-byte
            // payload gives a 10-byte frame.
            var chunk = new byte[4 + payload.Length + 2];
            chunk[0] = Id;
            chunk[1] = type;
            // Only the low size byte is filled, so frames built here stay under 256 bytes.
            chunk[2] = (byte)chunk.Length;
            chunk[3] = 0;
            payload.CopyTo(chunk, 4);
            // The checksum covers the header and the payload. For payload 1,2,3,4:
            // 0xA5+0x21+0x0A+0+1+2+3+4 = 218 = 0x00DA, which is stored as DA 00.
            ushort cs = Sum(chunk, 0, chunk.Length - 2).Value;
            chunk[chunk.Length - 2] = (byte)cs;
            chunk[chunk.Length - 1] = (byte)(cs >> 8);
            return chunk;
        }

        private static ChunkDecoder NewDecoder()
        {
            return new ChunkDecoder(Id, new Dictionary<byte, ushort?> { { 0x21, null } }, Sum, 4096, true);
        }

        [Fact]
        public void FindsChunkAfterNoiseAndSkipsBadChecksum()
        {
            var decoder = NewDecoder();
            var good = Chunk(0x21, 1, 2, 3, 4);
            var bad = Chunk(0x21, 9, 9);
            // Flipping the high checksum byte leaves the frame's length and layout as they were,
            // so only the checksum check can reject it.
            bad[bad.Length - 1] ^= 0xFF;

            // Two noise bytes come first, so the decoder has to search for the id byte.
            decoder.AppendData(new byte[] { 0x00, 0x13 });
            decoder.AppendData(bad);
            decoder.AppendData(good);

            // The first frame returned is the good one, the whole frame including its header and
            // checksum. The noise and the rejected frame are reported through skipped.
            byte? type = decoder.GetNextChunk(out byte[] data, out byte[] skipped);

            Assert.Equal((byte)0x21, type);
            Assert.Equal(good, data);
            // Once the buffer holds no further frame, both the type and data come back null.
            Assert.Null(decoder.GetNextChunk(out data, out skipped));
            Assert.Null(data);
        }

        [Fact]
        public void WaitsForTheRestOfAPartialChunk()
        {
            var decoder = NewDecoder();
            var good = Chunk(0x21, 7, 8);

            // Only the header and the first payload byte arrive. The decoder must return null and
            // keep these bytes, because the next append supplies the rest of this same frame.
            decoder.AppendData(good, 0, 5);
            Assert.Null(decoder.GetNextChunk(out byte[] data, out byte[] skipped));

            decoder.AppendData(good, 5, good.Length - 5);
            Assert.Equal((byte)0x21, decoder.GetNextChunk(out data, out skipped));
            Assert.Equal(good, data);
        }
    }
}
