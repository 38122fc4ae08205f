/*
 * Flattens AD2CP instrument configuration and average or burst measurement records into named
 * entries for a MATLAB export written with the csmatio types. Each AddConfigData overload turns
 * one configuration object into prefixed entries through AddConf, AddUnit and AddDescription: plan
 * index 0 gets no extra prefix, index 1 gets "Alt_", and higher indices are ignored. The
 * BBPConfiguration overload calls the other overloads, adds the beam-to-XYZ matrices, and then
 * copies every entry of mconf into a single "Config" structure on mObject. AddAD2CPAvgData and
 * AddAD2CPBurstData group records by active configuration and then by data block subtype. For each
 * group they set the shared prefix field before exporting profile, sensor and derived velocity
 * data.
 */
using Common.Logging;
using csmatio.io;
using csmatio.types;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calsatra.SeaConfig.Core.Export
{
    public partial class MatlabExporter : IDisposable, IExporter
    {
        #region Private methods

        #region Config

        /// <summary>
        /// Writes one burst plan's settings as entries whose names start with "Burst_" or
        /// "Alt_Burst_". A null config adds nothing, so callers can pass array slots that are
        /// empty.
        /// </summary>
        void AddConfigData(BurstConfig config, int idx)
        {
            // Just return if no BurstConfig
            if (config == null)
                return;

            // Only plan indices 0 and 1 have a name prefix, so a third or later plan entry is
            // dropped without error.
            if (idx > 1)
                return;

            // The prefix is the whole namespace for the entry names, so index 0 and index 1 never
            // collide. For example, CellSize becomes "Burst_CellSize" for index 0 and
            // "Alt_Burst_CellSize" for index 1.
            string p = (idx == 1) ? "Alt_Burst_" : "Burst_";

            AddConf(p + "Altimeter", config.Altimeter);
            // The start and end entries exist only when the altimeter is on. Code reading the
            // export has to treat "Burst_AltimeterStart" as optional even though "Burst_Altimeter"
            // is always present.
            if (config.Altimeter)
            {
                // Throughout these overloads, measured quantities are cast to double and counts
                // and selectors to ulong. Booleans and strings go to AddConf unchanged, so each
                // entry gets the AddConf overload for its type.
                AddConf(p + "AltimeterStart", (double)config.AltimeterStart);
                AddConf(p + "AltimeterEnd", (double)config.AltimeterEnd);
            }
            AddConf(p + "BlankingDistance", (double)config.BlankingDistance);
            AddConf(p + "CellSize", (double)config.CellSize);
            AddConf(p + "NBeams", (ulong)config.NBeams);
            AddConf(p + "NCells", (ulong)config.NCells);
            AddConf(p + "BeamSelection", (ulong)config.BeamSel);
            AddConf(p + "NSample", (ulong)config.NSamples);
            // The coordinate system is stored as its ToString text rather than as a number.
            AddConf(p + "CoordSystem", config.CoordSystem.ToString());
            AddConf(p + "DataFormat", (ulong)config.DataFormat);
            AddConf(p + "NPings", (ulong)config.NPings);
            AddConf(p + "PowerLevel", (double)config.PowerLevel);
            AddConf(p + "VelocityPrecision", (double)config.VelocityPrecision);
            AddConf(p + "VelocityRange", (double)config.VelocityRange);
            AddConf(p + "SamplingRate", (ulong)config.SamplingRate);
            AddConf(p + "VelocityRangeBeam5", (double)config.VelocityRange5);
            AddConf(p + "RawAltimeter", (ulong)config.RawAltimeterRecording);
            AddConf(p + "HighResolution", config.HighResolution);
            AddConf(p + "HighResolution5", config.HighResolution5);
            AddConf(p + "EchoSounder", config.EchoSounder);
            AddConf(p + "BottomTrack", config.BottomTrack);
            // Units and descriptions are added last with the same prefix and the whole config
            // object, so they apply to the entries written just above.
            AddUnit(p, config);
            AddDescription(p, config);
        }

        /// <summary>
        /// Exports high-resolution burst settings under "BurstHR_" or "Alt_BurstHR_", with the same
        /// null and index rules as the burst overload.
        /// </summary>
        void AddConfigData(BurstHrConfig config, int idx)
        {
            // Just return if null
            if (config == null)
                return;

            if (idx > 1)
                return;

            string p = (idx == 1) ? "Alt_BurstHR_" : "BurstHR_";

            AddConf(p + "BlankingDistance", (double)config.BlankingDistance);
            AddConf(p + "CellSize", (double)config.CellSize);
            AddConf(p + "NCells", (ulong)config.NCells);
            AddConf(p + "PowerLevel", (double)config.PowerLevel);
            AddConf(p + "Processing", (ulong)config.Processing);
            AddConf(p + "Lag", (double)config.Lag);
            AddConf(p + "Lag5", (double)config.Lag5);
            AddConf(p + "SideCorrelators", (ulong)config.SideCorrelators);
            AddUnit(p, config);
            AddDescription(p, config);
        }

        /// <summary>
        /// Exports echo sounder settings for three frequency channels. Each channel's frequency,
        /// power, transmit length, bin count, beam selection and raw recording flag go under names
        /// ending in 1, 2 or 3.
        /// </summary>
        void AddConfigData(EchoSounderConfig config, int idx)
        {
            // Just return if null
            if (config == null)
                return;

            if (idx > 1)
                return;

            string p = (idx == 1) ? "Alt_EchoSounder_" : "EchoSounder_";

            AddConf(p + "BlankingDistance", (double)config.BlankingDistance);
            AddConf(p + "CellSize", (double)config.CellSize);
            AddConf(p + "NCells", (ulong)config.NCells);

            // The source properties (PowerLevelFreqN, XmitFreqN, NBinFreqN) have different names
            // from the exported entries (TransmitPowerN, TransmitLengthN, NBinsN). Renaming either
            // side changes what MATLAB users see.
            AddConf(p + "Frequency1", (ulong)config.Frequency1);
            AddConf(p + "TransmitPower1", (double)config.PowerLevelFreq1);
            AddConf(p + "TransmitLength1", (double)config.XmitFreq1);
            AddConf(p + "NBins1", (ulong)config.NBinFreq1);
            AddConf(p + "ChannelBeamSel1", (ulong)config.ChannelBeamSelFreq1);
            AddConf(p + "RawDataRecording1", (ulong)config.RawRecordingFreq1);

            AddConf(p + "Frequency2", (ulong)config.Frequency2);
            AddConf(p + "TransmitPower2", (double)config.PowerLevelFreq2);
            AddConf(p + "TransmitLength2", (double)config.XmitFreq2);
            AddConf(p + "NBins2", (ulong)config.NBinFreq2);
            AddConf(p + "ChannelBeamSel2", (ulong)config.ChannelBeamSelFreq2);
            AddConf(p + "RawDataRecording2", (ulong)config.RawRecordingFreq2);

            AddConf(p + "Frequency3", (ulong)config.Frequency3);
            AddConf(p + "TransmitPower3", (double)config.PowerLevelFreq3);
            AddConf(p + "TransmitLength3", (double)config.XmitFreq3);
            AddConf(p + "NBins3", (ulong)config.NBinFreq3);
            AddConf(p + "ChannelBeamSel3", (ulong)config.ChannelBeamSelFreq3);
            AddConf(p + "RawDataRecording3", (ulong)config.RawRecordingFreq3);

            AddUnit(p, config);
            AddDescription(p, config);
        }

        /// <summary>
        /// Exports echo sounder sample counts, sample rates and range starts per frequency. All
        /// values are written as double, including the sample counts.
        /// </summary>
        void AddConfigData(EchoSounderInfo info, int idx)
        {
            // Just return if null
            if (info == null)
                return;

            if (idx > 1)
                return;

            string p = (idx == 1) ? "Alt_EchoSounderInfo_" : "EchoSounderInfo_";

            AddConf(p + "NRawSamplesFreq1", (double)info.NRawSamplesFreq1);
            AddConf(p + "NRawSamplesFreq2", (double)info.NRawSamplesFreq2);
            AddConf(p + "NRawSamplesFreq3", (double)info.NRawSamplesFreq3);
            AddConf(p + "NRawXmitFreq1", (double)info.NRawXmitFreq1);
            AddConf(p + "NRawXmitFreq2", (double)info.NRawXmitFreq2);
            AddConf(p + "NRawXmitFreq3", (double)info.NRawXmitFreq3);
            AddConf(p + "SampleFreq1", (double)info.SampleFreq1);
            AddConf(p + "SampleFreq2", (double)info.SampleFreq2);
            AddConf(p + "SampleFreq3", (double)info.SampleFreq3);
            AddConf(p + "RangeStartFreq1", (double)info.RangeStartFreq1);
            AddConf(p + "RangeStartFreq2", (double)info.RangeStartFreq2);
            AddConf(p + "RangeStartFreq3", (double)info.RangeStartFreq3);

            AddUnit(p, info);
            AddDescription(p, info);
        }

        /// <summary>
        /// Exports bottom-track settings under "BottomTrack_" or "Alt_BottomTrack_". The
        /// BBPConfiguration overload also calls this with index 0 for the DVL bottom-track block.
        /// </summary>
        void AddConfigData(BTConfig config, int idx)
        {
            if (config == null)
                return;

            if (idx > 1)
                return;

            string p = (idx == 1) ? "Alt_BottomTrack_" : "BottomTrack_";

            AddConf(p + "Range", (double)config.Range);
            AddConf(p + "VelocityRange", (double)config.VelocityRange);
            AddConf(p + "NBeams", (ulong)config.NBeams);
            AddConf(p + "ChannelBeamSel", (ulong)config.BeamSel);
            AddConf(p + "DataFormat", (ulong)config.DataFormat);

            AddConf(p + "PowerLevel", (double)config.PowerLevel);

            // The water-track flag is written as a boolean. Its data format is written whether or
            // not water track is enabled.
            AddConf(p + "WaterTrack", config.WaterTrackEnabled);
            AddConf(p + "WaterTrackDataFormat", (ulong)config.WaterTrackDataFormat);
            AddConf(p + "BlankingDistance", (double)config.BlankingDistance);

            AddUnit(p, config);
            AddDescription(p, config);
        }

        /// <summary>
        /// Exports wave processing settings under "Waves_" or "Alt_Waves_". Mode is written as text
        /// through ToString.
        /// </summary>
        void AddConfigData(WaveProcessingConfig config, int idx)
        {
            if (config == null)
                return;

            if (idx > 1)
                return;

            string p = (idx == 1) ? "Alt_Waves_" : "Waves_";

            AddConf(p + "Enabled", config.Enable);
            AddConf(p + "MountingHeight", (double)config.MountingHeight);
            AddConf(p + "BandSeparationFrequency", (double)config.BandSeparationFrequency);
            AddConf(p + "Mode", config.Mode.ToString());
            AddConf(p + "FrequencyStart", (double)config.FrequencyStart);
            AddConf(p + "FrequencyEnd", (double)config.FrequencyEnd);
            AddConf(p + "FrequencyStep", (double)config.FrequencyStep);
            AddUnit(p, config);
            AddDescription(p, config);
        }

        /// <summary>
        /// Exports the DVL block under the fixed prefix "DVL_". There is no plan index here because
        /// only one DVL configuration exists.
        /// </summary>
        void AddConfigData(DvlConfig config)
        {
            if (config == null)
                return;

            // Dvl
            string p = "DVL_";
            AddConf(p + "ProfileInterval", (ulong)config.ProfileInterval);
            // TriggerType and Filename are passed to AddConf without a cast, so their AddConf
            // overload depends on the properties' own types.
            AddConf(p + "TriggerType", config.TriggerType);
            AddConf(p + "SamplingRate", (double)config.SamplingRate);
            AddConf(p + "Filename", config.Filename);
            AddConf(p + "SoundVelocity", (double)config.SoundVelocity);
            AddConf(p + "Salinity", (double)config.Salinity);
            AddUnit(p, config);
            AddDescription(p, config);
        }

        /// <summary>
        /// Exports the DVL current-profile settings under "Current_". This is the same prefix that
        /// non-average profile data and the index-0 current-profile transformation matrix use, so
        /// those entries sit together.
        /// </summary>
        void AddConfigData(DvlProfileConfig config)
        {
            if (config == null)
                return;

            // Current
            string p = "Current_";
            AddConf(p + "BlankingDistance", (double)config.BlankingDistance);
            AddConf(p + "CellSize", (double)config.CellSize);
            AddConf(p + "NBeams", (ulong)config.NBeams);
            AddConf(p + "NCells", (ulong)config.NCells);
            AddConf(p + "ChannelBeamSel", (ulong)config.ChannelBeamSel);
            AddConf(p + "CoordSystem", config.CoordSystem.ToString());
            AddConf(p + "DataFormat", (ulong)config.DataFormat);
            AddConf(p + "PowerLevel", (double)config.PowerLevel);
            AddConf(p + "VelocityPrecision", (double)config.VelocityPrecision);
            AddConf(p + "VelocityRange", (double)config.VelocityRange);
            AddConf(p + "TotalRange", (double)config.TotalRange);
            AddUnit(p, config);
            AddDescription(p, config);
        }

        /// <summary>
        /// Builds the complete configuration export. Identity, hardware, instrument, sensor, user
        /// setup and season details come first. Then the per-plan arrays are added, each capped at
        /// two plans by the overloads. After that come the DVL block and the transformation
        /// matrices, and finally everything is packed into one "Config" structure.
        /// </summary>
        void AddConfigData(BBPConfiguration config)
        {
            // Config.Details and its sub-objects are dereferenced without null checks here, so
            // they must be present.
            AddConfigData(config.Details.Id);
            AddConfigData(config.Details.Hardware);
            AddConfigData(config.Details.Instrument);
            AddConfigData(config.Details.Sensors);
            AddConfigData(config.Details.UserSetup);
            AddConfigData(config.Deployment.SeasonConfig);

            /////////////////////////////////////////////////
            // Historical config data kept for compatibility

            //Plan
            if (config.Deployment.PlanConfig != null)
                for (int u = 0; u < config.Deployment.PlanConfig.Length; u++)
                    AddConfigData(config.Deployment.PlanConfig[u], u);

            //Profile
            if (config.Deployment.ProfileConfig != null)
                for (int u = 0; u < config.Deployment.ProfileConfig.Length; u++)
                    AddConfigData(config.Deployment.ProfileConfig[u], u);

            //Burst
            if (config.Deployment.BurstConfig != null)
                for (int u = 0; u < config.Deployment.BurstConfig.Length; u++)
                    AddConfigData(config.Deployment.BurstConfig[u], u);

            //BurstHr
            if (config.Deployment.BurstHrConfig != null)
                for (int u = 0; u < config.Deployment.BurstHrConfig.Length; u++)
                    AddConfigData(config.Deployment.BurstHrConfig[u], u);

            //EchoSounder
            if (config.Deployment.EchoSounderConfig != null)
                for (int u = 0; u < config.Deployment.EchoSounderConfig.Length; u++)
                    AddConfigData(config.Deployment.EchoSounderConfig[u], u);

            //BottomTrack
            if (config.Deployment.BTConfig != null && config.Dvl.DvlConfig == null)
                for (int u = 0; u < config.Deployment.BTConfig.Length; u++)
                    AddConfigData(config.Deployment.BTConfig[u], u);

            //EchoSounderInfo
            if (config.EchoSounderInfo != null)
                for (int u = 0; u < config.EchoSounderInfo.Length; u++)
                    AddConfigData(config.EchoSounderInfo[u], u);

            //WaveProcessing
            if (config.Deployment.WaveProcessingConfig != null)
                for (int u = 0; u < config.Deployment.WaveProcessingConfig.Length; u++)
                    AddConfigData(config.Deployment.WaveProcessingConfig[u], u);

            // Bottom track comes from the DVL block when a DVL configuration exists. That is why
            // the Deployment.BTConfig loop above is skipped in that case: both sources would write
            // the same "BottomTrack_" names.
            if (config.Dvl.DvlConfig != null)
            {
                // Config.Dvl is dereferenced without a null check, both here and in the
                // bottom-track condition above.
                AddConfigData(config.Dvl.DvlConfig);                    //Dvl
                if (config.Dvl.BTConfig != null)                        //Bt
                    AddConfigData(config.Dvl.BTConfig, 0);
                if (config.Dvl.DvlProfileConfig != null)                //Current
                    AddConfigData(config.Dvl.DvlProfileConfig);
            }

            ///////////////////////////////////////////////////
            // BBP end

            if (config.AvgTransMatrices != null)
                for (int u = 0; u < config.AvgTransMatrices.Length; u++)
                {
                    // Like the config overloads, only indices 0 and 1 have a name. The loop stops
                    // at the third matrix instead of skipping it.
                    if (u > 1)
                        break;        //Only supporting alt old old way

                    // A null matrix slot writes nothing for that plan. The other plan's matrix is
                    // still written.
                    if (config.AvgTransMatrices[u] != null)
                    {
                        string p = (u == 1) ? "Alt_Average_" : "Average_";
                        // The matrix goes through Flatten and ToJagged before storing, and its
                        // name shares the prefix of the matching config entries. For example,
                        // index 1 becomes "Alt_Average_Beam2xyz".
                        AddConf(p + "Beam2xyz", config.AvgTransMatrices[u].Matrix.Flatten<double>().ToJagged());
                    }
                }

            // Burst matrices follow the same rules as the average ones: at most two, null slots
            // skipped, and index 1 prefixed "Alt_".
            if (config.BurstTransMatrices != null)
                for (int u = 0; u < config.BurstTransMatrices.Length; u++)
                {
                    if (u > 1)
                        break;        //Only supporting alt old old way

                    if (config.BurstTransMatrices[u] != null)
                    {
                        string p = (u == 1) ? "Alt_Burst_" : "Burst_";
                        AddConf(p + "Beam2xyz", config.BurstTransMatrices[u].Matrix.Flatten<double>().ToJagged());
                    }
                }

            // Bottom-track matrices use the bottom-track prefix, so they sit next to whichever
            // bottom-track config block was written above.
            if (config.BottomTrackTransMatrices != null)
                for (int u = 0; u < config.BottomTrackTransMatrices.Length; u++)
                {
                    if (u > 1)
                        break;        //Only supporting alt old old way

                    if (config.BottomTrackTransMatrices[u] != null)
                    {
                        string p = (u == 1) ? "Alt_BottomTrack_" : "BottomTrack_";
                        AddConf(p + "Beam2xyz", config.BottomTrackTransMatrices[u].Matrix.Flatten<double>().ToJagged());
                    }
                }

            // Current-profile matrices at index 0 share the "Current_" prefix with the DVL
            // current-profile settings.
            if (config.CurProfTransMatrices != null)
                for (int u = 0; u < config.CurProfTransMatrices.Length; u++)
                {
                    if (u > 1)
                        break;        //Only supporting alt old old way

                    if (config.CurProfTransMatrices[u] != null)
                    {
                        string p = (u == 1) ? "Alt_Current_" : "Current_";
                        AddConf(p + "Beam2xyz", config.CurProfTransMatrices[u].Matrix.Flatten<double>().ToJagged());
                    }
                }

            // Create Config structure and convert all the other configs into this struct..
            MLStructure config_struct = new MLStructure("Config", new int[] { 1, 1 });
            // This counter is incremented per entry but not otherwise read here.
            int ix = 0;
            // Each mconf key becomes a field name of the 1x1 structure and its value becomes the
            // field content. Keys added to mconf after this loop do not appear in this structure.
            foreach (var c in mconf)
            {
                // Every configuration entry becomes one field of the single "Config" element at
                // index 0.
                config_struct[c.Key, 0] = c.Value;
                ix++;
            }
            // The combined structure is stored once under the name "Config".
            mObject.Add("Config", config_struct);   //All config entries are combined into a single structure
        }

        #endregion

        /// <summary>
        /// Exports average-mode records. Records are grouped first by the active configuration they
        /// were recorded under and then by data block subtype, and each group is exported under its
        /// own prefix.
        /// </summary>
        void AddAD2CPAvgData(IEnumerable<AvgData> dl)
        {
            // Split data into different Active configurations
            Dictionary<int, List<AvgData>> dataByConfig = new Dictionary<int, List<AvgData>>();
            foreach (var entry in dl)
            {
                // The active configuration is the plan index. It later selects both the "Alt_"
                // prefix and the transformation matrix slot.
                var activeConfig = entry.ProfileData.Status.ActiveConfiguration;
                // Groups are created the first time a key appears, and records keep their input
                // order within each list.
                if (!dataByConfig.ContainsKey(activeConfig))
                {
                    dataByConfig.Add(activeConfig, new List<AvgData>());
                }
                dataByConfig[activeConfig].Add(entry);
            }

            foreach (var configGroup in dataByConfig)
            {
                // Split further into different data block types
                Dictionary<int, List<AvgData>> dataBySubType = new Dictionary<int, List<AvgData>>();
                foreach (var entry in configGroup.Value)
                {
                    // Within one plan, records are split by block subtype so raw altimeter,
                    // interleaved beam 5 and regular average blocks get separate names.
                    var subType = entry.RawData.Type.SubType;
                    if (!dataBySubType.ContainsKey(subType))
                    {
                        dataBySubType.Add(subType, new List<AvgData>());
                    }
                    dataBySubType[subType].Add(entry);
                }

                foreach (var subTypeGroup in dataBySubType)
                {
                    // The prefix is a shared field that later Add calls presumably read. It is
                    // reset for every group so a previous group's name never carries over.
                    prefix = "";
                    // Plan 0 uses no prefix and plan 1 uses "Alt_". Any later plan aborts the
                    // whole export with NotSupportedException, even if some groups were already
                    // added.
                    if (configGroup.Key == 1)
                        prefix = "Alt_";
                    else if (configGroup.Key > 1)
                        throw new NotSupportedException("Support only data from one or two plans");

                    if (subTypeGroup.Key == DataBlockTypes.Ad2cpAverageAltimeterRaw.SubType)
                    {
                        prefix += "AverageRawAltimeter_";
                    }
                    else if (subTypeGroup.Key == DataBlockTypes.Ad2cpInterleavedBeam5AverageV3.SubType)
                    {
                        prefix += "IAverage_";
                    }
                    else
                    {
                        // Regular average blocks are named "Average_" when the configuration has a
                        // deployment profile config. They are named "Current_" when it has none,
                        // or when config is not a BBPConfiguration, because the null-conditional
                        // access then yields null.
                        prefix += (config as BBPConfiguration)?.Deployment.ProfileConfig != null ? "Average_" : "Current_";
                    }

                    double[,] beam2Xyz = null;
                    // If config is not a BBPConfiguration, c is null and reading its matrices
                    // throws. That error is rethrown as ArgumentException. A missing or null
                    // matrix slot does not throw and just leaves beam2Xyz null.
                    try
                    {
                        BBPConfiguration c = (config as BBPConfiguration);
                        // The bounds check lets a plan without a stored matrix continue with no
                        // transformation. For example, plan 1 with a matrix array of length 1
                        // gives null.
                        if (c.AvgTransMatrices != null && configGroup.Key < c.AvgTransMatrices.Length && c.AvgTransMatrices[configGroup.Key] != null)
                        {
                            beam2Xyz = c.AvgTransMatrices[configGroup.Key].Matrix;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("Transformation from BEAM to XYZ is missing in configuration", ex);
                    }

                    // Only regular average profile blocks go through the coordinate handling.
                    // Altimeter and interleaved blocks are exported as received.
                    if (subTypeGroup.Key == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpAverageV3.SubType)
                    {
                        // This runs on the same profile and sensor objects that are exported next,
                        // so any change it makes to them is what gets written.
                        RevertToBeamCoordinates(subTypeGroup.Value.Select(x => x.ProfileData).ToList(), subTypeGroup.Value.Select(x => x.SensorData).ToList(), beam2Xyz);

                        //Workaround for a bug in firmware, not returning XYZ coords for Current (profile) data
                        if ((config as BBPConfiguration).Details.Hardware.FWVersion <= 2163)
                            beam2Xyz = null;
                    }

                    // General data
                    AddProfileData(subTypeGroup.Value.Select(x => x.ProfileData));
                    // Sensor data is exported right after profile data under the same prefix.
                    AddSensorData(subTypeGroup.Value.Select(x => x.SensorData));

                    // Derived data
                    if (coordinateTransformation)
                        if (subTypeGroup.Key == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpAverageV3.SubType)
                        {
                            // Velocities in other coordinate systems are added only when the
                            // coordinateTransformation field is set and the group is regular
                            // average data. The beam2Xyz passed here may have been set to null
                            // just above for older firmware.
                            AddVelocityOnOtherCoordinates(subTypeGroup.Value.Select(x => x.ProfileData).ToList(), subTypeGroup.Value.Select(x => x.SensorData).ToList(), beam2Xyz);
                        }

                    // Not so important data - Add at end
                    AddData(prefix + "NominalCorrelation", subTypeGroup.Value.Select(x => x.ProfileData.NominalCorrelation));
                }
            }
        }


        /// <summary>
        /// Exports burst-mode records using the same plan-then-subtype grouping as the average
        /// export. It adds extra naming rules for high-resolution and echo sounder blocks.
        /// </summary>
        void AddAD2CPBurstData(IEnumerable<BurstData> dl, int planIndex = 0)
        {
            // The configuration is cast once here. The naming code below reads
            // Deployment.BurstConfig through it without a null check.
            BBPConfiguration c = (config as BBPConfiguration);
            // Split data into different Active configurations
            Dictionary<int, List<BurstData>> dataByConfig = new Dictionary<int, List<BurstData>>();
            foreach (var entry in dl)
            {
                // The active configuration index again chooses both the prefix and the burst
                // transformation matrix slot.
                var activeConfig = entry.ProfileData.Status.ActiveConfiguration;
                if (!dataByConfig.ContainsKey(activeConfig))
                {
                    dataByConfig.Add(activeConfig, new List<BurstData>());
                }
                dataByConfig[activeConfig].Add(entry);
            }

            foreach (var configGroup in dataByConfig)
            {
                // Split further into different data block types
                Dictionary<int, List<BurstData>> dataBySubType = new Dictionary<int, List<BurstData>>();
                foreach (var entry in configGroup.Value)
                {
                    // For echo sounder blocks the grouping key is widened so each echo sounder
                    // index and frequency bin gets its own group.
                    var subType = entry.RawData.Type.SubType;
                    if (entry.RawData.Type.SubType == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpEchoSounderV3.SubType)
                    {
                        var status = entry.SensorData.Status;
                        // The index is added shifted left by 8 and the bin shifted left by 12. For
                        // example, index 1 and bin 2 add 256 + 8192 = 8448 to the base subtype.
                        // The keys stay distinct as long as the index fits in four bits.
                        subType += (ushort)((status.EchoSounderIndex << 8) + (status.EchoSounderFreqBin << 12));
                    }
                    if (!dataBySubType.ContainsKey(subType))
                    {
                        dataBySubType.Add(subType, new List<BurstData>());
                    }
                    dataBySubType[subType].Add(entry);
                }

                foreach (var subTypeGroup in dataBySubType)
                {
                    prefix = "";
                    if (configGroup.Key == 1)
                        prefix = "Alt_";
                    else if (configGroup.Key > 1)
                        throw new NotSupportedException("Supports only data from one or two plans");

                    // Raw altimeter burst blocks are matched on the unmodified subtype.
                    if (subTypeGroup.Key == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpBurstAltimeterRaw.SubType)
                        prefix += "BurstRawAltimeter_";
                    else if (subTypeGroup.Key == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpInterleavedBeam5BurstV3.SubType)
                    {
                        // Interleaved beam 5 blocks become "IBurstHR_" if either high-resolution
                        // flag is set for this plan. This needs a BurstConfig entry at the active
                        // configuration index.
                        if (c.Deployment.BurstConfig[configGroup.Key].HighResolution || c.Deployment.BurstConfig[configGroup.Key].HighResolution5)
                            prefix += "IBurstHR_";
                        else
                            prefix += "IBurst_";
                    }
                    else if ((subTypeGroup.Key & 0xFF) == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpEchoSounderV3.SubType) //Masking away the echo sounder index and bin
                    {
                        // Every record in an echo sounder group has the same index and bin, so the
                        // first record's status names the whole group.
                        var status = subTypeGroup.Value.FirstOrDefault().SensorData.Status;
                        // Index and bin are shown one-based. For example, index 0 and bin 1 give
                        // "Echo1Bin2_", followed by the GetFrequency result and an underscore.
                        prefix += "Echo" + (status.EchoSounderIndex + 1) + "Bin" + (status.EchoSounderFreqBin + 1) + "_" + GetFrequency(configGroup.Key, status.EchoSounderIndex) + "_";
                    }
                    else if ((c.Deployment.BurstConfig[configGroup.Key].HighResolution && c.Deployment.BurstConfig[configGroup.Key].NBeams > 1) ||
                        (c.Deployment.BurstConfig[configGroup.Key].HighResolution5 && c.Deployment.BurstConfig[configGroup.Key].NBeams == 1))
                        prefix += "BurstHR_";
                    else
                        prefix += "Burst_";

                    // The burst matrix is taken from BurstTransMatrices for this plan. A missing
                    // slot leaves it null, and a null configuration object surfaces as
                    // ArgumentException.
                    double[,] beam2Xyz = null;
                    try
                    {
                        if (c.BurstTransMatrices != null && configGroup.Key < c.BurstTransMatrices.Length && c.BurstTransMatrices[configGroup.Key] != null)
                        {
                            beam2Xyz = c.BurstTransMatrices[configGroup.Key].Matrix;
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new ArgumentException("Transformation from BEAM to XYZ is missing in configuration", ex);
                    }

                    // Only regular burst profile blocks get the coordinate handling. The hardware
                    // null check here means a missing hardware section skips the firmware
                    // condition instead of throwing.
                    if (subTypeGroup.Key == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpBurstV3.SubType)
                    {
                        RevertToBeamCoordinates(subTypeGroup.Value.Select(x => x.ProfileData).ToList(), subTypeGroup.Value.Select(x => x.SensorData).ToList(), beam2Xyz);

                        //Workaround for a bug in firmware, not returning XYZ coords for Current (profile) data                        
                        if (c.Details.Hardware != null && c.Details.Hardware.FWVersion <= 2163)
                            beam2Xyz = null;
                    }

                    // General data                    
                    AddProfileData(subTypeGroup.Value.Select(x => x.ProfileData));
                    // Sensor data follows profile data under the prefix chosen above.
                    AddSensorData(subTypeGroup.Value.Select(x => x.SensorData));

                    // Derived data
                    if (coordinateTransformation)
                        if (subTypeGroup.Key == Calsatra.Core.Data.AD2CP.Serializer.DataBlockTypes.Ad2cpBurstV3.SubType)
                        {
                            // Derived velocities are added only for regular burst blocks, and only
                            // when the coordinateTransformation field is set.
                            AddVelocityOnOtherCoordinates(subTypeGroup.Value.Select(x => x.ProfileData).ToList(), subTypeGroup.Value.Select(x => x.SensorData).ToList(), beam2Xyz);
                        }

                    // Not so important data - Add at end
                    AddData(prefix + "NominalCorrelation", subTypeGroup.Value.Select(x => x.ProfileData.NominalCorrelation));

                }
            }
        }

        #endregion
    }
}
