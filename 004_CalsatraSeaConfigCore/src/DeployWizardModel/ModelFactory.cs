/*
 * Builds default deployment settings for an acoustic profiling instrument and turns
 * per-application settings into a complete deployment configuration. ModelFactory picks one
 * concrete ConfigInitializer per enabled application according to the instrument type. It runs
 * that initializer with a cached condition resolver and gathers the sub-configurations it produces
 * into the typed arrays of a DeploymentConfig. A single RuleManager, loaded from a file or passed
 * in, is shared by the factory, every initializer and every resolver.
 * CreateDefaultApplicationDeployConfig shows the required call order: fill application settings,
 * derive extensions with CreateFrom, then call CreateDefaultFrom with both arrays index-aligned.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Validator;
using Calsatra.SeaConfig.Core.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// Creates default and derived deployment models for one instrument, held for the factory's
    /// lifetime, using rules from a single RuleManager.
    /// </summary>
    public class ModelFactory
    {
        /// <summary>
        /// Shared with every initializer and resolver the factory creates, so rules loaded here
        /// govern all of them.
        /// </summary>
        private readonly RuleManager ruleManager;
        InstrumentId instrumentId;
        /// <summary>
        /// Caches condition resolvers by the hash of the application name plus the slot index, so
        /// repeated Get calls for the same pair return the same instance.
        /// </summary>
        private Dictionary<int, DeployConfigConditionResolver> deployConfigConditionResolvers = new Dictionary<int, DeployConfigConditionResolver>();
        /// <summary>
        /// Loads rules from the given path; OpenOrCreate means a missing file is opened as a new
        /// empty file rather than failing, and FileShare.None blocks other handles while the stream
        /// is open.
        /// </summary>
        public ModelFactory(InstrumentId instrumentId, string fileNamePath)
        {
            ruleManager = new RuleManager();
            ruleManager.LoadRule(new FileStream(fileNamePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None));
            this.instrumentId = instrumentId;
        }
        /// <summary>
        /// Uses an already loaded RuleManager, letting several factories share one rule set without
        /// reading the file again.
        /// </summary>
        public ModelFactory(InstrumentId instrumentId, RuleManager ruleManager)
        {
            this.ruleManager = ruleManager;
            this.instrumentId = instrumentId;
        }

        /// <summary>
        /// Walks the application slots in order, so configExtensions must have at least as many
        /// entries as applicationConfigs. Disabled slots add nothing to PlanConfig, and for an
        /// enabled slot i, PlanConfig's position is the count of enabled slots before it. Optional
        /// arrays stay unset when no slot produced that kind of config.
        /// </summary>
        public DeploymentConfig CreateDefaultFrom(ApplicationConfig[] applicationConfigs, DeploymentConfigExtension[] configExtensions)
        {
            List<PlanConfig> planList = new List<PlanConfig>();
            List<ProfileConfig> profileList = new List<ProfileConfig>();
            List<BurstConfig> burstList = new List<BurstConfig>();
            List<BurstHrConfig> burstHrList = new List<BurstHrConfig>();
            List<EchoSounderConfig> echoSounderList = new List<EchoSounderConfig>();
            List<BTConfig> aTConfigs = new List<BTConfig>();
            List<TmAvgConfig> tmAvgConfigs = new List<TmAvgConfig>();
            List<TmBottomTrackConfig> tmBottomTrackConfigs = new List<TmBottomTrackConfig>();
            List<WaveProcessingConfig> waveProcessingConfigs = new List<WaveProcessingConfig>();
            List<TmWaveConfig> tmWaveConfigs = new List<TmWaveConfig>();
            // One flag per plan, in plan order, recording whether that slot produced a profile or
            // burst; they are written onto the plans after the loop.
            List<bool> profileEnabledFlags = new List<bool>();
            List<bool> burstEnabledFlags = new List<bool>();
            for (int i = 0; i < applicationConfigs.Count(); i++)
            {
                var appConfig = applicationConfigs[i];
                var extension = configExtensions[i];
                if (appConfig.Enabled)
                {
                    ConfigInitializer configInitializer = null;
                    // An instrument type outside these five cases leaves configInitializer null,
                    // and the Initialize call below then throws a NullReferenceException.
                    switch (instrumentId.InstrumentType)
                    {
                        case InstrumentType.Signature55:
                            configInitializer = new Sig55ConfigInitializer(appConfig, extension, instrumentId, ruleManager);
                            break;
                        case InstrumentType.Signature100:
                            configInitializer = new Sig100ConfigInitializer(appConfig, extension, instrumentId, ruleManager);
                            break;
                        case InstrumentType.Signature250:
                            configInitializer = new Sig250ConfigInitializer(appConfig, extension, instrumentId, ruleManager);
                            break;
                        case InstrumentType.Signature500:
                            configInitializer = new Sig500ConfigInitializer(appConfig, extension, instrumentId, ruleManager);
                            break;
                        case InstrumentType.Signature1000:
                            configInitializer = new Sig1000ConfigInitializer(appConfig, extension, instrumentId, ruleManager);
                            break;
                    }
                    // The resolver comes from the per-factory cache, so a slot index and
                    // application pair reuses the resolver built on its first request.
                    configInitializer.Initialize(i, Get(appConfig.Application, i));
                    planList.Add(configInitializer.PlanConfig);
                    profileEnabledFlags.Add(configInitializer.ProfileConfig != null);
                    burstEnabledFlags.Add(configInitializer.BurstConfig != null);
                    if (configInitializer.ProfileConfig != null) { profileList.Add(configInitializer.ProfileConfig); }
                    if (configInitializer.BurstConfig != null) { burstList.Add(configInitializer.BurstConfig); }
                    if (configInitializer.BurstHrConfig != null) { burstHrList.Add(configInitializer.BurstHrConfig); }
                    if (configInitializer.EchoSounderConfig != null) { echoSounderList.Add(configInitializer.EchoSounderConfig); }
                    if (configInitializer.BTConfig != null) { aTConfigs.Add(configInitializer.BTConfig); }
                    if (configInitializer.TmAvgConfig != null) { tmAvgConfigs.Add(configInitializer.TmAvgConfig); }
                    if (configInitializer.TmBtConfig != null) { tmBottomTrackConfigs.Add(configInitializer.TmBtConfig); }
                    if (configInitializer.WaveProcessingConfig != null) {
                        // Pads one null so a wave config from slot 1 lands at index 1 when slot 0
                        // produced none: for i = 1 and an empty list, 1 > 0 adds null, then the
                        // config goes to index 1. Only one null is ever added per call.
                        if (i > waveProcessingConfigs.Count) { waveProcessingConfigs.Add(null); }
                        waveProcessingConfigs.Add(configInitializer.WaveProcessingConfig); }
                    if (configInitializer.TmWaveConfig != null) {
                        // Same single-null alignment padding as for the wave processing list.
                        if (i > tmWaveConfigs.Count) { tmWaveConfigs.Add(null); }
                        tmWaveConfigs.Add(configInitializer.TmWaveConfig); }
                }
            }
            // PlanConfig is always set, even to an empty array when no slot is enabled.
            var deploymentConfig = new DeploymentConfig
            {
                PlanConfig = planList.ToArray(),
            };
            if (profileList.Count != 0) { deploymentConfig.ProfileConfig = profileList.ToArray(); }
            if (burstList.Count != 0) { deploymentConfig.BurstConfig = burstList.ToArray(); }
            if (burstHrList.Count != 0) { deploymentConfig.BurstHrConfig = burstHrList.ToArray(); }
            if (echoSounderList.Count != 0) { deploymentConfig.EchoSounderConfig = echoSounderList.ToArray(); }
            if (aTConfigs.Count != 0) { deploymentConfig.BTConfig = aTConfigs.ToArray(); }
            if (tmAvgConfigs.Count != 0) { deploymentConfig.TmAvgConfig = tmAvgConfigs.ToArray(); }
            if (tmBottomTrackConfigs.Count != 0) { deploymentConfig.TmBottomTrackConfig = tmBottomTrackConfigs.ToArray(); }
            if (waveProcessingConfigs.Count != 0) { deploymentConfig.WaveProcessingConfig = waveProcessingConfigs.ToArray(); }
            if (tmWaveConfigs.Count != 0) { deploymentConfig.TmWaveConfig = tmWaveConfigs.ToArray(); }
            // PlanConfig and both flag lists each get exactly one entry per enabled slot, so index
            // i refers to the same slot in all three.
            for (int i = 0; i < deploymentConfig.PlanConfig.Count(); i++)
            {
                deploymentConfig.PlanConfig[i].ProfileEnabled = profileEnabledFlags[i];
                deploymentConfig.PlanConfig[i].BurstEnabled = burstEnabledFlags[i];
            }
            // With two or more slots, the alternating setup is switched on exactly when the second
            // slot is enabled.
            if (applicationConfigs.Length > 1)
            {
                deploymentConfig.AlternateConfig = new AlternateConfig() { Enable = applicationConfigs[1].Enabled };
                // Exact equality is used, not HasFlag, so LADCP is enabled only when the first
                // slot's application is exactly AvgBottomTrack.
                if (applicationConfigs[0].Application == Application.AvgBottomTrack)
                {
                    deploymentConfig.LadcpConfig = new LadcpConfig() { Enable = true };
                }
            }
            return deploymentConfig;
        }

        /// <summary>
        /// Returns the cached resolver for an application in a given slot, creating it on first use
        /// with a rule key generated for the current instrument type.
        /// </summary>
        public DeployConfigConditionResolver Get(Application application, int idx)
        {
            // Cache key from the text of the two values: Application.Avg at index 0 hashes the
            // string "Avg0".
            var k = (application.ToString() + idx.ToString()).GetHashCode();
            Key key = null;
            // For an instrument type outside the five cases, key stays null and is passed to a new
            // resolver as is.
            switch (instrumentId.InstrumentType)
            {
                case InstrumentType.Signature55:
                    key = Sig55ConfigInitializer.Generate(instrumentId, application);
                    break;
                case InstrumentType.Signature100:
                    key = Sig100ConfigInitializer.Generate(instrumentId, application);
                    break;
                case InstrumentType.Signature250:
                    key = Sig250ConfigInitializer.Generate(instrumentId, application);
                    break;
                case InstrumentType.Signature500:
                    key = Sig500ConfigInitializer.Generate(instrumentId, application);
                    break;
                case InstrumentType.Signature1000:
                    key = Sig1000ConfigInitializer.Generate(instrumentId, application);
                    break;
            }
            // The rule key is computed on every call but used only when a new resolver is created;
            // cached resolvers keep the key they were built with.
            if (!deployConfigConditionResolvers.ContainsKey(k))
            {
                deployConfigConditionResolvers.Add(k, new DeployConfigConditionResolver(ruleManager, key, idx));
            }
            return deployConfigConditionResolvers[k];
        }
        /// <summary>
        /// Builds a two-slot deployment with the first slot enabled and the second disabled, fills
        /// environment defaults for the instrument type, then derives extensions and the
        /// DeploymentConfig. With newInstrument false and an old config supplied, the AHRS flag,
        /// duration, recorder and battery setup are taken from the old config.
        /// </summary>
        public AppBasedDeployConfig CreateDefaultApplicationDeployConfig(bool newInstrument = true, AppBasedDeployConfig oldDeployConfig = null)
        {
            var ret = new AppBasedDeployConfig()
            {
                InstrumentId = instrumentId,
                DeploymentName = "unset",
                ApplicationConfig = new ApplicationConfig[] {new ApplicationConfig() { Enabled = true}, new ApplicationConfig() { Enabled = false} }};
            // Sets a static firmware version used by the driver's command helper, so it affects
            // other code reading that helper, not just this result.
            Driver.AD2CP.Parser.Command.Helper.FirmwareVersion = instrumentId.FWVersion;
            // Both slots get identical defaults; AlternatingRatio is assigned once per slot but to
            // the same value, so the final ratio is fixed by instrument type alone.
            foreach (var appconfig in ret.ApplicationConfig)
                switch (instrumentId.InstrumentType)
                {
                    case InstrumentType.Signature55:

                        appconfig.Application = Application.AvgCoarse;
                        appconfig.SoundVelocity = SoundVelocity.Measured;
                        appconfig.Geography = Geography.OpenOcean;
                        appconfig.Mounting = Mounting.Fixedframe;
                        appconfig.Orientation = Orientation.UpLooking;
                        appconfig.Salinity = 35.0;
                        appconfig.StrongWaves = false;
                        appconfig.TidalRange = 1.0;
                        appconfig.ProfileRange = 1000.0;
                        // The ratio is 3:1 for the three lower-frequency types and 6:1 for the 500
                        // and 1000 types.
                        ret.AlternatingRatio = new int[2] { 3, 1 };
                        break;
                    case InstrumentType.Signature100:
                        appconfig.Application = Application.Avg;
                        appconfig.SoundVelocity = SoundVelocity.Measured;
                        // The deep-water flag selects open ocean; otherwise coastal water, the
                        // same rule used for the 500 and 1000 types.
                        appconfig.Geography = instrumentId.IsDeepWater ? Geography.OpenOcean : Geography.CoastalWater;
                        appconfig.Mounting = Mounting.Fixedframe;
                        appconfig.Orientation = Orientation.UpLooking;
                        appconfig.Salinity = 35.0;
                        appconfig.StrongWaves = false;
                        appconfig.TidalRange = 1.0;
                        appconfig.ProfileRange = 400.0;
                        ret.AlternatingRatio = new int[2] { 3, 1 };
                        break;
                    case InstrumentType.Signature250:
                        appconfig.Application = Application.Avg;
                        appconfig.SoundVelocity = SoundVelocity.Measured;
                        appconfig.Geography = Geography.CoastalWater;
                        appconfig.Mounting = Mounting.Fixedframe;
                        appconfig.Orientation = Orientation.UpLooking;
                        appconfig.Salinity = 35.0;
                        appconfig.StrongWaves = false;
                        appconfig.TidalRange = 1.0;
                        appconfig.ProfileRange = 100.0;
                        ret.AlternatingRatio = new int[2] { 3, 1 };
                        break;
                    case InstrumentType.Signature500:
                        appconfig.Application = Application.Avg;
                        appconfig.SoundVelocity = SoundVelocity.Measured;
                        appconfig.Geography = instrumentId.IsDeepWater ? Geography.OpenOcean : Geography.CoastalWater;
                        appconfig.Mounting = Mounting.Fixedframe;
                        appconfig.Orientation = Orientation.UpLooking;
                        appconfig.Salinity = 35.0;
                        appconfig.StrongWaves = false;
                        appconfig.TidalRange = 1.0;
                        appconfig.ProfileRange = 50.0;
                        ret.AlternatingRatio = new int[2] { 6, 1 };
                        break;
                    case InstrumentType.Signature1000:
                        appconfig.Application = Application.Avg;
                        appconfig.SoundVelocity = SoundVelocity.Measured;
                        appconfig.Geography = instrumentId.IsDeepWater ? Geography.OpenOcean : Geography.CoastalWater;
                        appconfig.Mounting = Mounting.Fixedframe;
                        appconfig.Orientation = Orientation.UpLooking;
                        appconfig.Salinity = 35.0;
                        appconfig.StrongWaves = false;
                        appconfig.TidalRange = 1.0;
                        appconfig.ProfileRange = 20.0;
                        ret.AlternatingRatio = new int[2] { 6, 1 };
                        break;
                }
            // Instrument depth defaults to the profile range, e.g. 400.0 for a Signature100 slot.
            foreach (var app in ret.ApplicationConfig)
            {
                app.InstrumentDepth = app.ProfileRange;
            }
            // A null old config falls back to new-instrument defaults even when newInstrument is
            // false.
            if (newInstrument || oldDeployConfig == null)
            {
                ret.AhrsInstalled = false;
                ret.DeploymentDays = 30;
                ret.RecorderItem = RecorderItem.Recorder16;
                ret.BatteryCombo = BatteryCombo.DefaultFrom(instrumentId.InstrumentType, null);
                // A deep-water Signature500 gets no internal battery on top of the type's default
                // battery combination.
                if (instrumentId.IsDeepWater && instrumentId.InstrumentType == InstrumentType.Signature500)
                {
                    ret.BatteryCombo.InternalBattery = BatteryItem.None;
                }
            }
            else
            {
                ret.AhrsInstalled = oldDeployConfig.AhrsInstalled;
                ret.DeploymentDays = oldDeployConfig.DeploymentDays;
                ret.RecorderItem = oldDeployConfig.RecorderItem;
                ret.BatteryCombo = oldDeployConfig.BatteryCombo;
            }
            // Set after the defaults loop, so the disabled second slot ends up with
            // Application.None regardless of the instrument type.
            ret.ApplicationConfig[1].Application = Application.None;
            // Extensions must exist before CreateDefaultFrom, which reads them by slot index.
            ret.DeploymentConfigExtensions = CreateFrom(ret.ApplicationConfig);
            ret.DeploymentConfig = CreateDefaultFrom(ret.ApplicationConfig, ret.DeploymentConfigExtensions);
            return ret;
        }

        /// <summary>
        /// Resets the environment fields of every application slot to the instrument type's
        /// defaults while keeping each slot's Application. Unlike the default builder, it does not
        /// touch InstrumentDepth, AlternatingRatio or the derived extensions and deployment config.
        /// </summary>
        public void BuildEnvironment(AppBasedDeployConfig appDeployConfig)
        {
            foreach (var appConfig in appDeployConfig.ApplicationConfig)
            {
                switch (instrumentId.InstrumentType)
                {
                    case InstrumentType.Signature55:
                        appConfig.SoundVelocity = SoundVelocity.Measured;
                        appConfig.Geography = Geography.OpenOcean;
                        appConfig.Mounting = Mounting.Fixedframe;
                        appConfig.Orientation = Orientation.UpLooking;
                        appConfig.Salinity = 35.0;
                        appConfig.StrongWaves = false;
                        appConfig.ProfileRange = 1000.0;
                        // For the Signature55, a fine averaging application halves the default
                        // range from 1000.0 to 500.0.
                        if (appConfig.Application == Application.AvgFine)
                        {
                            appConfig.ProfileRange = 500.0;
                        }
                        appConfig.TidalRange = 1.0;
                        break;
                    case InstrumentType.Signature100:
                        appConfig.SoundVelocity = SoundVelocity.Measured;
                        appConfig.Geography = instrumentId.IsDeepWater ? Geography.OpenOcean : Geography.CoastalWater;
                        appConfig.Mounting = Mounting.Fixedframe;
                        appConfig.Orientation = Orientation.UpLooking;
                        appConfig.Salinity = 35.0;
                        appConfig.StrongWaves = false;
                        appConfig.TidalRange = 1.0;
                        appConfig.ProfileRange = 400.0;
                        // HasFlag is true when all bits of AvgBottomTrack are set, so a combined
                        // application value that includes bottom tracking also turns the
                        // Signature100 down-looking.
                        if (appConfig.Application.HasFlag(Application.AvgBottomTrack))
                        {
                            appConfig.Orientation = Orientation.DownLooking;
                        }
                        break;
                    case InstrumentType.Signature250:
                        appConfig.SoundVelocity = SoundVelocity.Measured;
                        appConfig.Geography = Geography.CoastalWater;
                        appConfig.Mounting = Mounting.Fixedframe;
                        appConfig.Orientation = Orientation.UpLooking;
                        appConfig.Salinity = 35.0;
                        appConfig.StrongWaves = false;
                        appConfig.TidalRange = 1.0;
                        appConfig.ProfileRange = 100.0;
                        break;
                    case InstrumentType.Signature500:
                        appConfig.SoundVelocity = SoundVelocity.Measured;
                        appConfig.Geography = instrumentId.IsDeepWater ? Geography.OpenOcean : Geography.CoastalWater;
                        appConfig.Mounting = Mounting.Fixedframe;
                        appConfig.Orientation = Orientation.UpLooking;
                        appConfig.Salinity = 35.0;
                        appConfig.StrongWaves = false;
                        appConfig.TidalRange = 1.0;
                        appConfig.ProfileRange = 50.0;
                        break;
                    case InstrumentType.Signature1000:
                        appConfig.SoundVelocity = SoundVelocity.Measured;
                        appConfig.Geography = instrumentId.IsDeepWater ? Geography.OpenOcean : Geography.CoastalWater;
                        appConfig.Mounting = Mounting.Fixedframe;
                        appConfig.Orientation = Orientation.UpLooking;
                        appConfig.Salinity = 35.0;
                        appConfig.StrongWaves = false;
                        appConfig.TidalRange = 1.0;
                        appConfig.ProfileRange = 20.0;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns false at the first plan whose frequency has no rules for this instrument, and
        /// true otherwise, including when PlanConfig is empty.
        /// </summary>
        public bool HasLimits(DeploymentConfig deploymentConfig)
        {
            foreach (var plan in deploymentConfig.PlanConfig)
            {
                // The lookup always uses narrow bandwidth without multiplexor, so only the plan
                // frequency varies between plans.
                var key = new Key()
                {
                    Product = instrumentId.InstrumentType.ToString(),
                    FWVersion = instrumentId.FWVersion,
                    HeadFrequency = instrumentId.HeadFrequency,
                    Frequency = plan.Frequency,
                    BandWidth = Bandwidth.NARROW,
                    Multiplexor = false
                };
                if (!ruleManager.HasRules(key))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns one extension per application slot, including disabled ones, keeping indices
        /// aligned with the application array as CreateDefaultFrom requires.
        /// </summary>
        public DeploymentConfigExtension[] CreateFrom(ApplicationConfig[] applications)
        {
            var list = new List<DeploymentConfigExtension>();
            foreach (var app in applications)
            {
                // Every desired range comes from the slot's profile range cast to float.
                var desiredRange = (float)app.ProfileRange;
                var pulseDistance = PulseDistanceType.Manual;
                // End profiles are 10 % beyond the desired range, rounded to one decimal: 400
                // gives 440.0, and 50 gives 55.0.
                list.Add(new DeploymentConfigExtension()
                {
                    AvgDesiredRange = desiredRange,
                    BurstDesiredRange = desiredRange,
                    BurstHrDesiredRange = desiredRange,
                    EchoSounderDesiredRange = desiredRange,
                    AvgEndProfile = (float)Math.Round(desiredRange * 1.1, 1),
                    BurstEndProfile = (float)Math.Round(desiredRange * 1.1, 1),
                    BurstHrEndProfile = (float)Math.Round(desiredRange * 1.1, 1),
                    EchoSounderEndProfile = (float)Math.Round(desiredRange * 1.1, 1),
                    AIStep = 1,
                    RangeStep = 0.1,
                    BurstMeasurementContinuous = false,
                    AvgMeasurementLoad = 100,
                    MinAvgMeasurementLoad = 0,
                    MaxAvgMeasurementLoad = 100,
                    AvgAutoMeasurementLoad = true,
                    AvgMeasurementLoadTick = 1.0f,
                    BurstMeasurementLoad = 100,
                    BurstAutoMeasurementLoad = true,
                    BurstMeasurementLoadTick = 1.0f,
                    DistanceToBottom = 2.0f,
                    DistanceToSurface = 2.0f,
                    DesiredVelocityRange = 0.25f,
                    PulseDistanceAutoOption = pulseDistance,
                    PulseDistance = pulseDistance
                });
            }

            return list.ToArray();
        }
    }
    /// <summary>
    /// Base for per-instrument initializers: subclasses implement the Init methods, which fill the
    /// protected config fields, and callers read the results through the public properties once
    /// Initialize has run.
    /// </summary>
    public abstract class ConfigInitializer
    {
        protected ApplicationConfig applicationConfig;
        protected DeploymentConfigExtension deploymentConfigExtension;
        /// <summary>
        /// Must be set by at least one Init method during Initialize, since Initialize writes
        /// salinity and sound velocity to it at the end.
        /// </summary>
        protected PlanConfig planConfig;
        protected ProfileConfig profileConfig;
        protected BurstConfig burstConfig;
        protected BurstHrConfig burstHrConfig;
        protected EchoSounderConfig echoSounderConfig;
        protected BTConfig btConfig;
        protected TmAvgConfig tmavgConfig;
        protected TmBottomTrackConfig tmbtConfig;
        protected WaveProcessingConfig waveProcessingConfig;
        protected TmWaveConfig tmWaveConfig;

        /// <summary>
        /// Keeps the application settings and extension used by the Init methods; all output
        /// configs start null.
        /// </summary>
        protected ConfigInitializer(ApplicationConfig applicationConfig, DeploymentConfigExtension deploymentConfigExtension)
        {
            this.applicationConfig = applicationConfig;
            this.deploymentConfigExtension = deploymentConfigExtension;
        }
        /// <summary>
        /// Calls one Init method for each application flag present, in the fixed order below, so a
        /// combined value can run several methods and later ones may overwrite fields set earlier.
        /// It then adjusts echo-sounder transmit frequencies through the resolver and copies
        /// salinity and sound velocity onto the plan.
        /// </summary>
        public void Initialize(int configIdx, DeployConfigConditionResolver conditionResolver)
        {
            // High-resolution burst needs both the ExtBurstHR application flag and the slot's own
            // BurstHR or BurstHR5 switch.
            bool burstHr = applicationConfig.Application.HasFlag(Application.ExtBurstHR) && applicationConfig.BurstHR;
            bool burstHr5 = applicationConfig.Application.HasFlag(Application.ExtBurstHR) && applicationConfig.BurstHR5;
            bool echo = applicationConfig.Application.HasFlag(Application.ExtBurstEchoSounder);
            // Wave processing is passed only to the three wave burst modes; every other mode
            // passes false.
            bool waveProc = applicationConfig.WaveProcessing;
            if (applicationConfig.Application.HasFlag(Application.Avg)) { InitAvg(0, echo); }
            if (applicationConfig.Application.HasFlag(Application.AvgIce)) { InitAvgIce(false); }
            if (applicationConfig.Application.HasFlag(Application.AvgIceThick)) { InitAvgIce(true); }
            if (applicationConfig.Application.HasFlag(Application.AvgFine)) { InitAvgFine(); }
            // The coarse mode uses the default arguments, so slot index 0 and echo off, unlike the
            // Avg mode which passes echo.
            if (applicationConfig.Application.HasFlag(Application.AvgCoarse)) { InitAvg(); }
            if (applicationConfig.Application.HasFlag(Application.AvgBottomTrack)) { InitAvgBottomTrack(configIdx); }
            // The positional arguments are beam count, vertical beam, wave, altimeter and tide;
            // e.g. the 5-beam wave mode passes 5, true, true, true, false.
            if (applicationConfig.Application.HasFlag(Application.Burst4Beams)) { InitTurbulence(configIdx, 4, false, false, false, false, burstHr, burstHr5, echo, false); }
            if (applicationConfig.Application.HasFlag(Application.Burst5Beams)) { InitTurbulence(configIdx, 5, true, false, false, false, burstHr, burstHr5, echo, false); }
            if (applicationConfig.Application.HasFlag(Application.BurstVerticalBeam)) { InitTurbulence(configIdx, 1, true, false, false, false, burstHr, burstHr5, echo, false); }
            if (applicationConfig.Application.HasFlag(Application.BurstWaves)) { InitTurbulence(configIdx, 4, false, true, true, false, burstHr, burstHr5, echo, waveProc); }
            if (applicationConfig.Application.HasFlag(Application.BurstWaveHeight)) { InitTurbulence(configIdx, 4, false, true, true, false, burstHr, burstHr5, echo, waveProc); }
            if (applicationConfig.Application.HasFlag(Application.BurstWaves5Beams)) { InitTurbulence(configIdx, 5, true, true, true, false, burstHr, burstHr5, echo, waveProc); }
            if (applicationConfig.Application.HasFlag(Application.BurstIceThickness)) { InitTurbulence(configIdx, 1, true, false, true, false, burstHr, burstHr5, echo, false); }
            if (applicationConfig.Application.HasFlag(Application.BurstTide)) { InitTurbulence(configIdx, 1, true, false, true, true, burstHr, burstHr5, echo, false); }
            if (applicationConfig.Application.HasFlag(Application.BurstEchoSounder)) { InitTurbulence(configIdx, 1, true, false, false, false, burstHr, burstHr5, echo, false); }
            // The altimeter burst is the only mode passing vel as false; every other mode keeps
            // the default true.
            if (applicationConfig.Application.HasFlag(Application.BurstAltimeter)) { InitTurbulence(configIdx, 5, true, false, true, false, burstHr, burstHr5, echo, false, false); }
            // Applies only when an echo-sounder flag was set and some Init method actually created
            // the echo-sounder config.
            if (echo && echoSounderConfig != null)
            {
                if (echoSounderConfig.PulseCompFreq1)
                {
                    // For each frequency with pulse compression enabled, the transmit frequency is
                    // raised to the top of the range the resolver allows for that property.
                    var range = conditionResolver.GetRange<float>(() => echoSounderConfig.XmitFreq1, true);
                    echoSounderConfig.XmitFreq1 = range.Max;
                }
                if (echoSounderConfig.PulseCompFreq2)
                {
                    var range = conditionResolver.GetRange<float>(() => echoSounderConfig.XmitFreq2, true);
                    echoSounderConfig.XmitFreq2 = range.Max;
                }
                if (echoSounderConfig.PulseCompFreq3)
                {
                    var range = conditionResolver.GetRange<float>(() => echoSounderConfig.XmitFreq3, true);
                    echoSounderConfig.XmitFreq3 = range.Max;
                }
            }
            // Throws if no Init method created the plan; the sound velocity copied is the numeric
            // value, not the measured or fixed choice.
            planConfig.Salinity = (float)applicationConfig.Salinity;
            planConfig.SoundVelocity = (float)applicationConfig.SoundVelocityValue;
        }
        protected abstract void InitAvg(int configIdx = 0, bool echo = false);
        protected abstract void InitAvgFine();
        protected abstract void InitAvgIce(bool altimeter);
        protected abstract void InitAvgBottomTrack(int configIdx = 0);
        protected abstract void InitTurbulence(int configIdx, int beams, bool verticalBeam, bool wave, bool altimeter, bool tide, bool hr = false, bool hr5 = false, bool echo = false, bool waveProc = false, bool vel = true);
        public BTConfig BTConfig { get => btConfig; set => btConfig = value; }
        public TmAvgConfig TmAvgConfig { get => tmavgConfig; set => tmavgConfig = value; }
        public TmBottomTrackConfig TmBtConfig { get => tmbtConfig; set => tmbtConfig = value; }
        public PlanConfig PlanConfig { get => planConfig; set => planConfig = value; }
        public ProfileConfig ProfileConfig { get => profileConfig; set => profileConfig = value; }
        public BurstConfig BurstConfig { get => burstConfig; set => burstConfig = value; }
        public BurstHrConfig BurstHrConfig { get => burstHrConfig; set => burstHrConfig = value; }
        public EchoSounderConfig EchoSounderConfig { get => echoSounderConfig; set => echoSounderConfig = value; }
        public WaveProcessingConfig WaveProcessingConfig { get => waveProcessingConfig; set => waveProcessingConfig = value; }
        public TmWaveConfig TmWaveConfig { get => tmWaveConfig; set => tmWaveConfig = value; }
        /// <summary>
        /// True once an Init method has created the plan config.
        /// </summary>
        protected bool PlanInitialized()
        {
            return PlanConfig != null;
        }
        /// <summary>
        /// Single is 0 and Concurrent takes 1 from implicit numbering.
        /// </summary>
        protected enum ApplicationMode
        {
            Single = 0,
            Concurrent
        }
    }
}
