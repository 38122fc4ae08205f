/*
 * Turns telemetry blocks into sensor, profile and configuration objects. The user, head and
 * hardware config blocks are cached in fields until all three have arrived; the call that
 * completes the set builds an InstrumentConfiguration, takes salinity from it and yields it with
 * the three payloads joined as one raw block. Profile blocks are decoded only once Config exists,
 * using its analog, cell, beam and coordinate settings, so config blocks must come before the data
 * that needs them.
 */
using System;
using System.Collections.Generic;

using Calsatra.Core.Data.BlockDecoder;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Data.Pd.Serializer;

using SensorData = Calsatra.Core.Data.Models.SensorData;
using ProfileData = Calsatra.Core.Data.Models.ProfileData;
using InstrumentConfiguration = Calsatra.Core.Data.Models.InstrumentConfiguration;

namespace Calsatra.Core.Data.Pd.BlockDecoder
{
    /// <summary>
    /// Decodes a data block to an InstrumentData object
    /// </summary>
    public class PdBlockDecoder : IConfigDataBlockDecoder<InstrumentConfiguration>
    {
        /// <summary>
        /// Null until passed in or built from the three config blocks; once set, the
        /// config-building step in Deserialize is skipped.
        /// </summary>
        public InstrumentConfiguration Config { get; set; } // associated config object

        /// <summary>
        /// Payloads kept across Deserialize calls; a repeated config block replaces the earlier
        /// one.
        /// </summary>
        private byte[] userConfig = null;
        private byte[] hardwareConfig = null;
        private byte[] headConfig = null;
        /// <summary>
        /// Passed to the sensor deserializer; stays 0 until a configuration is known.
        /// </summary>
        private float salinity = 0;

        /// <summary>
        /// Position of the last hardware config block, reused as the position of the combined
        /// config block; -1 if none was seen.
        /// </summary>
        private long confBlockPos = -1;

        /// <summary>
        /// Empty constructor, Config object will be generated fromm the intrumen'ts config (after UserHeadHardwareRequest)
        /// </summary>
        public PdBlockDecoder() { }

        /// <summary>
        /// Configured constructor, Config object will be used to configure the amount (and type) of evaluated data.
        /// </summary>
        /// <param name="config">The instrument's configuration.</param>
        public PdBlockDecoder(InstrumentConfiguration config)
        {
            Config = config;
            salinity = config != null ? config.Salinity : 0;
        }

        public bool CanDeserialize(DataBlockType type)
        {
            // Any other main type is rejected before the subtype is examined.
            if (type.MainType != MainType.PcdTel)
                return false;

            // The accepted subtypes match the cases Deserialize handles; any other subtype returns
            // false.
            switch ((PdDataTypes)type.SubType)
            {
                case PdDataTypes.UserConfig:
                case PdDataTypes.HeadConfig:
                case PdDataTypes.HardwareConfig:
                case PdDataTypes.AWACProfile:
                case PdDataTypes.AQPProfiler_3Beams:
                case PdDataTypes.AQPProfiler_2Beams:
                case PdDataTypes.AQPProfiler_1Beams:
                case PdDataTypes.Continental_3Beams:
                case PdDataTypes.HRProfileData:
                case PdDataTypes.Ad2cpAvg_4Beams:
                case PdDataTypes.Ad2cpAvg_DF7:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// An iterator: nothing here runs, including caching config blocks, until the caller
        /// enumerates the result. A profile block yields sensor data then profile data.
        /// </summary>
        public IEnumerable<BaseData> Deserialize(DataBlock block)
        {
            block.Detach();

            PdDataTypes blockType = (PdDataTypes)block.Type.SubType;

            switch (blockType)
            {
                // v1, v2
                case PdDataTypes.UserConfig:
                    userConfig = block.Data;
                    break;

                case PdDataTypes.HardwareConfig:
                    hardwareConfig = block.Data;
                    // Only the hardware block's position is kept, so the combined block takes its
                    // place in the stream.
                    confBlockPos = block.Position;
                    break;

                case PdDataTypes.HeadConfig:
                    headConfig = block.Data;
                    break;

                // v3
                case PdDataTypes.AWACProfile:
                case PdDataTypes.AQPProfiler_3Beams:
                case PdDataTypes.AQPProfiler_2Beams:
                case PdDataTypes.AQPProfiler_1Beams:
                case PdDataTypes.Continental_3Beams:
                case PdDataTypes.HRProfileData:
                case PdDataTypes.Ad2cpAvg_4Beams:
                case PdDataTypes.Ad2cpAvg_DF7:
                    {
                        // data before the configuration cannot be decoded
                        if (Config == null)
                            break;

                        // sensors
                        SensorData s = new SensorData();

                        // Note: Config.EnabledAnalogs is set when UserConfig is read.
                        SensorSerializer.Deserialize(s, block.Data, Config.EnabledAnalogs, salinity);
                        // Both results point at the same source block.
                        s.RawData = block;

                        yield return s;

                        // profile
                        ProfileData p = new ProfileData();

                        // Cell, beam and coordinate settings come from Config, so profile layout
                        // follows the current configuration.
                        ProfileSerializer.Deserialize(p, block.Data, Config.NCells, Config.CoordinateSystem, Config.NBeams);
                        p.RawData = block;

                        yield return p;
                    }
                    break;
            }

            // create config object after UserHeadHardwareRequest
            if ((Config == null) && (userConfig != null) && (headConfig != null) && (hardwareConfig != null))
            {
                var pdConfig = new PdConfig();

                pdConfig.SetHardwareConfig(hardwareConfig);
                pdConfig.SetHeadConfig(headConfig);
                pdConfig.SetUserConfig(userConfig);

                Config = ConvertHelper.ToInstrumentConfiguration(pdConfig);

                // when a salinity value (a config item) is available, set the private member
                // so it can be used for SoundVelocity calculations (when enabled).
                this.salinity = Config.Salinity;

                // Joined in hardware, head, user order; with lengths 48, 224 and 512 the array is
                // 784 bytes, head data starting at 48 and user data at 272.
                byte[] rawData = new byte[hardwareConfig.Length + headConfig.Length + userConfig.Length];

                Array.Copy(hardwareConfig, 0, rawData, 0, hardwareConfig.Length);
                Array.Copy(headConfig, 0, rawData, hardwareConfig.Length, headConfig.Length);
                Array.Copy(userConfig, 0, rawData, hardwareConfig.Length + headConfig.Length, userConfig.Length);

                // Tagged FullConfig so the joined payload is kept on the configuration it
                // produced.
                Config.RawData = new DataBlock(DataBlockTypes.FullConfig, rawData, confBlockPos);
                yield return Config;
            }
        }
    }
}
