/*
 * Builds the objects that read PD files, either as raw blocks or as decoded data.
 * BuildDefaultReader puts one BlockDataMetaDefinition per block id byte into a table and hands
 * that table to PdBlockReader. The file factories each ask it for a reader and wrap that reader in
 * a FileSourceBlockEnumerable over the named file. DataEnumerableFromFile then pairs this block
 * source with a PdBlockDecoder, so callers get decoded data instead of raw blocks.
 */
using Calsatra.Core.Common;
using Calsatra.Core.Data.Block;
using Calsatra.Core.Data.BlockDecoder;
using Calsatra.Core.Data.Pd.BlockDecoder;
using Calsatra.Core.Data.Pd.Block;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd
{
    public class Builder
    {
        /// <summary>
        /// Each call creates a new table and a new reader, so enumerables built from separate calls
        /// never share reader state.
        /// </summary>
        public static PdBlockReader BuildDefaultReader()
        {
            // Keys are IdDef members cast to byte, which matches the single id byte the table is
            // indexed by. Three entries get an explicit number. The rest get a variableheadersize
            // flag, which is true for all of them except AWACWave.
            var blockTypes = new BlockDataMetaDefinitionDictionary
            {
                { (byte)IdDef.BatteryData, new BlockDataMetaDefinition(512)},
                { (byte)IdDef.Undocumented_04, new BlockDataMetaDefinition(224) },
                { (byte)IdDef.PlanarMotionData, new BlockDataMetaDefinition(48) },
                { (byte)IdDef.CurrentData, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.ProcessedEarthCoordinateCurrentData, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.ProcessedCurrentData, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.ProcessedInstrumentCoordinateCurrentData, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.AQDVelocityData, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.AQPProfiler_1Beams, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.AQPProfiler_2Beams, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.AQPProfiler_3Beams, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.AWACWave, new BlockDataMetaDefinition(variableheadersize: false) },
                { (byte)IdDef.AWACProfile, new BlockDataMetaDefinition(variableheadersize:true) },
                { (byte)IdDef.Continental_3Beams, new BlockDataMetaDefinition(variableheadersize:true) },
                { (byte)IdDef.Ad2cpAvg_4Beams, new BlockDataMetaDefinition(variableheadersize: true) },
                { (byte)IdDef.Ad2cpAvg_DF7, new BlockDataMetaDefinition(variableheadersize: true) },
            };

            // The table and the 20480 argument are the only inputs the reader receives here.
            return new PdBlockReader(blockTypes, 20480);
        }

        /// <summary>
        /// Construct a Pd block enumerable object, that can be used to enumerate data blocks from a PD data file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static BlockEnumerable BlockEnumerableFromFile(string fileName)
        {
            var reader = BuildDefaultReader();
            // Same reader setup as the data factories below, but blocks are returned undecoded.
            return new FileSourceBlockEnumerable(reader, fileName, 5120);
        }

        /// <summary>
        /// Construct a data enumerable object, that can be used to enumerate data from a PD data file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DataEnumerable DataEnumerableFromFile(string fileName)
        {
            var reader = BuildDefaultReader();
            var blockSource = new FileSourceBlockEnumerable(reader, fileName, 5120);
            // The decoder turns each block delivered by the file source into data items that
            // DataEnumerable yields.
            var dataDecoder = new PdBlockDecoder();
            return new DataEnumerable(blockSource, dataDecoder);
        }

        /// <summary>
        /// Construct a data enumerable object, that can be used to enumerate data from a PD data file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static DataEnumerable DataEnumerableFromFile(string fileName, IInstrumentConfiguration ic)
        {
            var reader = BuildDefaultReader();
            var blockSource = new FileSourceBlockEnumerable(reader, fileName, 5120);
            var dataDecoder = new PdBlockDecoder();
            return new DataEnumerable(blockSource, dataDecoder);
        }
    }
}
