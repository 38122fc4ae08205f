using Calsatra.Core.Common.Chunk;
using System.Linq;

// There is a 2 byte CRC included in chunk received from Paradopp for verification that the chunk received is correct.
// The instrument always include the chunk id, the chunk size and CRC when ans instrument responds on a command
// o it is not included in the chunk meta values og SampleSize, Size and definiteSize.
namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Maps each pd chunk id to the ChunkMeta used to read that chunk. Ids are written in decimal
    /// except 0x80, which is 128. Add each id only once.
    /// </summary>
    public class PdMetaDataDictionary : MetaDataDefines
    {
        /// <summary>
        /// This is the only instance, because the constructor is private; every id is registered
        /// when the type is first used.
        /// </summary>
        public static readonly PdMetaDataDictionary Instance = new PdMetaDataDictionary();

        private PdMetaDataDictionary()
        {
            // Add together with command to request CommandBurst - pd16
            // Return samples with maxsize 512 bytes
            innerDictionary.Add(0, new ChunkMeta(512, null, null, 0x02)); // pd0

            // Allwell - AWAC only.
            innerDictionary.Add(4, new ChunkMeta(224, null, null, 0x02)); // pd4
            // A number as the first argument is a fixed size for that id; a null there leaves the
            // size to the other arguments.
            innerDictionary.Add(5, new ChunkMeta(48, null, null, 0x02)); // pd5

            // Burstdata
            innerDictionary.Add(1, new ChunkMeta(null, null, null, 0x02, true)); // pd1

            // Header
            innerDictionary.Add(6, new ChunkMeta(null, null, null, 0x02)); // pd6
            // pd18 version 1 uses fixed WaveMeasurementSetup
            innerDictionary.Add(18, new ChunkMeta(null, null, null, 0x02, true)); // pd18
            innerDictionary.Add(16, new ChunkMeta(24, null, null, 0x02)); // pd16
            innerDictionary.Add(17, new ChunkMeta(null, null, null, 0x02, true)); // pd17
            // pd33 version 1/version2
            innerDictionary.Add(33, new ChunkMeta(null, null, null, 0x02, true)); // pd33
            innerDictionary.Add(43, new ChunkMeta(null, null, null, 0x02, true)); // pd43
            innerDictionary.Add(44, new ChunkMeta(null, null, null, 0x02, true)); // pd44
            innerDictionary.Add(106, new ChunkMeta(null, null, null, 0x02, true)); // pd106 PDApplicationState
            innerDictionary.Add(32, new ChunkMeta(null, null, null, 0x02, true)); // pd32 This is internal storage only id=27+versionsize1=4+datasize13=1
            // Diagnostics
            innerDictionary.Add(49, new ChunkMeta(null, null, null, 0x02, true)); // pd49
            innerDictionary.Add(48, new ChunkMeta(null, null, null, 0x02)); // pd48
            // Alive and WaveAlive
            innerDictionary.Add(96, new ChunkMeta(null, null, null, 0x02, true)); // pd96
            innerDictionary.Add(97, new ChunkMeta(null, null, null, 0x02, true)); // pd97
            innerDictionary.Add(98, new ChunkMeta(null, null, null, 0x02, true)); // pd98
            innerDictionary.Add(99, new ChunkMeta(null, null, null, 0x02, true)); // pd99

            // Sensor data
            innerDictionary.Add(80, new ChunkMeta(null, null, null, 0x02)); // pd80
            // Additional information from Pacific when firmware 0x04 - 0x08
            innerDictionary.Add(2, new ChunkMeta(null, null, null, 0x02)); // pd2
                                                                           // pd81 WaveProcessingData version 1
                                                                           // A fourier coefficient chunk is wavedatasize*directions*4+pd81 size + checksum
            innerDictionary.Add(81, new ChunkMeta(null, null, (byte[] sizeData) =>
            {
                // The two low bits of the first size byte give 1 to 4 directions.
                var numberDirections = (sizeData[0] & 0x3) + 1;
                // Bits 2 to 4 give 1 to 8 for waveDataSize. Higher bits are ignored.
                var waveDataSize = ((sizeData[0] >> 2) & 0x7) + 1;
                // Example: 0x0B gives 4 directions and waveDataSize 3, so 4*4*3+6 = 54. The
                // smallest result is 10 and the largest is 134.
                int instrumentChunkSize = 4 * numberDirections * waveDataSize + 3 * 2;
                // The largest result, 134, fits in a ushort, so the cast never wraps.
                return (ushort)instrumentChunkSize;
            }, 1, false)); // pd81

            // Add together with command to request ProcessingSetup
            // 4 structures 14 bytes version 20 bytes version 23/26 bytes version
            // Temporarily just set the size to enough bytes for 4 structures
            // of version 26 from firmware 4.04
            innerDictionary.Add(7, new ChunkMeta(null, 5000, null, 0x02)); // pd7
            // 0x80 is id 128, which matches the pd128 label.
            innerDictionary.Add(0x80, new ChunkMeta(null, null, null, 0x02, true)); // pd128

            // Sensor data
            innerDictionary.Add(66, new ChunkMeta(null, null, null, 0x02)); // pd66
            innerDictionary.Add(42, new ChunkMeta(null, null, null, 0x02, true)); // pd42
            innerDictionary.Add(36, new ChunkMeta(null, null, null, 0x02, true)); // pd36
            innerDictionary.Add(64, new ChunkMeta(null, null, null, 0x02, true)); // pd64 WaveAlive
            innerDictionary.Add(65, new ChunkMeta(null, null, null, 0x02, true)); // pd65 WaveAlive
        }
    }
}
