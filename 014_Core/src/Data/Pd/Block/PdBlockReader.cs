using System;

using Calsatra.Core.Data.Block;
using Calsatra.Core.Data.Models;

using Common.Logging;

namespace Calsatra.Core.Data.Pd.Block
{
    /// <summary>
    /// PdBlockReader will read a raw data stream or a packet buffer and
    /// convert it into a BlockData.
    /// </summary>
    public class PdBlockReader : BlockReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(PdBlockReader));

        /// <summary>
        /// Cap on the chunk length in bytes for types that set no MaxSize.
        /// </summary>
        private const UInt16 maxChunkSize = 2048;

        // define size field width and size-calculation
        private readonly BlockDataMetaDefinitionDictionary dataDefs;

        enum ReadState : byte
        {
            IdSearch = 0,
            TypeSearch,
            SizeSearch,
            EndSearch,
        }

        // state machine variables
        private ReadState readState = ReadState.IdSearch;

        // current chunk data
        private byte chunkId = Helper.BlockSyncId;
        private byte chunkType = 0x0;
        private UInt16 chunkSize = 0;

        private ChecksumCalculator checkSumCalculation = Helper.CalculateCalsatraChecksum;

        public PdBlockReader(BlockDataMetaDefinitionDictionary dataDefs, Int32 maxBufferSize) : base(maxBufferSize) 
        {
            this.dataDefs = dataDefs;
        }

        /// <summary>
        /// chunkId is the sync byte and stays as is; only the per-chunk state is cleared.
        /// </summary>
        public override void Reset()
        {
            readState = ReadState.IdSearch;
            chunkType = 0;
            chunkSize = 0;

            base.Reset();
        }

        /// <summary>
        /// Get next block when valid.
        /// </summary>
        /// <returns>The next block or null when no block is not found or not complete yet.</returns>
        public override DataBlock Next(bool atEndOfFile = false)
        {
            // Null keeps the loop running. False means no complete chunk is available yet; true
            // means a whole chunk passed its checksum.
            bool? blockWasFound = null;
           
            do
            {
                // readState and chunkSize survive between calls. A chunk that was incomplete at
                // the last call resumes at the same step once more data is buffered.
                switch (readState)
                {
                    case ReadState.IdSearch:                        
                        {
                            // Search for id tag.
                            int indexOfData = Array.IndexOf(DataBuffer, chunkId, BufferPos, BufferLength-BufferPos);

                            // With no sync byte in the rest of the buffer, every remaining byte is
                            // dropped.
                            if (indexOfData == -1)
                            {
                                // Tag not found, all data can be removed from the buffer.
                                BufferPos = BufferLength;

                                log.DebugFormat("ChunkId({0}) not found in buffer", chunkId);

                                blockWasFound = false;
                            }
                            else
                            {
                                // id tag found.
                                BufferPos = indexOfData;

                                readState = ReadState.TypeSearch;                               
                            }
                        }
                        break;
                    case ReadState.TypeSearch:
                        {
                            // enough data loaded? -> need at least 2 bytes.
                            if ((BufferLength - BufferPos) < 2)
                            {
                                blockWasFound = false;
                            }
                            else
                            {
                                //Get Chunk Type.
                                chunkType = DataBuffer[BufferPos + 1];

                                if (dataDefs.ContainsKey(chunkType) == false)
                                {
                                    // invalid chunkType
                                    log.DebugFormat("chunkType({0}) not recognized", chunkType);

                                    // Step past this sync byte so the next search does not find it
                                    // again.
                                    BufferPos += 1;

                                    readState = ReadState.IdSearch;
                                }
                                else
                                {
                                    readState = ReadState.SizeSearch;
                                }
                            }
                        }
                        break;
                    case ReadState.SizeSearch:
                        {
                            // Check chunk size for specified type.
                            var typeDefinition = dataDefs[chunkType];

                            // Fixed-size types have no size field; their length is used as given.
                            if (typeDefinition.FixSize.HasValue)
                            {
                                // Get fixed size
                                chunkSize = typeDefinition.FixSize.Value;

                                readState = ReadState.EndSearch;
                            }
                            else
                            {
                                // Wait until the id, the type and the size field are all buffered.
                                if ((BufferLength - BufferPos) < typeDefinition.SizeDataLength + 2)  // need 'size' + 'sizeDataLength' + 2 
                                {
                                    log.DebugFormat("ChunkSize not received yet");
                                    blockWasFound = false;
                                }
                                else
                                {
                                    //Get size
                                    if (typeDefinition.SizeCalcualtionHandler != null) // custom size calculation
                                    {
                                        var sizeBytes = new byte[typeDefinition.SizeDataLength];
                                        Array.Copy(DataBuffer, BufferPos + 2, sizeBytes, 0, sizeBytes.Length);

                                        chunkSize = typeDefinition.SizeCalcualtionHandler(sizeBytes);
                                    }
                                    else // default, size as UInt16 value * 2
                                    {
                                        // The default size field is little-endian in bytes 2 and 3
                                        // and counts 16-bit words. For example, bytes 0x10 0x00
                                        // give 16 words, which is 32 bytes.
                                        chunkSize = (UInt16)((DataBuffer[BufferPos + 3] << 8) + (DataBuffer[BufferPos + 2] & 0xFF));
                                        chunkSize *= 2;
                                    }

                                    // Check size
                                    UInt16 maxSize = typeDefinition.MaxSize.HasValue ? typeDefinition.MaxSize.Value : maxChunkSize;

                                    // Rejects lengths above the cap, lengths that could never fit
                                    // in the buffer, and lengths too short to hold id, type and
                                    // size field. The search then resumes one byte further on.
                                    if ((chunkSize > maxSize) || (chunkSize > DataBuffer.Length) || (chunkSize < (typeDefinition.SizeDataLength + 2)))
                                    {
                                        log.DebugFormat("Invalid chunk size for id (0x{0}) and type (0x{1}) found : {2} bytes.", chunkId.ToString("X2"), chunkType.ToString("X2"), chunkSize);

                                        BufferPos += 1;

                                        readState = ReadState.IdSearch;
                                    }
                                    else
                                    {
                                        readState = ReadState.EndSearch;
                                    }
                                }
                            }
                        }
                        break;
                    case ReadState.EndSearch:
                        {
                            // check chunk size for complete package
                            if ((BufferLength - BufferPos) < chunkSize)  // not an complete chunk
                            {
                                log.DebugFormat("Not received a complete Chunk.(Require:{0})(Now:{1})", chunkSize, (BufferLength - BufferPos));

                                blockWasFound = false;
                            }
                            else
                            {
                                // get checksum
                                UInt16 recievedChecksum = (UInt16)((DataBuffer[BufferPos + chunkSize - 1] << 8) + (DataBuffer[BufferPos + chunkSize - 2] & 0xFF));
                                // Computed over chunkSize - 2 bytes starting at the sync byte, so
                                // id, type and size field are covered. The received value is the
                                // last two bytes of the chunk, little-endian.
                                UInt16 calculatedChecksum = checkSumCalculation(DataBuffer, BufferPos, chunkSize - 2);

                                if (recievedChecksum == calculatedChecksum)
                                {
                                    // Found, remove parts from buffer and return it to caller.
                                    BufferPos += chunkSize;

                                    readState = ReadState.IdSearch;

                                    blockWasFound = true;
                                }
                                else
                                {
                                    log.DebugFormat("Invalid checksum for chunk id (0x{0}) and type 0x{1} with length {2}: (read)0x{3} !=0x{4}(calc)",
                                        chunkId.ToString("X2"), chunkType.ToString("X2"), chunkSize, recievedChecksum.ToString("X4"), calculatedChecksum.ToString("X4"));

                                    // A failed checksum is treated as a false sync. The search
                                    // resumes one byte further on, so a real chunk that starts
                                    // inside this one can still be found.
                                    BufferPos += 1;

                                    readState = ReadState.IdSearch;
                                }
                            }
                        }
                        break;
                }

                // When at end of file we'll check if there is really nothing left in our (and the root)
                // buffer. If there is data left we have to move the buffer pointer so the remainder of
                // the buffer is processed.
                if (blockWasFound.HasValue && blockWasFound.Value == false && atEndOfFile == true && Remains > 0)
                {
                    // Each retry moves one byte, so leftover bytes that never form a chunk are
                    // stepped over one at a time.
                    BufferPos += 1;
                    readState = ReadState.IdSearch;

                    blockWasFound = null;
                }

            } while (blockWasFound.HasValue == false); // as long as the current buffer has not been completely viewed.

            // At this point we know if we found the requested block or not.

            // change position in buffer
            if (blockWasFound.Value == true)
            {
                // BufferPos is already past the chunk, so the chunk starts at BufferPos -
                // chunkSize.
                return new DataBlock(new DataBlockType(MainType.PcdTel, chunkType, 0), DataBuffer, (BufferPos - chunkSize), chunkSize, AbsBufferPos + BufferPos);
            }

            // block was not found.
            return new DataBlock(DataBuffer, (BufferPos - chunkSize), chunkSize, AbsBufferPos + BufferPos);
        }
    }
}
