namespace Calsatra.Common.Chunk
{
    using System;
    using System.Collections.Generic;
    using log4net;

    /// <summary>Class that decodes chunks from a raw data stream.</summary>
    public class ChunkDecoder
    {
        /// <summary>Handle for checksum calculation of chunk data.</summary>
        private readonly ChunkDecoder.ChecksumCalculationHandle checksumCalculation;

        /// <summary>Chunk id used when filtering chunks.</summary>
        private readonly byte chunkId;

        /// <summary>Dictionary containing the version specific type->size relation.</summary>
        private readonly Dictionary<byte, ushort?> dataTypeSizes;

        /// <summary>Buffer for raw data.</summary>
        private readonly byte[] inputBuffer;

        /// <summary>If chunk size is stored in byte.</summary>
        private readonly bool sizeInByte;

        /// <summary>The logger for this class.</summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ChunkDecoder));

        /// <summary>Size in bytes of used buffer.</summary>
        private int bufferSize;

        /// <summary>Chunk size in bytes stored in last read chunk.</summary>
        private ushort chunkSize;

        /// <summary>Chunk type stored in last read chunk.</summary>
        private byte chunkType;

        /// <summary>Internal state of this instance</summary>
        private ReadState readState;

        /// <summary>Skipped buffer before chunk found.</summary>
        private byte[] skippedBuffer;

        /// <summary>Handle for checksum calculation of chunk data.</summary>
        /// <param name="data">Chunk data.</param>
        /// <param name="index">Start index for data in array.</param>
        /// <param name="size">Size of data to use in calculation.</param>
        /// <returns>Checksum only if chunk checksum is supported for chunk type.</returns>
        public delegate ushort? ChecksumCalculationHandle(byte[] data, int index, int size);

        /// <summary>Initializes a new instance of the ChunkDecoder class.</summary>
        /// <param name="chunkId">Chunk id to detect.</param>
        /// <param name="dataTypeSizes">Dictionary containing chunktype->size resolution.</param>
        /// <param name="checksumCalculation">Handle to method calculating checksum.</param>
        /// <param name="maxBufferSize">Size of buffer to use.</param>
        public ChunkDecoder(byte chunkId, Dictionary<byte, ushort?> dataTypeSizes, ChunkDecoder.ChecksumCalculationHandle checksumCalculation, int maxBufferSize)
        {
            // The buffer has a fixed size for the decoder's lifetime. Parsing always starts by
            // searching for the chunk id.
            this.inputBuffer = new byte[maxBufferSize];
            this.chunkId = chunkId;
            this.dataTypeSizes = dataTypeSizes;
            this.checksumCalculation = checksumCalculation;
            this.readState = ReadState.IdSearch;
        }

        /// <summary>Initializes a new instance of the ChunkDecoder class.</summary>
        /// <param name="chunkId">Chunk id to detect.</param>
        /// <param name="dataTypeSizes">Dictionary containing chunktype->size resolution.</param>
        /// <param name="checksumCalculation">Handle to method calculating checksum.</param>
        /// <param name="maxBufferSize">Size of buffer to use.</param>
        /// <param name="sizeInByte">If chunk size is calculated in bytes or words.</param>
        public ChunkDecoder(byte chunkId, Dictionary<byte, ushort?> dataTypeSizes, ChunkDecoder.ChecksumCalculationHandle checksumCalculation, int maxBufferSize, bool sizeInByte)
            : this(chunkId, dataTypeSizes, checksumCalculation, maxBufferSize)
        {
            // When false (the default from the other constructor), the size field in the header
            // counts 16-bit words and is doubled to get bytes.
            this.sizeInByte = sizeInByte;
        }

        /// <summary>
        /// Timing totals in DateTime ticks, added up across calls. Reset does not clear them.
        /// </summary>
        public long seekTime;

        public long typeTime;
        public long sizeTime;
        public long csTime;

        public long rdTime;
        /// <summary>Gets size of buffer in bytes.</summary>
        /// <returns>Size of buffer in bytes.</returns>
        public int GetSize()
        {
            return this.bufferSize;
        }

        /// <summary>Gets maximum size of buffer in bytes.</summary>
        /// <returns>Maximum size of buffer in bytes.</returns>
        public int GetBufferSize()
        {
            return this.inputBuffer.Length;
        }

        /// <summary>Determines if space is available for nBytes.</summary>
        /// <param name="nBytes">Number of bytes to add.</param>
        /// <returns>True if available, else false if overflow.</returns>
        public bool IsAppendSpace(int nBytes)
        {
            if ((this.bufferSize + nBytes) <= this.inputBuffer.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>Appends data to internal buffer and performs overflow correction.</summary>
        /// <param name="data">Input data to append</param>
        /// <returns>True if whole data chunk are returned, false if any data has been trimmed away.</returns>
        public bool AppendData(byte[] data)
        {
            return this.AppendData(data, 0, data.Length);
        }

        /// <summary>Appends data to internal buffer and performs overflow correction.</summary>
        /// <param name="data">Input data to append.</param>
        /// <param name="start">Start index for data.</param>
        /// <param name="nBytes">Number of bytes to append.</param>
        /// <returns>True if whole data chunk are returned, false if any data has been trimmed away.</returns>
        public bool AppendData(byte[] data, int start, int nBytes)
        {
            // Only nBytes is compared with the array length; start is not included. When it fails,
            // nothing is appended and the parse state is kept.
            if (data.Length < nBytes)
            {
                return false;
            }

            // Nothing is discarded here, so any partly parsed chunk keeps its state and parsing
            // resumes where it stopped.
            if ((this.bufferSize + nBytes) <= this.inputBuffer.Length)
            {
                // no overflow
                Array.Copy(data, start, this.inputBuffer, this.bufferSize, nBytes);
                this.bufferSize += nBytes;
                return true;
            }

            // overflow
            if (nBytes <= this.inputBuffer.Length)
            {
                // Oldest bytes are dropped to make room. For example, buffer length 100,
                // bufferSize 80, nBytes 30: trim 10, keep the newest 70 at the front, then append
                // 30 for a full buffer.
                int trim = (this.bufferSize + nBytes) - this.inputBuffer.Length;
                int toRemain = this.bufferSize - trim;

                // memmove can perform overlapping copy
                Array.Copy(this.inputBuffer, trim, this.inputBuffer, 0, toRemain);
                this.bufferSize -= trim;
                Array.Copy(data, start, this.inputBuffer, this.bufferSize, nBytes);
                this.bufferSize += nBytes;

                // invalidate previous state as contents has changed
                this.readState = ReadState.IdSearch;
                return false;
            }

            // data needs to be trimmed
            Array.Copy(data, start + nBytes - this.inputBuffer.Length, this.inputBuffer, 0, this.inputBuffer.Length);
            this.bufferSize = this.inputBuffer.Length;

            // invalidate previous state as contents has changed
            this.readState = ReadState.IdSearch;
            return false;
        }

        /// <summary>Resets internal buffer.</summary>
        public void Reset()
        {
            this.bufferSize = 0;
            this.readState = ReadState.IdSearch;
            // Skipped bytes gathered so far are discarded without being reported.
            this.skippedBuffer = null;
        }

        /// <summary>Gets next message from internal buffer if it is available.</summary>
        /// <param name="chunkData">Next chunk found. This will be null if no whole chunk was found.</param>
        /// <param name="skippedData">Data that has been skipped since last valid chunk or start of search. This should usually be null except when on remote resyncronizing.</param>
        /// <param name="remains">Receives the chunk decoder buffer. That is used after GetNextChunk until remainCount. Then next call of GetNextChunk should be used instead of using remains.
        /// Note that this is only used when stream has ended to be used with continously streams like logdef stream messages.</param>
        /// <param name="remainCount">Count of bytes in remains still to be used. Then next call of GetNextChunk should be used instead of using remains.
        /// Note that this is only used when stream has ended to be used with continously streams like logdef stream messages.</param>
        /// <returns>Chunk type or null if no chunk was found.</returns>
        public byte? GetNextChunk(out byte[] chunkData, out byte[] skippedData, out byte[] remains, out int remainCount)
        {
            byte? res = this.GetNextChunk(out chunkData, out skippedData);

            // This is the internal buffer itself, not a copy. Only the first remainCount bytes are
            // meaningful, and the contents change on the next append or decode.
            remains = inputBuffer;
            remainCount = bufferSize;

            return res;
        }

        /// <summary>Gets next message from internal buffer if it is available.</summary>
        /// <param name="chunkData">Next chunk found. This will be null if no whole chunk was found.</param>
        /// <param name="skippedData">Data that has been skipped since last valid chunk or start of search. This should usually be null except when on remote resyncronizing.</param>
        /// <param name="remains">Receives the chunk decoder buffer. That is used after GetNextChunk until remainCount. Then next call of GetNextChunk should be used instead of using remains.
        /// Note that this is only used when stream has ended to be used with continously streams like logdef stream messages.</param>
        /// <param name="remainCount">Count of bytes in remains still to be used. Then next call of GetNextChunk should be used instead of using remains.
        /// Note that this is only used when stream has ended to be used with continously streams like logdef stream messages.</param>
        /// <returns>Chunk type or null if no chunk was found.</returns>
        public byte? GetNextChunkLast(out byte[] chunkData, out byte[] skippedData, out byte[] remains, out int remainCount)
        {
            // At stream end, a partly parsed chunk can never complete. Its id byte goes to the
            // skipped data so the search restarts one byte later.
            if (this.readState != ReadState.IdSearch)
            {
                this.RemoveData(1);
                this.readState = ReadState.IdSearch;
            }

            byte? res = this.GetNextChunk(out chunkData, out skippedData);

            remains = inputBuffer;
            remainCount = bufferSize;

            return res;
        }

        /// <summary>Gets next message from internal buffer if it is available.</summary>
        /// <param name="chunkData">Next chunk found. This will be null if no whole chunk was found.</param>
        /// <param name="skippedData">Data that has been skipped since last valid chunk or start of search. This should usually be null except when on remote resyncronizing.</param>
        /// <returns>Chunk type or null if no chunk was found.</returns>
        public byte? GetNextChunk(out byte[] chunkData, out byte[] skippedData)
        {
            long time = 0;
            // The loop returns only when a chunk is found or more data is needed. Every other pass
            // either advances the state or removes at least one byte, so it terminates.
            while (true)
            {
                switch (this.readState)
                {
                    case ReadState.IdSearch:
                        time = DateTime.Now.Ticks;
                        // find first start of chunk id
                        int offsetOfFoundId = Array.IndexOf(this.inputBuffer, this.chunkId, 0, this.bufferSize);
                        if (offsetOfFoundId == -1)
                        {
                            // no start of chunk id in new data - trim off buffer
                            this.RemoveData(this.bufferSize);

                            this.readState = ReadState.IdSearch;
                            // The caller takes everything dropped since the last return, and the
                            // field is cleared so nothing is reported twice.
                            skippedData = this.skippedBuffer;
                            this.skippedBuffer = null;
                            chunkData = null;
                            this.seekTime += DateTime.Now.Ticks - time;
                            return null;
                        }
                        else
                        {
                            // start of chunk id in new data
                            if (offsetOfFoundId != 0)
                            {
                                // found data not at start of buffer - remove data before id
                                this.RemoveData(offsetOfFoundId);
                                this.readState = ReadState.TypeSearch;
                            }
                            else
                            {
                                // we found id in correct place. keep it and go on to type extract
                                this.readState = ReadState.TypeSearch;
                            }
                        }

                        this.seekTime += DateTime.Now.Ticks - time;
                        break;
                    case ReadState.TypeSearch:
                        time = DateTime.Now.Ticks;

                        // startbyte always 1+1 bytes
                        if (this.bufferSize < 2)
                        {
                            // to short - don't flush start of chunk
                            skippedData = this.skippedBuffer;
                            this.skippedBuffer = null;
                            chunkData = null;
                            this.typeTime += DateTime.Now.Ticks - time;
                            return null;
                        }

                        this.chunkType = (this.inputBuffer)[1];

                        if (this.dataTypeSizes.ContainsKey(this.chunkType))
                        {
                            this.readState = ReadState.SizeSearch;
                        }
                        else
                        {
                            // An unknown type drops only the id byte, so the next byte, which may
                            // itself be an id, is searched again.
                            this.RemoveData(1);
                            this.readState = ReadState.IdSearch;
                        }

                        this.typeTime += DateTime.Now.Ticks - time;
                        break;
                    case ReadState.SizeSearch:
                        time = DateTime.Now.Ticks;

                        // known type extract size of chunk
                        ushort? knownSize = this.dataTypeSizes[this.chunkType];
                        if (knownSize == null)
                        {
                            // id, chunk type and size bytes always 1+1+2 byte in size
                            if (this.bufferSize < 4)
                            {
                                // to short - don't flush start of chunk
                                skippedData = this.skippedBuffer;
                                this.skippedBuffer = null;
                                chunkData = null;
                                this.sizeTime += DateTime.Now.Ticks - time;
                                return null;
                            }

                            // Little-endian: low byte at index 2, high at index 3. For example,
                            // 0x10 and 0x01 give 0x0110 = 272, or 544 bytes when sizes are in
                            // words. The cast keeps only the low 16 bits.
                            this.chunkSize = (ushort)(((this.inputBuffer)[3] << 8) + ((this.inputBuffer)[2] & 0xFF));
                            if (!this.sizeInByte)
                            {
                                this.chunkSize = (ushort)(this.chunkSize * 2);
                            }

                            // validate chunk size to prevent invalid buffer access
                            if (this.chunkSize > 2048)
                            {
                                log.DebugFormat("Invalid chunk size for id (0x{0}) and type (0x{1}) found : {2} bytes.",
                                    this.chunkId.ToString("X2"),
                                    this.chunkType.ToString("X2"),
                                    this.chunkSize);
                                this.RemoveData(1);
                                this.readState = ReadState.IdSearch;
                            }
                            else if (this.chunkSize > this.inputBuffer.Length)
                            {
                                // this should really not happen with limit check above. Left for now for compative reasons
                                this.RemoveData(1);
                                this.readState = ReadState.IdSearch;
                            }
                            else if (this.chunkSize < 4)
                            {
                                // A size below 4 cannot cover the 4-byte header already read, and
                                // the checksum reads at chunkSize-2 and chunkSize-1 would fall
                                // before or inside it.
                                this.RemoveData(1);
                                this.readState = ReadState.IdSearch;
                            }
                            else
                            {
                                this.readState = ReadState.EndSearch;
                            }
                        }
                        else
                        {
                            // predefined chunk size - just move on
                            this.chunkSize = this.dataTypeSizes[this.chunkType] ?? 0; // just to avoid warning
                            this.readState = ReadState.EndSearch;
                        }

                        this.sizeTime += DateTime.Now.Ticks - time;
                        break;
                    case ReadState.EndSearch:
                        time = DateTime.Now.Ticks;
                        // pull out chunk data from internal buffer if available
                        if (this.bufferSize < this.chunkSize)
                        {
                            // not whole chunk in data - return and wait for more data
                            skippedData = this.skippedBuffer;
                            this.skippedBuffer = null;
                            chunkData = null;

                            this.csTime += DateTime.Now.Ticks - time;
                            return null;
                        }

                        // calc readChecksum - word starts in lower byte
                        ushort readChecksum = (ushort)(((this.inputBuffer)[this.chunkSize - 1] << 8) + ((this.inputBuffer)[this.chunkSize - 2] & 0xFF));

                        // calculate checksum of chunk data - don't use checksum at end of chunk
                        ushort? calcChecksum = this.checksumCalculation(this.inputBuffer, 0, this.chunkSize - 2);
                        if (calcChecksum == null)
                        {
                            // checksum usage depends on chunk type and will be null if checksum is not calculated.
                            // this would lead to end of search - so we trim off one start of chunk id and search again
                            this.RemoveData(1);
                            this.readState = ReadState.IdSearch;
                            csTime += DateTime.Now.Ticks - time;
                        }
                        else if (readChecksum == calcChecksum)
                        {
                            // checksum correct - move on
                            chunkData = new byte[this.chunkSize];
                            Array.Copy(this.inputBuffer, chunkData, chunkData.Length);

                            // The accepted chunk is not counted as skipped. skippedData returned
                            // with it holds only the bytes dropped before it.
                            this.RemoveData(this.chunkSize, false);
                            skippedData = this.skippedBuffer;
                            this.skippedBuffer = null;
                            this.readState = ReadState.IdSearch;
                            this.csTime += DateTime.Now.Ticks - time;
                            return this.chunkType;
                        }
                        else
                        {
                            // checksum incorrect - trim off one start of chunk and search again
                            this.csTime += DateTime.Now.Ticks - time;
                            log.DebugFormat("Invalid checksum for chunk id (0x{0}) and type 0x{1} with length {2}: (read)0x{3} !=0x{4}(calc)",
                                this.chunkId.ToString("X2"),
                                this.chunkType.ToString("X2"),
                                this.chunkSize,
                                readChecksum.ToString("X4"),
                                calcChecksum.Value.ToString("X4"));
                            // Only one byte is dropped, so a valid chunk starting inside the
                            // rejected span can still be found.
                            this.RemoveData(1);
                            this.readState = ReadState.IdSearch;
                        }

                        break;
                }
            }
        }

        /// <summary>Removes nbytes from inputbuffer with skipped data retained.</summary>
        /// <param name="nbytes">Number of bytes to remove and add to skipped buffer</param>
        private void RemoveData(int nbytes)
        {
            this.RemoveData(nbytes, true);
        }

        /// <summary>Removes nbytes from inputbuffer.</summary>
        /// <param name="nbytes">Number of bytes to remove</param>
        /// <param name="appendToSkipped">If trimmed data should be appended to skipped buffer</param>
        private void RemoveData(int nbytes, bool appendToSkipped)
        {
            // nbytes must not exceed bufferSize. The skipped buffer grows by reallocating and
            // copying, so long resyncs copy repeatedly.
            long time = DateTime.Now.Ticks;

            // update skippedBuffer
            if (appendToSkipped)
            {
                if (this.skippedBuffer == null)
                {
                    this.skippedBuffer = new byte[nbytes];
                    Array.Copy(this.inputBuffer, 0, this.skippedBuffer, 0, nbytes);
                }
                else
                {
                    byte[] temp = new byte[this.skippedBuffer.Length + nbytes];
                    Array.Copy(this.skippedBuffer, 0, temp, 0, this.skippedBuffer.Length);
                    Array.Copy(this.inputBuffer, 0, temp, this.skippedBuffer.Length, nbytes);
                    this.skippedBuffer = temp;
                }
            }

            // Remaining bytes are shifted to the front so a candidate chunk always starts at index
            // 0. The fixed header offsets depend on this.
            Array.Copy(this.inputBuffer, nbytes, this.inputBuffer, 0, this.bufferSize - nbytes);
            this.bufferSize -= nbytes;

            this.rdTime += DateTime.Now.Ticks - time;
        }

        /// <summary>
        /// Parsing stages in order: id, type, size, then the whole chunk with its checksum.
        /// </summary>
        private enum ReadState
        {
            IdSearch,
            TypeSearch,
            SizeSearch,
            EndSearch
        }
    }
}
