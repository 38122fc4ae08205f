/*
 * Static factory methods that assemble the AD2CP reading pipeline. BuildDefaultReader fills a
 * dictionary that maps each supported block type of the AD2CP, Eco, LCADCP and AWAC families to a
 * meta definition, then wraps it in an AD2CPBlockReader with the given buffer limit. The other
 * methods build a fresh reader on each call and wrap it in a file- or stream-backed block
 * enumerable. The DataEnumerable variants also pair that enumerable with a new AD2CPBlockDecoder,
 * so callers get decoded data instead of raw blocks. Every method takes the same optional buffer
 * size, which defaults to 524,288.
 */
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Block;
using Calsatra.Core.Data.AD2CP.Block;
using Calsatra.Core.Data.BlockDecoder;
using Calsatra.Core.Data.AD2CP.BlockDecoder;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP
{
    /// <summary>
    /// Provides the functionality to instantiate the different types of Builder classes
    /// </summary>
    public class Builder
    {
        /// <summary>
        /// 1024 * 512 = 524,288, the same figure the two raw echo sounder definitions below use;
        /// every factory method falls back to it when no buffer limit is given.
        /// </summary>
        private const int Defaultbuffersize = 1024 * 512;

        /// <summary>
        /// Builds an block reader with the default definition of AD2CP metas
        /// </summary>
        /// <returns>AD2CPTransformer class associated with the default AD2CP structure</returns>
        public static AD2CPBlockReader BuildDefaultReader(int maxBufferSize = Defaultbuffersize)
        {
            // Lists every block type the default reader recognises. Most entries use the
            // two-argument form with 0xFFFF. The string, Base64 string, raw altimeter and spectrum
            // types add null, 2 and false, and the raw echo sounder types use 1024*512 with a
            // trailing 4. To let the default reader handle a new block type, add an entry here.
            var definitions = new BlockDataMetaDefinitionDictionary
            {
                {DataBlockTypes.Ad2cpAverageV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpInterleavedBeam5AverageV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpBurstV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpInterleavedBeam5BurstV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpString, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.Ad2cpB64String, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.Ad2cpAltimeterV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpAverageAltimeterRaw, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.Ad2cpBurstAltimeterRaw, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.Ad2cpBottomTrackV1, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpBottomTrackV9, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpDvlBottomTrackV1, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpDvlWaterTrackV1, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpEchoSounderV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpEchoSounderRaw, new BlockDataMetaDefinition(null, 1024*512, null, 4)},
                {DataBlockTypes.Ad2cpEchoSounderRawTx, new BlockDataMetaDefinition(null, 1024*512, null, 4)},
                {DataBlockTypes.Ad2cpWave, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpNavigation, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpGnss, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpAutoAverageV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpAutoBurstV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.Ad2cpSpectrum, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.EcoBurstV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.EcoAverageV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.EcoAutoBurstV5, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.EcoAutoAverageV5, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.EcoNavigation, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.EcoGnss, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.EcoString, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.LcadcpAverageV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.LcadcpAverageV7, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.LcadcpWave, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.LcadcpBurstV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.LcadcpString, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.AwacAverageV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.AwacAverageV7, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.AwacWave, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.AwacBurstV3, new BlockDataMetaDefinition(null, 0xFFFF)},
                {DataBlockTypes.AwacString, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)},
                {DataBlockTypes.AwacB64String, new BlockDataMetaDefinition(null, 0xFFFF, null, 2, false)}
            };

            // Each call builds a new dictionary, so readers returned by separate calls never share
            // their definitions.
            return new AD2CPBlockReader(definitions, maxBufferSize);
        }

        /// <summary>
        /// Yields raw, undecoded blocks read from the named file, using a reader built for this
        /// call.
        /// </summary>
        public static BlockEnumerable BlockEnumerableFromFile(string fileName, int maxBufferSize = Defaultbuffersize)
            => new FileSourceBlockEnumerable(BuildDefaultReader(maxBufferSize), fileName);

        /// <summary>
        /// Pairs file-backed block enumeration with a new AD2CPBlockDecoder, so enumerating the
        /// result produces decoded data rather than raw blocks.
        /// </summary>
        public static DataEnumerable DataEnumerableFromFile(string fileName, int maxBufferSize = Defaultbuffersize)
            => new DataEnumerable(new FileSourceBlockEnumerable(BuildDefaultReader(maxBufferSize), fileName), new AD2CPBlockDecoder());

        /// <summary>
        /// Works like the file variant but reads blocks from the stream it is given.
        /// </summary>
        public static DataEnumerable DataEnumerableFrom(Stream stream, int maxBufferSize = Defaultbuffersize)
            => new DataEnumerable(new StreamSourceBlockEnumerable(BuildDefaultReader(maxBufferSize), stream), new AD2CPBlockDecoder());

        /// <summary>
        /// Builds a file-backed reader and pairs it with a new AD2CPBlockDecoder.
        /// </summary>
        public static DataEnumerable DataEnumerableFromFile(string fileName, IInstrumentConfiguration ic, int maxBufferSize = Defaultbuffersize)
            => new DataEnumerable(new FileSourceBlockEnumerable(BuildDefaultReader(maxBufferSize), fileName), new AD2CPBlockDecoder());
    }
}
