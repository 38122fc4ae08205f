/*
 * Finds chunks in the bytes appended to the base buffer with a four-state machine: sync byte, then
 * a known type, then a size, then the whole chunk with a matching checksum. A chunk spans from its
 * sync byte through its checksum, and its size counts all of those bytes. Any failed check skips
 * one byte past the sync byte and searches again. A false result means more data is needed. The
 * machine keeps its state, and bufferPos stays on the sync byte, so the next call goes on after
 * AppendData.
 */
using System;
using System.Collections.Generic;

using Common.Logging;

namespace Calsatra.Core.Common.Chunk
{
    /// <summary>
    /// Decodes chunks of the form: sync byte, type byte, size (as the type's ChunkMeta says), data,
    /// checksum (UInt16, little-endian) over all bytes before it.
    /// </summary>
    public class MetaChunkDecoder : ChunkDecoder
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MetaChunkDecoder));

        private readonly byte syncId;
        private readonly Dictionary<byte, ChunkMeta> validTypes;
        private readonly ChecksumCalculationHandle checksumCalculation;

        /// <summary>
        /// Kept across calls, so a chunk split over several AppendData calls resumes in the state
        /// where it stopped.
        /// </summary>
        private ReadState readState = ReadState.SyncSearch;

        public MetaChunkDecoder(byte syncId, Dictionary<byte, ChunkMeta> validTypes, ChecksumCalculationHandle checksumCalculation, int maxBufferSize)
            : base(maxBufferSize)
        {
            this.syncId = syncId;
            this.validTypes = validTypes;
            this.checksumCalculation = checksumCalculation;
        }

        public override bool DetectNextBlock(bool endOfStream)
        {
            bool? result = null;
            while (!result.HasValue)
            {
                switch (readState)
                {
                    case ReadState.SyncSearch:
                        // The search covers only the valid bytes from bufferPos; with no sync
                        // byte, every pending byte is dropped.
                        var index = Array.IndexOf(bufferContainer, syncId, bufferPos, bufferLength - bufferPos);
                        if (index == -1)
                        {
                            bufferPos = bufferLength;
                            result = false; break;
                        }

                        bufferPos = index;
                        readState = ReadState.TypeSearch;
                        break;

                    case ReadState.TypeSearch:
                        // The sync byte and the type byte are both needed; bufferPos stays on the
                        // sync byte while waiting.
                        if (Remains < 2)
                        {
                            result = false; break;
                        }

                        chunkType = bufferContainer[bufferPos + 1];
                        if (!validTypes.ContainsKey(chunkType))
                        {
                            // Skipping just the sync byte lets a sync value inside the rejected
                            // bytes be found next.
                            bufferPos++;
                            readState = ReadState.SyncSearch; break;
                        }

                        readState = ReadState.SizeSearch;
                        break;

                    case ReadState.SizeSearch:
                        var meta = validTypes[chunkType];
                        if (meta.FixSize.HasValue)
                        {
                            chunkSize = meta.FixSize.Value;
                        }
                        else
                        {
                            // The sync byte, the type byte and the whole size field must have
                            // arrived before the size can be read.
                            if (Remains < meta.SizeDataLength + 2)
                            {
                                result = false; break;
                            }

                            if (meta.SizeCalculationHandler != null)
                            {
                                var sizeBytes = new byte[meta.SizeDataLength];
                                Array.Copy(bufferContainer, bufferPos + 2, sizeBytes, 0, sizeBytes.Length);
                                chunkSize = meta.SizeCalculationHandler(sizeBytes);
                            }
                            else
                            {
                                // size in 16 bit words
                                chunkSize = ((bufferContainer[bufferPos + 3] << 8) + bufferContainer[bufferPos + 2]) * 2;
                            }
                        }

                        // The limit depends on the type's MaxSize, or on the buffer capacity
                        // without one. The floor of 4 covers the sync byte, the type byte and the
                        // two checksum bytes.
                        var maxSize = meta.MaxSize ?? bufferContainer.Length;
                        if (chunkSize > maxSize || chunkSize > bufferContainer.Length || chunkSize < 4)
                        {
                            log.DebugFormat("Invalid chunk size for type 0x{0:X2}: {1} bytes.", chunkType, chunkSize);
                            bufferPos++;
                            readState = ReadState.SyncSearch; break;
                        }

                        readState = ReadState.EndSearch;
                        break;

                    case ReadState.EndSearch:
                        if (Remains < chunkSize)
                        {
                            result = false; break;
                        }

                        // The checksum is the last two bytes of the chunk, little-endian. Example:
                        // bytes 0x34 0x12 read as 0x1234.
                        var received = (ushort)((bufferContainer[bufferPos + chunkSize - 1] << 8) + bufferContainer[bufferPos + chunkSize - 2]);
                        // The checksum covers everything from the sync byte up to the checksum
                        // itself.
                        var calculated = checksumCalculation(bufferContainer, bufferPos, chunkSize - 2);
                        // A null checksum from the calculator counts as a mismatch.
                        if (calculated.HasValue && calculated.Value == received)
                        {
                            // GetNextChunk copies the chunk as the chunkSize bytes that end at
                            // bufferPos.
                            bufferPos += chunkSize;
                            readState = ReadState.SyncSearch;
                            result = true; break;
                        }

                        log.DebugFormat("Invalid checksum for chunk type 0x{0:X2} with length {1}.", chunkType, chunkSize);
                        bufferPos++;
                        readState = ReadState.SyncSearch;
                        break;
                }

                // At the end of the stream nothing more comes: skip one byte and search again.
                if (result == false && endOfStream && Remains > 0)
                {
                    bufferPos++;
                    readState = ReadState.SyncSearch;
                    result = null;
                }
            }
            return result.Value;
        }

        /// <summary>
        /// The base calls this on Reset and after a buffer overflow, when the bytes a partial chunk
        /// relied on are gone.
        /// </summary>
        protected override void InitializeDecodingState()
        {
            readState = ReadState.SyncSearch;
        }

        private enum ReadState
        {
            SyncSearch,
            TypeSearch,
            SizeSearch,
            EndSearch
        }
    }
}
