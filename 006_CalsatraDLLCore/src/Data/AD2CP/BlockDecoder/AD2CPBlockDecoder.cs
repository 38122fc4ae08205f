/*
 * Turns one DataBlock into zero or one BaseData record. The block type selects a static
 * deserializer, which fills a freshly constructed data object. CanDeserialize is the gate that
 * tells a caller whether this decoder handles a type, and Deserialize does the work. Each failure
 * to decode is caught, logged at debug level and ends the sequence empty. Ad2cp and Eco navigation
 * blocks are accepted by CanDeserialize, but their branch yields nothing and logs nothing.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.BlockDecoder;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.BlockDecoder
{
    /// <summary>
    /// Holds no per-instance state; the only field is the static logger, so one instance can serve
    /// any number of blocks.
    /// </summary>
    public class AD2CPBlockDecoder : IDataBlockDecoder
    {
        /// <summary>
        /// Shared by all instances and written only at debug level, for failed deserializations and
        /// for block types with no branch.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger( typeof(AD2CPBlockDecoder));

        #region Public Methods

        /// <summary>
        ///     Checks if the decoder can deserialize the block passed
        /// </summary>
        /// <param name="type">Type of the block received. Could be any other block type than AD2CP</param>
        /// <returns></returns>
        public bool CanDeserialize(DataBlockType type)
        {
            // Returns true if Equals matches any listed type or if IsAd2cpB64String accepts the
            // type, and false otherwise. Deserialize keeps its own branch table, so a type added
            // here only produces data if a matching branch is added there too.
            if (type.Equals(DataBlockTypes.Ad2cpBurstV3) || type.Equals(DataBlockTypes.Ad2cpAutoBurstV3) || type.Equals((DataBlockTypes.Ad2cpInterleavedBeam5BurstV3)) ||
                type.Equals(DataBlockTypes.Ad2cpAverageV3) || type.Equals(DataBlockTypes.Ad2cpAutoAverageV3) || type.Equals(DataBlockTypes.Ad2cpInterleavedBeam5AverageV3) || type.Equals(DataBlockTypes.Ad2cpSpectrum) ||
                type.Equals(DataBlockTypes.Ad2cpBottomTrackV1) || type.Equals(DataBlockTypes.Ad2cpBottomTrackV9) || type.Equals(DataBlockTypes.Ad2cpBurstAltimeterRaw) || (type.Equals(DataBlockTypes.Ad2cpDvlBottomTrackV1)) ||
                type.Equals(DataBlockTypes.Ad2cpDvlWaterTrackV1) ||
                type.Equals(DataBlockTypes.Ad2cpEchoSounderV3) || type.Equals(DataBlockTypes.Ad2cpAltimeterV3) ||
                type.Equals(DataBlockTypes.Ad2cpAverageAltimeterRaw) || type.Equals(DataBlockTypes.Ad2cpEchoSounderRawTx) || type.Equals(DataBlockTypes.Ad2cpEchoSounderRaw) ||
                type.Equals(DataBlockTypes.Ad2cpWave) || type.Equals(DataBlockTypes.Ad2cpNavigation) || DataBlockTypes.IsAd2cpB64String(type) || type.Equals(DataBlockTypes.Ad2cpString) || type.Equals(DataBlockTypes.Ad2cpGnss) ||
                type.Equals(DataBlockTypes.EcoString) ||
                type.Equals(DataBlockTypes.EcoBurstV3) || type.Equals(DataBlockTypes.EcoAutoBurstV5) || type.Equals(DataBlockTypes.EcoAverageV3) || type.Equals(DataBlockTypes.EcoAutoAverageV5) || type.Equals(DataBlockTypes.EcoNavigation) || type.Equals(DataBlockTypes.EcoGnss)||
                type.Equals(DataBlockTypes.AwacAverageV3) || type.Equals(DataBlockTypes.AwacBurstV3) || type.Equals(DataBlockTypes.AwacString) || type.Equals(DataBlockTypes.AwacB64String) || type.Equals(DataBlockTypes.LcadcpAverageV3) ||
                type.Equals(DataBlockTypes.LcadcpAverageV7) || type.Equals(DataBlockTypes.AwacAverageV7))
                return true;

            return false;
        }

        /// <summary>
        ///     Decodes the AD2CP block passed to DataElements. The Datelements are deserialized from the block and send to the
        ///     Aggregator to check if there is any data ready to be aggregated. If data is ready, it is passed to the Aggregator
        ///     else the data is stored in cache waiting for further data.
        /// </summary>
        /// <param name="block"></param>
        public IEnumerable<BaseData> Deserialize(DataBlock block)
        {
            // Because the method is an iterator, this call and all decoding run only when the
            // caller starts enumerating, not when Deserialize is called. Detach runs for every
            // block, including types that end in the final else.
            block.Detach();
            // Declared outside the try blocks because C# forbids yield return inside a try that
            // has a catch clause. Each branch assigns d inside try and yields it afterwards.
            BaseData d;
            if (block.Type.Equals(DataBlockTypes.Ad2cpString) || block.Type.Equals(DataBlockTypes.EcoString))
            {
                try
                {
                    // String blocks are tested first; the Ad2cp and Eco string types share one
                    // string deserializer.
                    d = StringRecord.DeSerialize(new StringDataRecord(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    // Any exception ends the sequence with no elements, so a malformed block gives
                    // an empty result instead of throwing to the caller. Only the type and message
                    // are kept, at debug level.
                    yield break;
                }
                yield return d;
            }
            else if (DataBlockTypes.IsAd2cpB64String(block.Type))
            {
                try
                {
                    // This branch is chosen by a predicate rather than Equals, so every type the
                    // predicate accepts lands here, ahead of the burst and average branches.
                    d = B64StringRecord.DeSerialize(new B64StringDataRecord(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpBurstV3) || block.Type.Equals(DataBlockTypes.EcoBurstV3) ||
                block.Type.Equals(DataBlockTypes.AwacBurstV3) || block.Type.Equals(DataBlockTypes.Ad2cpAutoBurstV3) ||
                block.Type.Equals(DataBlockTypes.Ad2cpInterleavedBeam5BurstV3))
            {
                try
                {
                    // The burst V3 layout serves five block types here: Ad2cp burst, auto burst,
                    // interleaved beam 5 burst, and the Eco and Awac bursts.
                    d = Burst.DeSerializeV3(new BurstData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.EcoAutoBurstV5))
            {
                try
                {
                    // The Eco auto burst type is the only one on the V5 burst layout; the result
                    // is still a BurstData.
                    d = Burst.DeSerializeV5(new BurstData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpAverageV3) || block.Type.Equals(DataBlockTypes.AwacAverageV3) || block.Type.Equals(DataBlockTypes.LcadcpAverageV3) ||
                block.Type.Equals(DataBlockTypes.EcoAverageV3) || block.Type.Equals(DataBlockTypes.Ad2cpAutoAverageV3) ||
                block.Type.Equals(DataBlockTypes.Ad2cpInterleavedBeam5AverageV3) ||
                block.Type.Equals(DataBlockTypes.Ad2cpSpectrum))
            {
                try
                {
                    // Average V3 covers seven types, including the spectrum block, and every one
                    // of them is written into an AvgData.
                    d = Average.DeSerializeV3(new AvgData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.LcadcpAverageV7) || block.Type.Equals(DataBlockTypes.AwacAverageV7))
            {
                try
                {
                    // The V7 average layout is used only by the Lcadcp and Awac V7 types.
                    d = Average.DeSerializeV7(new AvgData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.EcoAutoAverageV5))
            {
                try
                {
                    // The Eco auto average type is the only one decoded with the V5 average
                    // layout.
                    d = Average.DeSerializeV5(new AvgData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpBottomTrackV1))
            {
                try
                {
                    // Bottom track V1 and V9 go through separate deserializers but fill the same
                    // BottomTrackData type.
                    d = BottomTrack.DeSerializeV1(new BottomTrackData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpBottomTrackV9))
            {
                try
                {
                    d = BottomTrack.DeSerializeV9(new BottomTrackData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpBurstAltimeterRaw))
            {
                try
                {
                    // The raw altimeter burst block reuses the burst V3 deserializer instead of a
                    // dedicated one.
                    d = Burst.DeSerializeV3(new BurstData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpDvlBottomTrackV1) || block.Type.Equals(DataBlockTypes.Ad2cpDvlWaterTrackV1))
            {
                try
                {
                    // DVL bottom-track and water-track blocks share one deserializer, and both
                    // produce BottomTrackData.
                    d = BottomTrack.DeSerializeDVL(new BottomTrackData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpEchoSounderV3))
            {
                try
                {
                    // Echo sounder V3 is decoded with the burst V3 layout, as is the altimeter V3
                    // branch that follows.
                    d = Burst.DeSerializeV3(new BurstData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpAltimeterV3))
            {
                try
                {
                    d = Burst.DeSerializeV3(new BurstData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpAverageAltimeterRaw))
            {
                try
                {
                    // The raw altimeter average block reuses the average V3 deserializer, matching
                    // how the raw altimeter burst case reuses burst V3.
                    d = Average.DeSerializeV3(new AvgData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpEchoSounderRawTx) || block.Type.Equals(DataBlockTypes.Ad2cpEchoSounderRaw))
            {
                try
                {
                    // Both raw echo sounder types, with and without Tx, are decoded by
                    // RawEchoSounder V1.
                    d = RawEchoSounder.DeSerializeV1(new RawEchoSounderData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpNavigation) || block.Type.Equals(DataBlockTypes.EcoNavigation))
            {
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpGnss) || block.Type.Equals(DataBlockTypes.EcoGnss))
            {
                try
                {
                    // Ad2cp and Eco GNSS blocks share the GNSS V1 deserializer.
                    d = Gnss.DeSerializeV1(new GnssData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            }
            else if (block.Type.Equals(DataBlockTypes.Ad2cpWave))
            {
                try
                {
                    // Processed wave blocks are the last handled type; any type that no branch
                    // matches falls through to the else below.
                    d = ProcessedWave.DeSerializeV1(new ProcessedWaveData(), block);
                }
                catch (Exception e)
                {
                    Log.Debug("Unable to deserialize block: " + block.Type + " - " + e.Message);
                    yield break;
                }
                yield return d;
            } else {
                // An unmatched type produces an empty sequence and a debug log entry, not an
                // exception. From the result alone, a caller cannot tell this case apart from a
                // failed decode.
                Log.Debug("No decoding implementation for Block type:" + block.Type);
            }

        }
        #endregion


    }
}
