/*
 * Exposes the burst, altimeter, echo-sounder and wave settings of one deployment-wizard page for
 * data binding, reading and writing the configuration objects passed to the constructor. The
 * constructor wraps each numeric setting in a MinMaxValue built from six delegates: value getter,
 * value setter, min getter, min setter, max getter and max setter. Most bounds come from the
 * condition resolver, and some are tightened by rules about instrument type, frequency and
 * application. Most plain property setters write the configuration and then broadcast
 * "ModeParameterChanged" through the wizard mediator. MessageNotification handles the incoming
 * notification by re-applying the Signature250 sampling-rate rule and raising change events so the
 * bound controls re-read every value. Raw-echo and wave-processing wrappers exist only when their
 * show flags are true at construction, so code that uses them checks for null first.
 */
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Data;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// Binds the turbulence/burst wizard page to shared configuration objects. The class holds no
    /// copies of the settings, so every read or write goes straight to the referenced configuration
    /// objects, and other pages holding the same objects see the changes.
    /// </summary>
    public class TurbulenceVM : ContentViewModel
    {
        /// <summary>
        /// Source of the instrument name and licences, read by InstrumentType and the licence
        /// properties.
        /// </summary>
        AD2CPConfiguration ad2CPConfiguration;
        /// <summary>
        /// Holds frequency, burst interval and the burst/profile enable flags that several bounds
        /// and rules depend on.
        /// </summary>
        PlanConfig planConfig;
        /// <summary>
        /// Main target of most wrappers and setters, including blanking distance, cell size,
        /// samples, sampling rate, power level and altimeter settings.
        /// </summary>
        BurstConfig burstConfig;
        /// <summary>
        /// May be null, so every echo-sounder property guards against it. A zero frequency marks an
        /// inactive echogram, and a zero raw-recording count marks raw storage as off.
        /// </summary>
        EchoSounderConfig echoSounderConfig;
        /// <summary>
        /// May be null. Mode, mounting height and band separation frequency live here, and Enable
        /// is used by AdjustSamples.
        /// </summary>
        WaveProcessingConfig waveProcessingConfig;
        /// <summary>
        /// May be null, in which case the telemetry getters return fixed defaults and their setters
        /// do nothing.
        /// </summary>
        TmWaveConfig tmWaveConfig;
        /// <summary>
        /// Holds derived and wizard-only values such as desired range, end profile, measurement
        /// load and the list of valid burst intervals.
        /// </summary>
        DeploymentConfigExtension deploymentConfigExtension;
        /// <summary>
        /// Supplies the minimum firmware versions compared in the Has*Firmware properties.
        /// </summary>
        CoreContext coreContext;

        /// <summary>
        /// Each MinMaxValue below is built once in the constructor and disposed in Dispose. Its
        /// bounds are delegates, so they can follow later configuration changes.
        /// </summary>
        MinMaxValue<float> profileStart;
        MinMaxValue<float> profileEnd;
        MinMaxValue<float> cellSize;
        MinMaxValue<ushort> measurementInterval;
        MinMaxValue<uint> samples;
        ListCollectionView samplingRateOptions;
        ListCollectionView burstIntervalOptions;
        MinMaxValue<float> altimeterStart;
        MinMaxValue<float> altimeterEnd;
        MinMaxValue<float> powerLevel;
        MinMaxValue<float> measurementLoad;
        MinMaxValue<ulong> rawAltimeterRecording;
        MinMaxValue<float> rawEchoRecordingFreq1;
        MinMaxValue<float> rawEchoRecordingFreq2;
        MinMaxValue<float> rawEchoRecordingFreq3;
        MinMaxValue<float> mountingHeight;
        MinMaxValue<float> bandSeparationFrequency;
        /// <summary>
        /// Carries the selected application flags, mounting, BurstHR flags and the wave-processing
        /// switch that decide which options are shown.
        /// </summary>
        ApplicationConfig appdeploymentConfig;
        /// <summary>
        /// Answers range and value-list queries for configuration properties given as expressions,
        /// such as the range of burstConfig.CellSize.
        /// </summary>
        DeployConfigConditionResolver conditionResolver;

        /// <summary>
        /// Set from the constructor argument. The three read-only flags below are derived from it
        /// and the burst application only once, in the constructor.
        /// </summary>
        bool isAlternating;
        bool isAlternatingReadOnly;
        bool isAlternatingBurstReadOnly;
        bool isAlternatingBurstAltimeterReadOnly;

        /// <summary>
        /// Argument order matters only for the derived flags: the read-only flags use BurstApp,
        /// which reads appdeploymentConfig, so that field must be assigned first.
        /// </summary>
        public TurbulenceVM(AD2CPConfiguration ad2CPConfiguration, PlanConfig planConfig, BurstConfig burstConfig, EchoSounderConfig echoSounderConfig, WaveProcessingConfig waveProcessingConfig, TmWaveConfig tmWaveConfig, DeploymentConfigExtension deploymentConfigExtension, ApplicationConfig appdeploymentConfig, DeployConfigConditionResolver conditionResolver, bool isAlternating, CoreContext coreContext)
        {
            this.ad2CPConfiguration = ad2CPConfiguration;
            this.conditionResolver = conditionResolver;
            this.planConfig = planConfig;
            this.burstConfig = burstConfig;
            this.echoSounderConfig = echoSounderConfig;
            this.waveProcessingConfig = waveProcessingConfig;
            this.tmWaveConfig = tmWaveConfig;
            this.appdeploymentConfig = appdeploymentConfig;
            this.deploymentConfigExtension = deploymentConfigExtension;
            this.isAlternating = isAlternating;
            // True when alternating and the burst application is the altimeter one.
            isAlternatingBurstAltimeterReadOnly = this.isAlternating && this.BurstApp == Application.BurstAltimeter;
            // True when alternating, the burst application is waves, wave height or tide, and
            // profiling is also enabled in the plan.
            isAlternatingBurstReadOnly = this.isAlternating && (this.BurstApp == Application.BurstWaves || this.BurstApp == Application.BurstWaveHeight || this.BurstApp == Application.BurstTide) && planConfig.ProfileEnabled;
            // Combined flag that is true if either specific read-only case holds.
            isAlternatingReadOnly = isAlternatingBurstReadOnly || isAlternatingBurstAltimeterReadOnly;
            this.coreContext = coreContext;

            // Profile start maps to the blanking distance. Its maximum is the smaller of the
            // resolver maximum and the desired range, so the start cannot be set past the current
            // profile end. Example: a resolver max of 5 and a desired range of 3 give a max of 3.
            // The empty min and max setters mean bound assignments have no effect.
            profileStart = new MinMaxValue<float>(
                () => burstConfig.BlankingDistance,
                value => burstConfig.BlankingDistance = value,
                () => conditionResolver.GetRange(() => burstConfig.BlankingDistance).Min,
                x => { },
                () => Math.Min(conditionResolver.GetRange(() => burstConfig.BlankingDistance).Max, deploymentConfigExtension.BurstDesiredRange),
                x => { });

            // Profile end is the desired range rounded to one decimal, and the end-profile value
            // is stored as 1.1 times that, rounded. Example: 12.34 stores 12.3 and
            // Math.Round(13.574, 1) = 13.6. The maximum is floor(max profile range / 1.1), which
            // keeps 1.1× the end within the instrument's range: a range of 30 gives floor(27.27) =
            // 27, and 27 × 1.1 = 29.7. The minimum is the blanking distance, so the end cannot
            // fall below the start.
            profileEnd = new MinMaxValue<float>(
                () => deploymentConfigExtension.BurstDesiredRange,
                x => { deploymentConfigExtension.BurstDesiredRange = (float)Math.Round(x, 1); deploymentConfigExtension.BurstEndProfile = (float)Math.Round(x * 1.1, 1); },
                () => burstConfig.BlankingDistance,
                x => { },
                () => (float)Math.Floor(BBPShared.GetMaxProfRange(planConfig.Frequency) / 1.1),
                x => { });

            // Cell size range comes entirely from the resolver.
            cellSize = new MinMaxValue<float>(
                () => burstConfig.CellSize,
                value => burstConfig.CellSize = value,
                () => conditionResolver.GetRange(() => burstConfig.CellSize).Min,
                x => { },
                () => conditionResolver.GetRange(() => burstConfig.CellSize).Max,
                x => { });

            // Measurement interval is the plan's burst interval with resolver bounds. The
            // BurstInterval property below writes the same field without these bounds.
            measurementInterval = new MinMaxValue<ushort>(
                () => planConfig.BurstInterval,
                x => planConfig.BurstInterval = x,
                () => conditionResolver.GetRange(() => planConfig.BurstInterval).Min,
                x => { },
                () => conditionResolver.GetRange(() => planConfig.BurstInterval).Max,
                x => { });

            // The lower bound is raised to at least 1, so a zero resolver minimum cannot allow
            // zero samples. SampleStep switches on whether NSamples exceeds 1.
            samples = new MinMaxValue<uint>(
               () => burstConfig.NSamples,
                x => burstConfig.NSamples = x,
                () => Math.Max(conditionResolver.GetRange(() => burstConfig.NSamples).Min, 1),
                x => { },
                () => conditionResolver.GetRange(() => burstConfig.NSamples).Max,
                x => { });

            // PowerLevel
            var powerLevelMax = conditionResolver.GetRange(() => burstConfig.PowerLevel, true).Max;
            // For instruments below 500 (units as used by planConfig.Frequency), ice-thickness
            // bursts or surface-buoy mounting cap the power level at -6.
            if (planConfig.Frequency < 500) // Only for lower frequency instruments
            {
                // Checked as a flag, so the cap applies whenever BurstIceThickness is among the
                // selected applications, not only when it is the sole one.
                if (appdeploymentConfig.Application.HasFlag(Application.BurstIceThickness) ||
                    appdeploymentConfig.Mounting == Mounting.SurfaceBuoy)
                {
                    // Math.Min keeps any lower resolver maximum. Example: a resolver max of 0
                    // becomes -6, and -9 stays -9.
                    powerLevelMax = Math.Min(powerLevelMax, -6);
                }
            }

            // Signature250 powerlevel restrictions
            if (planConfig.Frequency <= 250 && planConfig.BurstEnabled)
            {
                // Applies the same -6 ceiling through Math.Min.
                powerLevelMax = Math.Min(powerLevelMax, -6);
            }

            // Clamps the stored power level down to the cap before the wrapper is built, so the
            // initial value is within range. The max delegate returns this value computed once, so
            // later frequency or application changes do not move it until the page is rebuilt.
            burstConfig.PowerLevel = Math.Min(burstConfig.PowerLevel, powerLevelMax);

            // Only the maximum is the locally computed cap. The minimum is still read from the
            // resolver on demand.
            powerLevel = new MinMaxValue<float>(
                () => burstConfig.PowerLevel,
                x => burstConfig.PowerLevel = x,
                () => conditionResolver.GetRange(() => burstConfig.PowerLevel).Min,
                x => { },
                () => powerLevelMax,
                x => { });

            // Measurement load is a percentage with fixed bounds of 0 to 100.
            measurementLoad = new MinMaxValue<float>(
                () => deploymentConfigExtension.BurstMeasurementLoad,
                x => deploymentConfigExtension.BurstMeasurementLoad = x,
                () => 0,
                x => { },
                () => 100,
                x => { });

            // RawAltimeterRecording
            rawAltimeterRecording = new MinMaxValue<ulong>(
                () =>
                {
                    // Takes into account altimeter interval restrictions.
                    var min = this.HasEchoSounderLicense ? planConfig.BurstInterval : Math.Max(planConfig.BurstInterval, (ushort)60);
                    // The getter enforces a minimum as a side effect. The stored count of burst
                    // intervals is raised to at least ceil(min / interval) using integer division.
                    // Example: no echo-sounder licence and an interval of 20 gives min 60 and (60
                    // + 20 - 1) / 20 = 3, so the count is at least 3 and the value shown is 60
                    // seconds. With the licence, min equals the interval and the count is at least
                    // 1. BurstInterval must be non-zero because it is the divisor.
                    burstConfig.RawAltimeterRecording = (ushort)Math.Max(burstConfig.RawAltimeterRecording, (min + planConfig.BurstInterval - 1) / planConfig.BurstInterval);
                    // Exposes seconds, count × interval, rather than the stored count.
                    return (ulong)(burstConfig.RawAltimeterRecording * planConfig.BurstInterval);
                },
                x =>
                {
                    // Converts requested seconds back into a whole count of intervals. Raising a
                    // value steps the count up until the product reaches at least x, so it rounds
                    // up. Example: interval 20, count 3 (60 s) and x = 70 gives count 4 (80 s).
                    if (x > (ulong)burstConfig.RawAltimeterRecording * (ulong)planConfig.BurstInterval)
                    {
                        // Counts up one step at a time until the product reaches at least x.
                        while (x > (ulong)burstConfig.RawAltimeterRecording * (ulong)planConfig.BurstInterval)
                        {
                            // Plain increment of the stored ushort count.
                            burstConfig.RawAltimeterRecording++;
                        }
                    }
                    else if (x < (ulong)burstConfig.RawAltimeterRecording * (ulong)planConfig.BurstInterval)
                    {
                        // Lowering a value steps the count down until the product is at most x, so
                        // it rounds down. Example: from 60 s with interval 20, x = 50 gives count
                        // 2 (40 s). The loop stops at count 0 at the latest, since 0 is not above
                        // any x.
                        while (x < (ulong)burstConfig.RawAltimeterRecording * (ulong)planConfig.BurstInterval)
                        {
                            // Plain decrement of the stored ushort count.
                            burstConfig.RawAltimeterRecording--;
                        }
                    }
                },
                () => this.HasEchoSounderLicense ? planConfig.BurstInterval : Math.Max(planConfig.BurstInterval, (ushort)60),
                x => { },
                () => (ulong)conditionResolver.GetRange(() => burstConfig.RawAltimeterRecording).Max * (ulong)planConfig.BurstInterval,
                x => { });
               
            // AltimeterStart
            altimeterStart = new MinMaxValue<float>(
               () => burstConfig.AltimeterStart,
                value => burstConfig.AltimeterStart = value,
                () => conditionResolver.GetRange(() => burstConfig.AltimeterStart).Min,
                x => { },
                () => conditionResolver.GetRange(() => burstConfig.AltimeterStart).Max,
                x => { });

            // AltimeterEnd
            altimeterEnd = new MinMaxValue<float>(
                () => burstConfig.AltimeterEnd,
                x => burstConfig.AltimeterEnd = x,
                () => conditionResolver.GetRange(() => burstConfig.AltimeterEnd).Min,
                x => { },
                () => conditionResolver.GetRange(() => burstConfig.AltimeterEnd).Max,
                x => { });

            // Raw-echo wrappers are created only if the options are visible when the page is
            // built. Otherwise the fields stay null, which AdjustSamples and Dispose allow for.
            // Each value is RawRecordingFreqN × SampleStep, the time between stored raw samples. A
            // count of 0 means raw storage is off, and the getter then shows one sample step. The
            // minimum is fixed at 1 and the maximum is the resolver's maximum count times the
            // sample step.
            if (ShowEchoSounderRawDataOptions)
            {
                // RawEchoRecordingFreq1
                rawEchoRecordingFreq1 = new MinMaxValue<float>(
                    () => echoSounderConfig.RawRecordingFreq1 != 0 ? echoSounderConfig.RawRecordingFreq1 * SampleStep : SampleStep,
                    x =>
                    {
                        // The setter changes nothing while raw storage is off, so the value can
                        // only be edited after Echogram1StoreRawData has set a non-zero count.
                        if (echoSounderConfig.RawRecordingFreq1 != 0)
                        {
                            // Rounds up to a whole number of sample steps. Example: SampleStep 0.5
                            // (2 Hz), count 4 (2.0) and x = 3.1 gives count 7 (3.5).
                            if (x > echoSounderConfig.RawRecordingFreq1 * SampleStep)
                            {
                                // Steps the count up until count × SampleStep reaches at least x.
                                while (x > echoSounderConfig.RawRecordingFreq1 * SampleStep)
                                {
                                    // Plain increment of the stored count.
                                    echoSounderConfig.RawRecordingFreq1++;
                                }
                            }
                            else if (x < echoSounderConfig.RawRecordingFreq1 * SampleStep)
                            {
                                // Rounds down. Example: SampleStep 0.5 and x = 1.2 gives count 2
                                // (1.0).
                                while (x < echoSounderConfig.RawRecordingFreq1 * SampleStep)
                                {
                                    // Plain decrement of the stored count.
                                    echoSounderConfig.RawRecordingFreq1--;
                                }
                            }
                        }
                    },
                    () => 1,
                    x => { },
                    () => conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq1).Max * SampleStep,
                    x => { });

                // RawEchoRecordingFreq2
                rawEchoRecordingFreq2 = new MinMaxValue<float>(
                    () => echoSounderConfig.RawRecordingFreq2 != 0 ? echoSounderConfig.RawRecordingFreq2 * SampleStep : SampleStep,
                    x =>
                    {
                        // Same stepping as for echogram 1, applied to RawRecordingFreq2: no change
                        // while it is 0, round up when increasing, round down when decreasing.
                        if (echoSounderConfig.RawRecordingFreq2 != 0)
                        {
                            // Round-up branch for echogram 2.
                            if (x > echoSounderConfig.RawRecordingFreq2 * SampleStep)
                            {
                                while (x > echoSounderConfig.RawRecordingFreq2 * SampleStep)
                                {
                                    echoSounderConfig.RawRecordingFreq2++;
                                }
                            }
                            else if (x < echoSounderConfig.RawRecordingFreq2 * SampleStep)
                            {
                                // Round-down branch for echogram 2.
                                while (x < echoSounderConfig.RawRecordingFreq2 * SampleStep)
                                {
                                    echoSounderConfig.RawRecordingFreq2--;
                                }
                            }
                        }
                    },
                    () => 1,
                    x => { },
                    () => conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq2).Max * SampleStep,
                    x => { });

                // RawEchoRecordingFreq3
                rawEchoRecordingFreq3 = new MinMaxValue<float>(
                    () => echoSounderConfig.RawRecordingFreq3 != 0 ? echoSounderConfig.RawRecordingFreq3 * SampleStep : SampleStep,
                    x =>
                    {
                        // Same stepping as for echogram 1, applied to RawRecordingFreq3.
                        if (echoSounderConfig.RawRecordingFreq3 != 0)
                        {
                            // Round-up branch for echogram 3.
                            if (x > echoSounderConfig.RawRecordingFreq3 * SampleStep)
                            {
                                while (x > echoSounderConfig.RawRecordingFreq3 * SampleStep)
                                {
                                    echoSounderConfig.RawRecordingFreq3++;
                                }
                            }
                            else if (x < echoSounderConfig.RawRecordingFreq3 * SampleStep)
                            {
                                // Round-down branch for echogram 3.
                                while (x < echoSounderConfig.RawRecordingFreq3 * SampleStep)
                                {
                                    echoSounderConfig.RawRecordingFreq3--;
                                }
                            }
                        }
                    },
                    () => 1,
                    x => { },
                    () => conditionResolver.GetRange(() => echoSounderConfig.RawRecordingFreq3).Max * SampleStep,
                    x => { });
            }

            // Wave-processing wrappers follow the same rule as the raw-echo ones: built only when
            // visible at construction, otherwise left null.
            if (ShowWaveProcessingOptions)
            {
                // MountingHeight
                mountingHeight = new MinMaxValue<float>(
                    () => waveProcessingConfig.MountingHeight,
                    x => waveProcessingConfig.MountingHeight = x,
                    () => conditionResolver.GetRange(() => waveProcessingConfig.MountingHeight).Min,
                    x => { },
                    () => conditionResolver.GetRange(() => waveProcessingConfig.MountingHeight).Max,
                    x => { });

                // BandSeparationFrequency
                bandSeparationFrequency = new MinMaxValue<float>(
                    () => waveProcessingConfig.BandSeparationFrequency,
                    x => waveProcessingConfig.BandSeparationFrequency = x,
                    () => conditionResolver.GetRange(() => waveProcessingConfig.BandSeparationFrequency).Min,
                    x => { },
                    () => conditionResolver.GetRange(() => waveProcessingConfig.BandSeparationFrequency).Max,
                    x => { });
            }

            // Runs last because both calls read configuration fields assigned above. They align
            // the coordinate system with the wave mode and apply the Signature250 multi-echogram
            // sampling-rate rule before the page is first shown.
            UpdateCoordinateSystemForWaveProcessingMode();
            RestrictSamplingRateForMultipleEchograms();
        }

        /// <summary>
        /// Recomputed on each read from the current application flags, so it reflects later changes
        /// to appdeploymentConfig.
        /// </summary>
        public Application BurstApp { get { return ApplicationConfigHelper.GetBurstApplication(appdeploymentConfig.Application); } }

        /// <summary>
        /// Visible only for echo-sounder applications, internal or external. Signature100 qualifies
        /// unconditionally, while Signature250, 500 and 1000 also need the raw-echo-sounder
        /// firmware.
        /// </summary>
        public bool ShowEchoSounderRawDataOptions
        {
            get
            {
                // Either echo-sounder flag is enough to continue to the instrument check.
                if (appdeploymentConfig.Application.HasFlag(Application.BurstEchoSounder) || appdeploymentConfig.Application.HasFlag(Application.ExtBurstEchoSounder))
                {
                    // Any other instrument type falls through to false.
                    if (this.InstrumentType == InstrumentType.Signature100 || (this.InstrumentType == InstrumentType.Signature250 && this.HasRawEchoSounderFirmware) || (this.InstrumentType == InstrumentType.Signature500 && this.HasRawEchoSounderFirmware) || (this.InstrumentType == InstrumentType.Signature1000 && this.HasRawEchoSounderFirmware))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Requires a wave application flag, a Signature250, 500 or 1000, wave processing switched
        /// on in the application config and the wave-processing licence. Only then does the
        /// firmware check decide.
        /// </summary>
        public bool ShowWaveProcessingOptions
        {
            get
            {
                // Signature100 cannot have waves enabled.
                if ((appdeploymentConfig.Application.HasFlag(Application.BurstWaves) ||
                    appdeploymentConfig.Application.HasFlag(Application.BurstWaves5Beams) ||
                    appdeploymentConfig.Application.HasFlag(Application.BurstWaveHeight)) &&
                    (this.InstrumentType == InstrumentType.Signature250 || this.InstrumentType == InstrumentType.Signature500 || this.InstrumentType == InstrumentType.Signature1000) &&
                    appdeploymentConfig.WaveProcessing &&
                    this.HasWaveProcessingLicense)
                {
                    // The firmware check is evaluated last, only after all other conditions hold.
                    return this.HasWaveProcessingFirmware;
                }
                return false;
            }
        }

        /// <summary>
        /// True for high-resolution 4-beam or 5-beam bursts, vertical-beam HR5, echo sounder on
        /// instruments other than Signature100, or any altimeter burst. Any Signature100 also
        /// returns true through the second branch.
        /// </summary>
        public bool RangeCollapsed
        {
            get
            {
                // The 5-beam case needs both BurstHR and BurstHR5, while the vertical-beam case
                // needs only BurstHR5.
                if ((appdeploymentConfig.Application.HasFlag(Application.Burst4Beams) && appdeploymentConfig.BurstHR)
                    || (appdeploymentConfig.Application.HasFlag(Application.Burst5Beams) && appdeploymentConfig.BurstHR && appdeploymentConfig.BurstHR5)
                    || (appdeploymentConfig.Application.HasFlag(Application.BurstVerticalBeam) && appdeploymentConfig.BurstHR5)
                    || (appdeploymentConfig.Application.HasFlag(Application.BurstEchoSounder) && this.InstrumentType != InstrumentType.Signature100)
                    || ((appdeploymentConfig.Application.HasFlag(Application.BurstAltimeter))))
                    return true;
                else if (this.InstrumentType == InstrumentType.Signature100)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// An echogram counts as enabled when its frequency is non-zero. A null echo-sounder config
        /// reports all three as disabled.
        /// </summary>
        public bool Echogram1Enabled { get { return echoSounderConfig != null && echoSounderConfig.Frequency1 != 0; } }
        public bool Echogram2Enabled { get { return echoSounderConfig != null && echoSounderConfig.Frequency2 != 0; } }
        public bool Echogram3Enabled { get { return echoSounderConfig != null && echoSounderConfig.Frequency3 != 0; } }

        /// <summary>
        /// Enables raw echo data recording.
        /// </summary>
        [Description("Enables raw echo data recording.")]
        public bool Echogram1StoreRawData
        {
            // Raw storage is reported on whenever the stored count is non-zero.
            get
            {
                if (echoSounderConfig != null)
                {
                    return !echoSounderConfig.RawRecordingFreq1.Equals(0);
                }
                else
                    return false;
            }
            set
            {
                // Enabling sets the count to 1 only if it was 0, then increases it until count ×
                // SampleStep is at least 1, so stored raw samples are at least one second apart.
                // Example: SampleStep 0.25 (4 Hz) gives count 4. An existing non-zero count is
                // kept. Disabling writes 0. The mediator notification is sent in every case, even
                // when the echo-sounder config is null.
                if (value)
                {
                    if (echoSounderConfig != null)
                    {
                        if (echoSounderConfig.RawRecordingFreq1.Equals(0))
                        {
                            // Starts from one sample step before widening to the one-second
                            // minimum.
                            echoSounderConfig.RawRecordingFreq1 = 1;

                            // Example: at 8 Hz the step is 0.125, so the count becomes 8.
                            while (echoSounderConfig.RawRecordingFreq1 * SampleStep < 1)
                            {
                                echoSounderConfig.RawRecordingFreq1++;
                            }
                        }
                    }
                }
                else
                {
                    if (echoSounderConfig != null)
                    {
                        // Zero is the off value that the getter and the wrapper setter test for.
                        echoSounderConfig.RawRecordingFreq1 = 0;
                    }
                }
                // The source is this page, unlike the SamplingRate and BurstInterval setters,
                // which pass null.
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Enables raw echo data recording.
        /// </summary>
        [Description("Enables raw echo data recording.")]
        public bool Echogram2StoreRawData
        {
            // Same logic as Echogram1StoreRawData, applied to RawRecordingFreq2.
            get
            {
                if (echoSounderConfig != null)
                {
                    return !echoSounderConfig.RawRecordingFreq2.Equals(0);
                }
                else
                    return false;
            }
            set
            {
                // Enabling keeps a non-zero count and widens a new one to at least one second.
                // Disabling writes 0.
                if (value)
                {
                    if (echoSounderConfig != null)
                    {
                        if (echoSounderConfig.RawRecordingFreq2.Equals(0))
                        {
                            echoSounderConfig.RawRecordingFreq2 = 1;

                            while (echoSounderConfig.RawRecordingFreq2 * SampleStep < 1)
                            {
                                echoSounderConfig.RawRecordingFreq2++;
                            }
                        }
                    }
                }
                else
                {
                    if (echoSounderConfig != null)
                    {
                        echoSounderConfig.RawRecordingFreq2 = 0;
                    }
                }
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Enables raw echo data recording.
        /// </summary>
        [Description("Enables raw echo data recording.")]
        public bool Echogram3StoreRawData
        {
            // Same logic as Echogram1StoreRawData, applied to RawRecordingFreq3.
            get
            {
                if (echoSounderConfig != null)
                {
                    return !echoSounderConfig.RawRecordingFreq3.Equals(0);
                }
                else
                    return false;
            }
            set
            {
                // Enabling keeps a non-zero count and widens a new one to at least one second.
                // Disabling writes 0.
                if (value)
                {
                    if (echoSounderConfig != null)
                    {
                        if (echoSounderConfig.RawRecordingFreq3.Equals(0))
                        {
                            echoSounderConfig.RawRecordingFreq3 = 1;

                            while (echoSounderConfig.RawRecordingFreq3 * SampleStep < 1)
                            {
                                echoSounderConfig.RawRecordingFreq3++;
                            }
                        }
                    }
                }
                else
                {
                    if (echoSounderConfig != null)
                    {
                        echoSounderConfig.RawRecordingFreq3 = 0;
                    }
                }
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Specifies how often the instrument will
        /// store raw echo data to the recorder.
        /// </summary>
        [Description("Specifies how often the instrument will\r\nstore raw echo data to the recorder.")]
        public MinMaxValue<float> RawEchoRecordingFreq1 { get => rawEchoRecordingFreq1; set => rawEchoRecordingFreq1 = value; }

        /// <summary>
        /// Specifies how often the instrument will
        /// store raw echo data to the recorder.
        /// </summary>
        [Description("Specifies how often the instrument will\r\nstore raw echo data to the recorder.")]
        public MinMaxValue<float> RawEchoRecordingFreq2 { get => rawEchoRecordingFreq2; set => rawEchoRecordingFreq2 = value; }

        /// <summary>
        /// Specifies how often the instrument will
        /// store raw echo data to the recorder.
        /// </summary>
        [Description("Specifies how often the instrument will\r\nstore raw echo data to the recorder.")]
        public MinMaxValue<float> RawEchoRecordingFreq3 { get => rawEchoRecordingFreq3; set => rawEchoRecordingFreq3 = value; }

        /// <summary>
        /// Resolved on every read from the instrument name in the configuration's info block.
        /// </summary>
        public InstrumentType InstrumentType { get { return InstrumentId.GetType(ad2CPConfiguration.BBPInfo.Id.InstrumentName); } }
        /// <summary>
        /// Passed through from the deployment extension without change.
        /// </summary>
        public double RangeStep { get { return deploymentConfigExtension.RangeStep; } }

        /// <summary>
        /// Time between samples in seconds. With more than one sample per burst it is 1 /
        /// SamplingRate, for example 0.125 at 8 Hz. With one sample or fewer it is the burst
        /// interval. A sampling rate of 0 yields float infinity rather than an exception, because
        /// of the float cast.
        /// </summary>
        public float SampleStep
        {
            get
            {
                // Depends on NSamples, so changing Samples can switch SampleStep between the two
                // formulas.
                if (burstConfig.NSamples > 1)
                    return 1 / (float)burstConfig.SamplingRate;
                else
                    return planConfig.BurstInterval;
            }
        }

        /// <summary>
        /// The setter only stores the flag. The read-only flags are not recomputed and no change
        /// event is raised.
        /// </summary>
        public bool IsAlternating
        {
            get { return isAlternating; }
            set { isAlternating = value; }
        }

        /// <summary>
        /// Set in the constructor as the OR of the two specific read-only flags. Writing it here
        /// does not change those two flags.
        /// </summary>
        public bool IsAlternatingReadOnly
        {
            get { return isAlternatingReadOnly; }
            set { isAlternatingReadOnly = value; }
        }

        /// <summary>
        /// The setter stores the value with no notification.
        /// </summary>
        public bool IsAlternatingBurstReadOnly
        {
            get { return isAlternatingBurstReadOnly; }
            set { isAlternatingBurstReadOnly = value; }
        }

        /// <summary>
        /// The setter stores the value with no notification.
        /// </summary>
        public bool IsAlternatingBurstAltimeterReadOnly
        {
            get { return isAlternatingBurstAltimeterReadOnly; }
            set { isAlternatingBurstAltimeterReadOnly = value; }
        }

        /// <summary>
        /// Specifies the distance to the start
        /// of the profiling range.
        /// </summary>
        [Description("Specifies the distance to the start\r\nof the profiling range.")]
        public MinMaxValue<float> ProfileStart { get => profileStart; set => profileStart = value; }

        /// <summary>
        /// Specifies the vertical length of each depth cell in the profile.
        /// Standard deviation (accuracy) of the velocity measurements is
        /// inversely proportional to the depth cell size (larger depth cells
        /// give smaller standard deviations.
        /// </summary>
        [Description("Specifies the vertical length of each depth cell in the profile.\r\nStandard deviation (accuracy) of the velocity measurements is\r\ninversely proportional to the depth cell size (larger depth cells\r\ngive smaller standard deviations.")]
        public MinMaxValue<float> CellSize { get => cellSize; set => cellSize = value; }

        /// <summary>
        /// Specifies the distance to the end
        /// of the profiling range.
        /// </summary>
        [Description("Specifies the distance to the end\r\nof the profiling range.")]
        public MinMaxValue<float> ProfileEnd { get => profileEnd; set => profileEnd = value; }

        /// <summary>
        /// Specifies the assumed range of the along beam
        /// velocities anticipated during the deployment.
        /// </summary>
        [Description("Specifies the assumed range of the along beam\r\nvelocities anticipated during the deployment.")]
        public float VelocityRange
        {
            // Writes go straight to the burst config and are broadcast so other pages re-read
            // dependent values.
            get { return burstConfig.VelocityRange; }
            set
            {
                burstConfig.VelocityRange = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Specifies the assumed range of the vertical
        /// velocities anticipated during the deployment.
        /// </summary>
        [Description("Specifies the assumed range of the vertical\r\nvelocities anticipated during the deployment.")]
        public float VerticalVelocityRange
        {
            // Maps to VelocityRange5, the vertical-beam velocity range.
            get { return burstConfig.VelocityRange5; }
            set
            {
                burstConfig.VelocityRange5 = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Specifies how much acoustic energy the
        /// instrument transmits into the water.
        /// </summary>
        [Description("Specifies how much acoustic energy the\r\ninstrument transmits into the water.")]
        public MinMaxValue<float> PowerLevel { get => powerLevel; set => powerLevel = value; }

        /// <summary>
        /// Specifies the relative time the instrument is
        /// actively collecting data within each second.
        /// </summary>
        [Description("Specifies the relative time the instrument is\r\nactively collecting data within each second.")]
        public MinMaxValue<float> MeasurementLoad { get => measurementLoad; set => measurementLoad = value; }

        /// <summary>
        /// Specifies that program will automatically calculate
        /// an appropriate measurement load based on the
        /// averaging interval for velocity data.
        /// </summary>
        [Description("Specifies that program will automatically calculate\r\nan appropriate measurement load based on the\r\naveraging interval for velocity data.")]
        public bool AutoMeasurementLoad
        {
            // The flag lives in the deployment extension. This page only stores it and broadcasts
            // the change.
            get { return deploymentConfigExtension.BurstAutoMeasurementLoad; }
            set
            {
                deploymentConfigExtension.BurstAutoMeasurementLoad = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Specifies the altimeter window start position.
        /// </summary>
        [Description("Specifies the altimeter window start position.")]
        public MinMaxValue<float> AltimeterStart { get => altimeterStart; set => altimeterStart = value; }

        /// <summary>
        /// Specifies the altimeter window end position.
        /// </summary>
        [Description("Specifies the altimeter window end position.")]
        public MinMaxValue<float> AltimeterEnd { get => altimeterEnd; set => altimeterEnd = value; }

        public float MeasurementLoadTick
        {
            // Stored and broadcast with no range check.
            get { return deploymentConfigExtension.BurstMeasurementLoadTick; }
            set
            {
                deploymentConfigExtension.BurstMeasurementLoadTick = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Specifies the coordinate system to use
        /// for velocity data.
        /// </summary>
        [Description("Specifies the coordinate system to use\r\nfor velocity data.")]
        public Calsatra.Core.Data.Models.CoordinateSystem CoordinateSystem
        {
            // Can also be overwritten by UpdateCoordinateSystemForWaveProcessingMode whenever wave
            // processing is on.
            get { return burstConfig.CoordSystem; }
            set
            {
                burstConfig.CoordSystem = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Specifies how often the instrument
        /// will collect data.
        /// </summary>
        [Description("Specifies how often the instrument\r\nwill collect data.")]
        public MinMaxValue<ushort> MeasurementInterval { get => measurementInterval; set => measurementInterval = value; }

        /// <summary>
        /// Specifies that the instrument will
        /// collect data continuously, without pause.
        /// </summary>
        [Description("Specifies that the instrument will\r\ncollect data continuously, without pause.")]
        public bool MeasurementContinuous
        {
            // Stored in the deployment extension and broadcast.
            get { return deploymentConfigExtension.BurstMeasurementContinuous; }
            set
            {
                deploymentConfigExtension.BurstMeasurementContinuous = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
            }
        }

        /// <summary>
        /// Specifies the number of samples to collect
        /// in each burst.
        /// </summary>
        [Description("Specifies the number of samples to collect\r\nin each burst.")]
        public MinMaxValue<uint> Samples { get => samples; set => samples = value; }

        /// <summary>
        /// True when wave processing is enabled or the burst application has any of the three wave
        /// flags.
        /// </summary>
        public bool UseDiscreteSampleSteps { get => WaveProcessingEnabled || BurstApp.HasFlag(Application.BurstWaves) || BurstApp.HasFlag(Application.BurstWaveHeight) || BurstApp.HasFlag(Application.BurstWaves5Beams); }

        /// <summary>
        /// Set by MessageNotification while the sampling-rate options list is replaced, so a
        /// SamplingRate write arriving during that refresh is ignored and the stored rate is kept.
        /// </summary>
        bool uiHelp_SamplingRateUpdating = false;
        /// <summary>
        /// Specifies the number of samples
        /// to collect per second.
        /// </summary>
        [Description("Specifies the number of samples\r\nto collect per second.")]
        public UInt16 SamplingRate
        {
            get { return burstConfig.SamplingRate; }
            set
            {
                // Writes are dropped while the options refresh is in progress.
                if (!uiHelp_SamplingRateUpdating)
                {
                    // The old rate is needed by AdjustSamples to convert the current sample count
                    // into a duration.
                    ushort previousSamplingRate = burstConfig.SamplingRate;
                    burstConfig.SamplingRate = value;

                    // SampleStep is derived from the rate, so its change is raised before samples
                    // and raw-echo counts are re-stepped.
                    OnPropertyChanged("SampleStep");
                    // Runs after the new rate is stored, so SampleStep already reflects it inside
                    // AdjustSamples.
                    AdjustSamples(previousSamplingRate);
                    // Broadcast with a null source, unlike most setters on this page.
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
                }
            }
        }

        /// <summary>
        /// Same guard as the sampling-rate flag, used while BurstIntervalOptions is refreshed.
        /// </summary>
        bool uiHelp_BurstIntervalUpdating = false;
        /// <summary>
        /// Specifies how often the instrument
        /// will collect data.
        /// </summary>
        [Description("Specifies how often the instrument\r\nwill collect data.")]
        public UInt16 BurstInterval
        {
            get { return planConfig.BurstInterval; }
            set
            {
                // Ignored while the burst-interval options list is being replaced.
                if (!uiHelp_BurstIntervalUpdating)
                {
                    // Written without range checks. The MeasurementInterval wrapper is the bounded
                    // path to the same field.
                    planConfig.BurstInterval = value;
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, null);
                }
            }
        }

        /// <summary>
        /// The first valid interval, or 1 when the list is empty. It is the true minimum only if
        /// the list is in ascending order.
        /// </summary>
        public UInt16 BurstIntervalMin
        {
            get
            {
                if (this.deploymentConfigExtension.ValidBurstIntervals.Count == 0)
                {
                    return 1;
                }
                else
                    return this.deploymentConfigExtension.ValidBurstIntervals.FirstOrDefault();
            }
        }

        /// <summary>
        /// The last valid interval, or UInt16.MaxValue when the list is empty. The same ordering
        /// assumption applies.
        /// </summary>
        public UInt16 BurstIntervalMax
        {
            get
            {
                if (this.deploymentConfigExtension.ValidBurstIntervals.Count == 0)
                {
                    return UInt16.MaxValue;
                }
                else
                    return this.deploymentConfigExtension.ValidBurstIntervals.LastOrDefault();
            }
        }

        /// <summary>
        /// Called after a sampling-rate change to keep dependent values consistent. For wave bursts
        /// the sample count follows the new rate. For echo-sounder bursts each active raw-recording
        /// count is widened so its interval stays at least one second.
        /// </summary>
        void AdjustSamples(ushort previousSamplingRate)
        {
            // Wave and wave-height bursts recompute Samples from a duration in seconds.
            if (BurstApp.HasFlag(Application.BurstWaves) || BurstApp.HasFlag(Application.BurstWaveHeight))
            {
                // With wave processing enabled and a known previous rate, the duration is NSamples
                // / previousRate using integer division. Otherwise it is 1024. Example: 2048
                // samples at 2 Hz gives 1024 s, and a new rate of 4 gives 4096 samples. A null
                // wave config also falls back to 1024.
                uint minsamples = waveProcessingConfig != null && waveProcessingConfig.Enable && previousSamplingRate > 0 ? burstConfig.NSamples / previousSamplingRate : 1024; ;
                // Written through the wrapper, which changes NSamples before the echo-sounder
                // checks below read SampleStep.
                Samples.Value = minsamples * burstConfig.SamplingRate;
            }
            // Checked independently, so an application with both wave and echo-sounder flags goes
            // through both adjustments.
            if (BurstApp.HasFlag(Application.BurstEchoSounder) || BurstApp.HasFlag(Application.ExtBurstEchoSounder))
            {
                // Counts only grow here. A coarser sample step is not answered by lowering a
                // count.
                if (Echogram1StoreRawData)
                {
                    // Example: a rate raised from 1 to 4 Hz with count 1 gives a step of 0.25, so
                    // the count becomes 4.
                    while (echoSounderConfig.RawRecordingFreq1 * SampleStep < 1)
                    {
                        echoSounderConfig.RawRecordingFreq1++;
                    }
                    // Pushes the new duration into the wrapper when it exists, which writes back
                    // through its round-up or round-down setter.
                    if (rawEchoRecordingFreq1 != null) rawEchoRecordingFreq1.Value = echoSounderConfig.RawRecordingFreq1 * SampleStep;
                }
                // Same widening for echogram 2.
                if (Echogram2StoreRawData)
                {
                    while (echoSounderConfig.RawRecordingFreq2 * SampleStep < 1)
                    {
                        echoSounderConfig.RawRecordingFreq2++;
                    }
                    // Updates the wrapper only if raw-echo options were built at construction.
                    if (rawEchoRecordingFreq2 != null) rawEchoRecordingFreq2.Value = echoSounderConfig.RawRecordingFreq2 * SampleStep;
                }
                // Same widening for echogram 3.
                if (Echogram3StoreRawData)
                {
                    while (echoSounderConfig.RawRecordingFreq3 * SampleStep < 1)
                    {
                        echoSounderConfig.RawRecordingFreq3++;
                    }
                    // Updates the wrapper only if raw-echo options were built at construction.
                    if (rawEchoRecordingFreq3 != null) rawEchoRecordingFreq3.Value = echoSounderConfig.RawRecordingFreq3 * SampleStep;
                }
            }
        }

        /// <summary>
        /// On a Signature250 with two or three echogram frequencies set, forces the burst sampling
        /// rate to 1 and returns true. In all other cases nothing changes and it returns false. It
        /// runs from the constructor, from MessageNotification and on every read of
        /// SamplingRateOptions.
        /// </summary>
        bool RestrictSamplingRateForMultipleEchograms()
        {
            // Other instruments, or a missing echo-sounder config, are never restricted.
            if (InstrumentType != InstrumentType.Signature250 || echoSounderConfig == null)
            {
                return false;
            }

            // Counts echograms whose frequency is non-zero, from 0 to 3.
            int activeEchograms = (Echogram1Enabled ? 1 : 0) + (Echogram2Enabled ? 1 : 0) + (Echogram3Enabled ? 1 : 0);
            // A single active echogram, or none, leaves the rate free.
            if (activeEchograms <= 1)
            {
                return false;
            }

            // Written directly to the config, so no property-changed event or mediator message is
            // raised here.
            burstConfig.SamplingRate = 1;
            return true;
        }

        /// <summary>
        /// For Signature100 only, replaces a burst interval that is not in the valid list with the
        /// list's first entry. An empty list yields the element type's default value.
        /// </summary>
        void ValidateBurstInterval()
        {
            if (InstrumentType == InstrumentType.Signature100)
            {
                var validIntervals = this.deploymentConfigExtension.ValidBurstIntervals;
                // Contains performs an exact match, so a nearby but unlisted interval is also
                // replaced.
                if (!validIntervals.Contains(planConfig.BurstInterval))
                    planConfig.BurstInterval = validIntervals.FirstOrDefault();
            }
        }

        /// <summary>
        /// Valid sampling rate values.
        /// </summary>
        public ListCollectionView SamplingRateOptions
        {
            // Builds a new view on each read. Reading it can also change the stored sampling rate
            // through the Signature250 rule.
            get
            {
                // When restricted, the only option offered is 1, which matches the value just
                // forced.
                if (RestrictSamplingRateForMultipleEchograms())
                {
                    return new ListCollectionView(new List<ushort> { 1 });
                }

                // Offers the resolver's allowed rates with 10 removed.
                return new ListCollectionView(conditionResolver.GetValues(() => burstConfig.SamplingRate).Where(x => x != 10).ToList());
            }

            set
            {
                samplingRateOptions = value;
            }
        }

        /// <summary>
        /// Valid burst interval values.
        /// </summary>
        public ListCollectionView BurstIntervalOptions
        {
            // A new view over the current valid-interval list on each read, so list changes show
            // up after the next change event.
            get
            {
                return new ListCollectionView(deploymentConfigExtension.ValidBurstIntervals);
            }
            set
            {
                burstIntervalOptions = value;
            }
        }

        /// <summary>
        /// Specifies how often the instrument will
        /// store raw altimeter data to the recorder.
        /// </summary>
        [Description("Specifies how often the instrument will\r\nstore raw altimeter data to the recorder.")]
        public MinMaxValue<ulong> RawAltimeterRecording { get => rawAltimeterRecording; set => rawAltimeterRecording = value; }

        /// <summary>
        /// Specifies the processing method to use
        /// for wave data.
        /// </summary>
        [Description("Specifies the processing method to use\r\nfor wave data.")]
        public WaveProcessingMode WaveProcessingMode
        {
            // Reports MLMST when no wave-processing config exists.
            get
            {
                return waveProcessingConfig != null ? waveProcessingConfig.Mode : WaveProcessingMode.MLMST;
            }
            // Without a wave config the write is dropped and nothing is broadcast.
            set
            {
                if (waveProcessingConfig != null)
                {
                    waveProcessingConfig.Mode = value;
                    // Runs before the broadcast, so other pages see the coordinate system that
                    // matches the new mode.
                    UpdateCoordinateSystemForWaveProcessingMode();
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Ties the coordinate system to the wave mode. It does nothing without a wave config or
        /// when wave processing is off.
        /// </summary>
        void UpdateCoordinateSystemForWaveProcessingMode()
        {
            if (waveProcessingConfig == null || !appdeploymentConfig.WaveProcessing)
                return;
            // MLMST selects BEAM coordinates, and every other mode selects XYZ.
            burstConfig.CoordSystem = waveProcessingConfig.Mode == WaveProcessingMode.MLMST ? Calsatra.Core.Data.Models.CoordinateSystem.BEAM : Calsatra.Core.Data.Models.CoordinateSystem.XYZ;
            // The config was written directly rather than through the CoordinateSystem setter, so
            // only a change event is raised and no mediator message is sent.
            OnPropertyChanged("CoordinateSystem");
        }

        /// <summary>
        /// Specifies the distance from the bottom.
        /// </summary>
        [Description("Specifies the distance from the bottom.")]
        public MinMaxValue<float> MountingHeight { get => mountingHeight; set => mountingHeight = value; }

        /// <summary>
        /// Specifies the frequency that distinguishes sea and swell estimates.
        /// </summary>
        [Description("Specifies the frequency that distinguishes sea and swell estimates.")]
        public MinMaxValue<float> BandSeparationFrequency { get => bandSeparationFrequency; set => bandSeparationFrequency = value; }

        /// <summary>
        /// Enables output of wave parameter estimates.
        /// </summary>
        [Description("Enables output of wave parameter estimates.")]
        public Boolean WaveParameters
        {
            // Defaults to true without a telemetry config. The other wave-output flags default to
            // false.
            get
            {
                return tmWaveConfig != null ? tmWaveConfig.WaveParameters : true;
            }
            set
            {
                // With no telemetry config, the value is dropped and no events are raised.
                if (tmWaveConfig != null)
                {
                    tmWaveConfig.WaveParameters = value;
                    OnPropertyChanged("WaveParameters");
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Enables output of wave band parameter estimates.
        /// </summary>
        [Description("Enables output of wave band parameter estimates.")]
        public Boolean WaveBandEstimates
        {
            // Defaults to false without a telemetry config.
            get
            {
                return tmWaveConfig != null ? tmWaveConfig.WaveBandEstimates : false;
            }
            set
            {
                if (tmWaveConfig != null)
                {
                    tmWaveConfig.WaveBandEstimates = value;
                    OnPropertyChanged("WaveBandEstimates");
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Enables output of directional spectra.
        /// </summary>
        [Description("Enables output of directional spectra.")]
        public Boolean DirectionalSpectrum
        {
            // Maps to TransmitWaveDirection in the telemetry config.
            get
            {
                return tmWaveConfig != null ? tmWaveConfig.TransmitWaveDirection : false;
            }
            set
            {
                if (tmWaveConfig != null)
                {
                    tmWaveConfig.TransmitWaveDirection = value;
                    OnPropertyChanged("DirectionalSpectrum");
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Enables output of energy density spectra.
        /// </summary>
        [Description("Enables output of energy density spectra.")]
        public Boolean EnergyDensitySpectrum
        {
            // Defaults to false without a telemetry config.
            get
            {
                return tmWaveConfig != null ? tmWaveConfig.EnergyDensitySpectrum : false;
            }
            set
            {
                if (tmWaveConfig != null)
                {
                    tmWaveConfig.EnergyDensitySpectrum = value;
                    OnPropertyChanged("EnergyDensitySpectrum");
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Enables output of fourier coefficients.
        /// </summary>
        [Description("Enables output of fourier coefficients.")]
        public Boolean FourierSpectrum
        {
            // Defaults to false without a telemetry config.
            get
            {
                return tmWaveConfig != null ? tmWaveConfig.FourierSpectrum : false;
            }
            set
            {
                if (tmWaveConfig != null)
                {
                    tmWaveConfig.FourierSpectrum = value;
                    OnPropertyChanged("FourierSpectrum");
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Specifies the wave data serial
        ///  telemetry output format to use.
        /// </summary>
        [Description("Specifies the wave data serial\r\n telemetry output format to use.")]
        public TelemetryFormatWaveType TelemetryFormatWave
        {
            // Reads the stored ushort as the enum, defaulting to DF500_AD2CP without a telemetry
            // config.
            get
            {
                return (tmWaveConfig != null) ? (TelemetryFormatWaveType)tmWaveConfig.DataFormat : TelemetryFormatWaveType.DF500_AD2CP;
            }
            set
            {
                if (tmWaveConfig != null)
                {
                    // Stored back as its underlying ushort value.
                    tmWaveConfig.DataFormat = (ushort)value;
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Enables serial telemetry data output.
        /// </summary>
        [Description("Enables serial telemetry data output.")]
        public Boolean SerialTelemetry
        {
            get
            {
                return tmWaveConfig != null ? tmWaveConfig.Enable : false;
            }
            // One switch drives both Enable and SerialOutput.
            set
            {
                if (tmWaveConfig != null)
                {
                    tmWaveConfig.Enable = value;
                    tmWaveConfig.SerialOutput = value;
                    // Turning serial telemetry on also switches WaveParameters on through its
                    // property. That raises its own change event and mediator message before this
                    // setter sends a second one.
                    if (tmWaveConfig.Enable)
                        WaveParameters = true;
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Enables file telemetry data output.
        /// </summary>
        [Description("Enables file telemetry data output.")]
        public Boolean FileTelemetry
        {
            get
            {
                return tmWaveConfig != null ? tmWaveConfig.FileOutput : false;
            }
            // Only FileOutput changes. Enable and SerialOutput are untouched.
            set
            {
                if (tmWaveConfig != null)
                {
                    tmWaveConfig.FileOutput = value;
                    WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", null, this);
                }
            }
        }

        /// <summary>
        /// Both licence checks read the configuration's licence set on every call.
        /// </summary>
        public Boolean HasEchoSounderLicense { get { return LicenseChecker.Include(ad2CPConfiguration.Licenses, Driver.AD2CP.Instrument.License.EchoSounder); } }
        public Boolean HasWaveProcessingLicense { get { return LicenseChecker.Include(ad2CPConfiguration.Licenses, Driver.AD2CP.Instrument.License.WaveProcessing); } }

        /// <summary>
        /// Each firmware flag compares the current firmware version with a minimum held by the core
        /// context.
        /// </summary>
        public Boolean HasWaveFirmware { get { return Helper.FirmwareVersion >= coreContext.MIN_FIRMWARE_WAVE; } }
        public Boolean HasWaveProcessingFirmware { get { return Helper.FirmwareVersion >= coreContext.MIN_FIRMWARE_WAVEPROCESSING; } }

        /// <summary>
        /// Mirrors the wave-processing switch of the application config.
        /// </summary>
        public Boolean WaveProcessingEnabled { get { return appdeploymentConfig.WaveProcessing; } }

        public Boolean HasHrFirmware { get { return Helper.FirmwareVersion >= coreContext.MIN_FIRMWARE_HR; } }
        public Boolean HasRawEchoSounderFirmware { get { return Helper.FirmwareVersion >= coreContext.MIN_FIRMWARE_RAWECHOSOUNDER; } }

        /// <summary>
        /// Runs for every mediator message, whatever its name or source. The Signature250 rule is
        /// applied first so the sampling rate and its options are already correct when change
        /// events fire. Options lists are raised inside their guard flags, so bindings that write
        /// back while a list is replaced are ignored. The selected value is raised after the list
        /// is rebuilt, so bindings re-read the stored value.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            RestrictSamplingRateForMultipleEchograms();
            OnPropertyChanged("ProfileStart");
            OnPropertyChanged("ProfileEnd");
            OnPropertyChanged("CellSize");
            OnPropertyChanged("VelocityRange");
            OnPropertyChanged("VerticalVelocityRange");
            OnPropertyChanged("PowerLevel");
            OnPropertyChanged("MeasurementLoad");
            OnPropertyChanged("AutoMeasurementLoad");
            OnPropertyChanged("CoordinateSystem");
            OnPropertyChanged("MeasurementInterval");
            OnPropertyChanged("MeasurementContinuous");
            OnPropertyChanged("Samples");
            // The guard is cleared before SamplingRate is raised, so later user edits are accepted
            // again.
            uiHelp_SamplingRateUpdating = true;
            OnPropertyChanged("SamplingRateOptions");
            uiHelp_SamplingRateUpdating = false;
            OnPropertyChanged("SamplingRate");
            OnPropertyChanged("SampleStep");
            // The same guard pattern for the burst-interval list and value.
            this.uiHelp_BurstIntervalUpdating = true;
            OnPropertyChanged("BurstIntervalOptions");
            this.uiHelp_BurstIntervalUpdating = false;
            OnPropertyChanged("BurstInterval");
            OnPropertyChanged("RawAltimeterRecording");
            OnPropertyChanged("AltimeterStart");
            OnPropertyChanged("AltimeterEnd");
            OnPropertyChanged("Echogram1StoreRawData");
            OnPropertyChanged("Echogram2StoreRawData");
            OnPropertyChanged("Echogram3StoreRawData");
            OnPropertyChanged("RawEchoRecordingFreq1");
            OnPropertyChanged("RawEchoRecordingFreq2");
            OnPropertyChanged("RawEchoRecordingFreq3");
            OnPropertyChanged("WaveProcessingMode");
            OnPropertyChanged("MountingHeight");
            OnPropertyChanged("BandSeparationFrequency");
            OnPropertyChanged("TelemetryFormatBT");
            OnPropertyChanged("SerialTelemetry");
            OnPropertyChanged("FileTelemetry");
        }

        /// <summary>
        /// The base class is disposed first, then each wrapper. The optional ones use ?. because
        /// they exist only if their options were visible at construction.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            profileStart.Dispose();
            profileEnd.Dispose();
            cellSize.Dispose();
            measurementInterval.Dispose();
            samples.Dispose();
            powerLevel.Dispose();
            measurementLoad.Dispose();
            rawAltimeterRecording.Dispose();
            altimeterStart.Dispose();
            altimeterEnd.Dispose();
            // Raw-echo wrappers are null when the echo options were hidden at construction.
            rawEchoRecordingFreq1?.Dispose();
            rawEchoRecordingFreq2?.Dispose();
            rawEchoRecordingFreq3?.Dispose();
            // Wave-processing wrappers are null when wave options were hidden at construction.
            mountingHeight?.Dispose();
            bandSeparationFrequency?.Dispose();
        }
    }
}
