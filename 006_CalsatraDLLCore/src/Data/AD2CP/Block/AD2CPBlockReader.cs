/*
 * Scans a byte buffer for framed chunks and returns each one as a DataBlock, one per call to Next.
 * Next drives a five-step state machine: it finds the sync byte, reads and checks the header
 * length, verifies the header checksum and decodes type, family, payload size and payload
 * checksum, checks the size against the matching BlockDataMetaDefinition, and then verifies the
 * payload checksum. Most rejections move one byte past the candidate sync byte and restart the
 * search, while a bad payload checksum skips the whole chunk. The step and the decoded header
 * fields persist between calls, so when too few bytes are buffered the next call resumes at the
 * same step.
 */
using System;
using System.Collections.Generic;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Block;
using Common.Logging;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Block
{
    public class AD2CPBlockReader : BlockReader
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AD2CPBlockReader));
        /// <summary>
        /// Steps of Next in the order a chunk is parsed; readState holds the step to run next.
        /// </summary>
        private enum ReadState : byte
        {
            IdSearch,
            HeaderSizeSearch,
            HeaderSearch,
            SizeSearch,
            EndSearch
        }

        /// <summary>
        /// Known chunk definitions keyed by DataBlockType; a chunk type not found here is skipped
        /// as noise.
        /// </summary>
        BlockDataMetaDefinitionDictionary dataDefs;
        /// <summary>
        /// Size cap in bytes, header included, used when a definition's MaxSize is null.
        /// </summary>
        const int maxChunkSize = 4096;

        readonly byte chunkId = Helper.BlockSyncId;
        /// <summary>
        /// Accepted header lengths: the byte after the sync byte must equal one of them. The
        /// 10-byte form carries a 16-bit payload size and the 12-byte form a 32-bit one.
        /// </summary>
        const byte AD2CPHeaderSize = 10;
        const byte AD2CPHeaderSizeV2 = 12;
        private ReadState readState;
        /// <summary>
        /// Header fields decoded in HeaderSearch and read by the later steps and by the returned
        /// DataBlock.
        /// </summary>
        private byte headerSize = 0;
        private byte chunkType;
        private int chunkSize;
        private byte family;
        private int dataSize;
        private ushort dataChecksum;
        /// <summary>
        /// Called as (buffer, start, count) for both the header and the payload checksums.
        /// </summary>
        private ChecksumCalculator checkSumCalculation = new ChecksumCalculator(Helper.CalculateCalsatraChecksum);

        public AD2CPBlockReader(BlockDataMetaDefinitionDictionary dataDefs, int maxBufferSize) : base(maxBufferSize)
        {
            this.dataDefs = dataDefs;
        }

        /// <summary>
        /// Returns the parser to the sync search and clears the decoded header fields, so a later
        /// Next starts fresh instead of resuming a half-parsed chunk.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            readState = ReadState.IdSearch;
            headerSize = 0;
            chunkSize = 0;
            chunkType = 0;
            family = 0;
            dataSize = 0;
            dataChecksum = 0;
        }


        /// <summary>
        /// Loops over the steps until one sets Success: null means keep going. With atEndOfFile
        /// false, a shortage of bytes returns a failed block and leaves readState and BufferPos for
        /// the next call. With atEndOfFile true, a failure slides forward one byte and searches
        /// again until Remains reaches zero.
        /// </summary>
        public override DataBlock Next(bool atEndOfFile = false)
        {
            bool? Success = null;
            do
            {
                switch (readState)
                {
                    case ReadState.IdSearch: //Search for the SYNC ID
                        // Earlier steps can leave BufferPos past BufferLength. Clamping keeps the
                        // IndexOf count from going negative, which would throw.
                        if(BufferPos > BufferLength)
                        {
                            BufferPos = BufferLength;
                        }
                        int i = Array.IndexOf(DataBuffer, chunkId, BufferPos, BufferLength - BufferPos);
                        // No sync byte in the rest of the buffer, so all of it is consumed.
                        if (i == -1) { BufferPos = BufferLength; Success = false; }
                        else
                        {
                            BufferPos = i;
                            readState = ReadState.HeaderSizeSearch;
                        }
                        break;
                    case ReadState.HeaderSizeSearch:
                        // The header-length byte sits one past the sync byte, so at least two
                        // bytes must be buffered.
                        if (BufferLength <= BufferPos + 1)
                        {
                            Success = false;
                        }
                        else
                        {
                            headerSize = DataBuffer[BufferPos + 1];
                            if (headerSize != AD2CPHeaderSize && headerSize != AD2CPHeaderSizeV2)
                            {
                                // Only one byte is skipped, so a sync value that appears inside
                                // rejected bytes is still tried as a chunk start.
                                BufferPos++;
                                readState = ReadState.IdSearch;
                            }
                            else
                            {
                                readState = ReadState.HeaderSearch;
                            }
                        }
                        break;
                    case ReadState.HeaderSearch:
                        if (BufferLength - BufferPos < headerSize)
                        {
                            Success = false;
                        }
                        else
                        {
                            // The header checksum is stored in the last two header bytes,
                            // little-endian, and covers every header byte before them. For a
                            // 10-byte header it is bytes 8 and 9 over bytes 0 to 7.
                            ushort chk = (ushort)((DataBuffer[BufferPos + headerSize - 1] << 8)
                                                  + (DataBuffer[BufferPos + headerSize - 2] & 0xFF));
                            ushort chksum
                                = checkSumCalculation(DataBuffer, BufferPos, headerSize - 2);
                            if (chk != chksum)
                            {
                                log.DebugFormat("Invalid checksum.");
                                BufferPos++;
                                readState = ReadState.IdSearch;
                            }
                            else
                            {
                                chunkType = DataBuffer[BufferPos + 2];
                                family = DataBuffer[BufferPos + 3];

                                if (headerSize == AD2CPHeaderSizeV2)
                                {
                                    // 32-bit little-endian payload size at bytes 4 to 7, and the
                                    // payload checksum at bytes 8 and 9. Bytes 00 10 00 00 give
                                    // 4096, so chunkSize is 4108.
                                    dataSize = (DataBuffer[BufferPos + 7] << 24)
                                               + (DataBuffer[BufferPos + 6] << 16)
                                               + (DataBuffer[BufferPos + 5] << 8)
                                               + DataBuffer[BufferPos + 4];
                                    chunkSize = dataSize + headerSize;
                                    dataChecksum = (ushort)((DataBuffer[BufferPos + 9] << 8)
                                                            + (DataBuffer[BufferPos + 8] & 0xFF));
                                }
                                else
                                {
                                    // 16-bit little-endian payload size at bytes 4 and 5, and the
                                    // payload checksum at bytes 6 and 7. Bytes 0x20 0x01 give 288,
                                    // so chunkSize is 298.
                                    dataSize = (ushort)((DataBuffer[BufferPos + 5] << 8)
                                                        + (DataBuffer[BufferPos + 4] & 0xFF));
                                    chunkSize = dataSize + headerSize;
                                    dataChecksum = (ushort)((DataBuffer[BufferPos + 7] << 8)
                                                            + (DataBuffer[BufferPos + 6] & 0xFF));
                                }

                                //check if we know this data
                                if (!dataDefs.ContainsKey(new DataBlockType(MainType.Ad2cpType, chunkType)) 
                                    && !dataDefs.ContainsKey(new DataBlockType(MainType.LcadcpType, chunkType)) 
                                    && !dataDefs.ContainsKey(new DataBlockType(MainType.AwacType, chunkType)))
                                {
                                    log.DebugFormat($"chunkType({chunkType}) not recognized");

                                    BufferPos++;
                                    readState = ReadState.IdSearch;
                                }
                                else
                                {
                                    // Passing here only means the type is known under one of those
                                    // three main types, whatever the family; SizeSearch repeats
                                    // the lookup with the main type picked from family.
                                    readState = ReadState.SizeSearch;
                                }
                            }
                        }
                        break;
                    case ReadState.SizeSearch:
                        {
                            // An unlisted family falls back to Ad2cpType. An ECO chunk gets here
                            // only if its type is also known under one of the three main types
                            // checked earlier.
                            var mainType = MainType.Ad2cpType;
                            if (family == (byte)InstrumentFamily.ECO)
                                mainType = MainType.EcoType;
                            else if ( family == (byte)InstrumentFamily.LCADCP)
                                mainType = MainType.LcadcpType;
                            else if (family == (byte)InstrumentFamily.AWAC)
                                mainType = MainType.AwacType;

                            BlockDataMetaDefinition definition;
                            if (!dataDefs.TryGetValue(new DataBlockType(mainType, chunkType), out definition))
                            {
                                log.DebugFormat($"chunkType({chunkType}) not recognized for family (0x{family:X2})");
                                BufferPos++;
                                readState = ReadState.IdSearch;
                                break;
                            }
                            // A null MaxSize means 4096. A 12-byte header with a 4096-byte payload
                            // gives 4108 and is rejected under that default.
                            int maxSize = (int)(((definition.MaxSize == null) ? maxChunkSize : definition.MaxSize));
                            // A chunk longer than the whole buffer cannot be held in it, so it is
                            // treated as a false sync and skipped like an oversized one.
                            if ((chunkSize > maxSize) || (chunkSize > DataBuffer.Length))
                            {
                                log.DebugFormat($"Invalid chunk size for id (0x{chunkId:X2}) and PropertyType (0x{chunkType:X2}) found : {chunkSize} bytes.");
                                BufferPos++;
                                readState = ReadState.IdSearch;
                            }
                            else if (BufferLength - BufferPos < chunkSize)
                            {
                                // Not all of the chunk is buffered yet; readState stays at
                                // SizeSearch so the next call rechecks from here.
                                Success = false;
                            }
                            else
                            {
                                readState = ReadState.EndSearch;
                            }
                        }
                        break;
                    case ReadState.EndSearch:
                        // A chunk whose total length equals either header length is accepted
                        // without a payload checksum; with a 10-byte header and size 0 that is a
                        // header-only chunk.
                        if ((chunkSize == AD2CPHeaderSize || (chunkSize == AD2CPHeaderSizeV2)))
                        {
                            BufferPos += chunkSize;
                            if(BufferPos > BufferLength)
                            {
                                BufferPos = BufferLength;
                            }
                            readState = ReadState.IdSearch;
                            Success = true;
                        }
                        else if (BufferLength - BufferPos < chunkSize)
                        {
                            log.DebugFormat($"Not received a complete Chunk.(Require:{chunkSize})(Now:{BufferLength - BufferPos})");
                            Success = false;
                        }
                        else
                        {
                            // The payload checksum covers the dataSize bytes right after the
                            // header.
                            ushort chksum = checkSumCalculation(DataBuffer, BufferPos + headerSize, chunkSize - headerSize);
                            if (dataChecksum == chksum)
                            {
                                BufferPos += chunkSize;
                                if (BufferPos > BufferLength)
                                {
                                    BufferPos = BufferLength;
                                }
                                readState = ReadState.IdSearch;
                                Success = true;
                            }
                            else
                            {
                                log.DebugFormat($"Invalid checksum for chunk id (0x{chunkId:X2}) and PropertyType 0x{chunkType:X2} with length {chunkSize}: (read)0x{dataChecksum:X4} !=0x{chksum:X4}(calc)");
                                // A chunk with a valid header but a bad payload checksum is
                                // skipped whole, not byte by byte.
                                BufferPos += chunkSize;
                                if (BufferPos > BufferLength)
                                {
                                    BufferPos = BufferLength;
                                }
                                readState = ReadState.IdSearch;
                                Success = false;
                            }
                        }
                        break;
                }

                // At end of file, a failure ends the loop only when Remains is zero. Otherwise the
                // parser steps one byte and searches again, so trailing bytes too short for a
                // chunk are not waited on.
                if (Success.HasValue && !Success.Value && atEndOfFile)
                {
                    if (Remains == 0) break;
                    BufferPos++;
                    readState = ReadState.IdSearch;
                    Success = null;
                }
            } while (!Success.HasValue);

            if (Success == true)
            {
                // BufferPos now points just past the chunk, so subtracting dataSize gives the
                // payload start. A chunk at 100 with a 10-byte header and 288-byte payload leaves
                // BufferPos at 398 and offset 110.
                var offset = BufferPos - dataSize ;
                return new DataBlock(GetDataBlockType(chunkType, family, DataBuffer, offset), DataBuffer, offset,
                    dataSize, headerSize, AbsBufferPos + BufferPos);
            }

            // On failure, the block spans the chunkSize bytes before BufferPos, using whatever
            // chunkSize was decoded last.
            return new DataBlock(DataBuffer, BufferPos - chunkSize, chunkSize, AbsBufferPos + BufferPos);
        }
        /// <summary>
        /// For the listed chunk types with a non-empty payload, the main type follows family
        /// (unknown falls back to Ad2cpType) and the first payload byte is passed as the third
        /// argument. Every other case gives Ad2cpType with 0. dataSize is read from the field, so
        /// it belongs to the chunk just parsed.
        /// </summary>
        private DataBlockType GetDataBlockType(ushort chunkType, byte family, byte[] dataBuffer, int offset)
        {
            switch (chunkType)
            {
                case 0x15:
                case 0x16:
                case 0x17:
                case 0x18:
                case 0x19:
                case 0x1A:
                case 0x1B:
                case 0x1C:
                case 0x1D:
                case 0x1E:
                case 0x1F:
                case 0x23:
                case 0x24:
                case 0x26:
                case 0x30:
                case 0x40:
                case 0x41:
                case 0x55:
                case 0x56:
                case 0xB0:
                case 0xB1:
                case 0xB2:
                case 0xB3:
                case 0xB4:
                case 0xB5:
                case 0xB6:
                case 0xB7:
                case 0xB8:
                case 0xB9:
                case 0xBA:
                case 0xBB:
                case 0xBC:
                case 0xBD:
                case 0xBE:
                case 0xBF:
                    if (dataSize != 0)
                    {
                        switch (family)
                        {
                            case (byte)InstrumentFamily.ECO:
                                return new DataBlockType(MainType.EcoType, chunkType, dataBuffer[offset]);
                            case (byte)InstrumentFamily.AWAC:
                                return new DataBlockType(MainType.AwacType, chunkType, dataBuffer[offset]);
                            case (byte)InstrumentFamily.LCADCP:
                                return new DataBlockType(MainType.LcadcpType, chunkType, dataBuffer[offset]);
                            default:
                                return new DataBlockType(MainType.Ad2cpType, chunkType, dataBuffer[offset]);
                        }
                    }
                    break;
            }
            return new DataBlockType(MainType.Ad2cpType, chunkType, 0);
        }
    }


    /// <summary>
    /// Per-type limits for chunks; the reader above reads only MaxSize from it.
    /// </summary>
    public class BlockDataMetaDefinition
    {
        public readonly ushort? FixSize;
        public readonly ulong? MaxSize;
        public readonly Func<byte[], ushort> SizeCalcualtionHandler;
        public readonly ushort SizeDataLength;
        public readonly bool HasTimeStamp;

        public BlockDataMetaDefinition(ushort? fixSize = null, UInt64? maxSize = null, Func<byte[], ushort> handler = null, ushort sizeLength = 2, bool hasTimeStamp = false)
        {
            FixSize = fixSize;
            MaxSize = maxSize;
            SizeCalcualtionHandler = handler;
            SizeDataLength = sizeLength;
            HasTimeStamp = hasTimeStamp;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same
        /// SizeCalcualtionHandler delegate.
        /// </summary>
        public BlockDataMetaDefinition Clone()
        {
            return (BlockDataMetaDefinition)MemberwiseClone();
        }
    }

    /// <summary>
    /// Lookups depend on how DataBlockType compares as a dictionary key.
    /// </summary>
    public class BlockDataMetaDefinitionDictionary : Dictionary<DataBlockType, BlockDataMetaDefinition>
    {

    }
}
