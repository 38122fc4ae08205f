/*
 * Finds complete, checksum-verified command chunks in a byte buffer with a resumable state
 * machine. Each DetectNextBlock call walks from bufferPos: it finds a 0xA5 sync byte, checks the
 * header-size byte, verifies the header checksum, waits until the whole chunk is buffered, then
 * verifies the data checksum. When bytes run short it returns false and keeps readState,
 * headerSize, chunkSize and dataChecksum, so a later call picks up where it stopped. Any mismatch
 * skips one byte and goes back to the sync search, and a true result leaves bufferPos just past
 * the accepted chunk.
 */
using System;

using Common.Logging;

using Calsatra.Core.Common;
using Calsatra.Core.Common.Chunk;

using static Calsatra.Core.Common.CalsatraChecksum;

namespace Calsatra.Driver.AD2CP.Common
{
    public class CommandChunkDecoder : ChunkDecoder
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(CommandChunkDecoder));

        private ReadState readState = ReadState.SyncSearch;
        /// <summary>
        /// Returns null when no checksum can be computed; each such case is handled like a
        /// mismatch.
        /// </summary>
        private readonly ChecksumCalculationHandle checksumCalculation = CalculateCalsatraChecksum;

        public CommandChunkDecoder(int maxBufferSize) : base(maxBufferSize) { }

        private byte headerSize;
        private ushort dataChecksum;

        public override bool DetectNextBlock(bool endOfStream)
        {
            // Null means keep stepping; the loop ends once a state sets true or false and the
            // end-of-stream rule below does not clear it.
            bool? result = null;
            while (!result.HasValue)
            {
                switch (readState)
                {
                    case ReadState.SyncSearch:
                        // A skip at the end of the buffer can leave bufferPos past bufferLength;
                        // clamping keeps the IndexOf count from going negative.
                        if (bufferPos > bufferLength)
                            bufferPos = bufferLength;
                        var index = Array.IndexOf(bufferContainer, CommandHeader.SyncByte, bufferPos, bufferLength - bufferPos);

                        if (index == -1)
                        {
                            bufferPos = bufferLength;
                            result = false; break;
                        }

                        bufferPos = index;

                        readState = ReadState.HeaderSizeSearch;
                        break;

                    case ReadState.HeaderSizeSearch:
                        // The sync and size bytes must both be buffered; with only the sync byte
                        // present, wait for more data.
                        if (bufferLength - bufferPos - 1 <= 0)
                        {
                            result = false; break;
                        }
                        headerSize = bufferContainer[bufferPos + 1];

                        // Only a 10-byte header is accepted; any other value means this 0xA5 was
                        // not the start of a header.
                        if (headerSize != CommandHeader.SizeOfPacket)
                        {
                            // If a disruption in sequence of commands, abandon this chunk
                            bufferPos++;
                            readState = ReadState.SyncSearch; break;
                        }

                        readState = ReadState.HeaderSearch;
                        break;

                    case ReadState.HeaderSearch:
                        if (bufferLength - bufferPos < headerSize)
                        {
                            result = false; break;
                        }

                        // Header fields are little-endian, as in CommandHeader.Deserialize. The
                        // last two of the 10 bytes hold the header checksum, so bytes 0x34, 0x12
                        // give 0x1234. It is checked against the checksum of the preceding 8
                        // bytes.
                        var headerChecksum = (ushort)((bufferContainer[bufferPos + headerSize - 1] << 8) + (bufferContainer[bufferPos + headerSize - 2] & 0xFF));

                        var calHeaderChecksum = checksumCalculation(bufferContainer, bufferPos, headerSize - 2);
                        if (!calHeaderChecksum.HasValue)
                        {
                            log.DebugFormat("Unable to calculate checksum.");
                            bufferPos++;
                            readState = ReadState.SyncSearch; break;
                        }
                        if (headerChecksum != calHeaderChecksum)
                        {
                            log.DebugFormat("Invalid checksum.");
                            bufferPos++;
                            readState = ReadState.SyncSearch; break;
                        }

                        // Bytes 4–5 hold DataSize, so chunkSize covers the header plus the data:
                        // DataSize 32 gives 42. Bytes 6–7 hold the data checksum, which is kept
                        // for the last state.
                        chunkSize = (ushort)((bufferContainer[bufferPos + 5] << 8) + (bufferContainer[bufferPos + 4] & 0xFF) + headerSize);
                        dataChecksum = (ushort)((bufferContainer[bufferPos + 7] << 8) + (bufferContainer[bufferPos + 6] & 0xFF));

                        readState = ReadState.SizeSearch;

                        break;

                    case ReadState.SizeSearch:
                        // A chunk larger than the whole container can never be buffered, so its
                        // sync byte is skipped and readState goes back to SyncSearch.
                        if (chunkSize > bufferContainer.Length)
                        {
                            log.WarnFormat("Unable to decode, abandon this chunk:Buffer container size({0}) is less than chunkSize({1}).", bufferContainer.Length, chunkSize);
                            bufferPos++;
                            readState = ReadState.SyncSearch;
                        }

                        // Wait for the full chunk; the next call repeats this check with the same
                        // chunkSize.
                        if (bufferLength - bufferPos < chunkSize)
                        {
                            result = false; break;
                        }
                        else
                        {
                            readState = ReadState.DataChecksumCheck;
                        }

                        break;

                    case ReadState.DataChecksumCheck:
                        // A header-only chunk (DataSize 0) has no data to check and is accepted at
                        // once.
                        if (chunkSize == CommandHeader.SizeOfPacket)
                        {
                            // Move past entire chunk
                            bufferPos += chunkSize;

                            if (bufferPos > bufferLength) bufferPos = bufferLength;
                            readState = ReadState.SyncSearch;

                            result = true; break;
                        }

                        // Checksums the data that follows the header, starting at bufferPos + 10
                        // and running for chunkSize - 10 bytes.
                        var calDataChecksum = checksumCalculation(bufferContainer, bufferPos + CommandHeader.SizeOfPacket, chunkSize - CommandHeader.SizeOfPacket);
                        if (!calDataChecksum.HasValue)
                        {
                            log.DebugFormat("Unable to calculate checksum.");
                            bufferPos++;
                            readState = ReadState.SyncSearch; break;
                        }
                        if (dataChecksum == calDataChecksum.Value)
                        {
                            // Move past entire chunk
                            bufferPos += chunkSize;

                            if (bufferPos > bufferLength) bufferPos = bufferLength;
                            readState = ReadState.SyncSearch;
                            result = true; break;
                        }
                        else
                        {
                            // A data mismatch drops the header as well, but only one byte is
                            // skipped, so a sync byte inside the rejected chunk can start the next
                            // candidate.
                            bufferPos++;
                            readState = ReadState.SyncSearch; break;
                        }
                }
                // If this is end of stream and we don't have a valid chunk, move one byte over and search again.
                if (result == false && endOfStream == true && Remains != 0)
                {
                    // Clearing result keeps the while loop running, so at end of stream it returns
                    // false only once Remains is zero.
                    bufferPos++;
                    readState = ReadState.SyncSearch;
                    result = null;
                }
            }
            return result.Value;
        }

        protected override void InitializeDecodingState()
        {
            // Only the state needs resetting; headerSize, chunkSize and dataChecksum are always
            // rewritten before they are read again.
            readState = ReadState.SyncSearch;
        }

        /// <summary>
        /// Steps advance in declared order, and a failure at any step returns to SyncSearch.
        /// </summary>
        private enum ReadState
        {
            SyncSearch,
            HeaderSizeSearch,
            HeaderSearch,
            SizeSearch,
            DataChecksumCheck
        }
    }
}
