/*
 * Fills the sections of a deployment configuration with starting values. Each section is created
 * new, loaded with rule-manager defaults looked up by RuleKey and a config index, and then
 * overwritten with values chosen from the application settings: mounting, orientation, strong
 * waves, concurrency and the requested beams or features. Besides the sections, it writes back
 * into applicationConfig, forcing down-looking orientation for surface buoys, and into
 * deploymentConfigExtension, where end-of-profile distances are stored. The plan section is reused
 * when it already exists, so successive calls build on the same plan, while the other sections are
 * replaced on each call.
 */
using Xceed.Wpf.Toolkit;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Validator;
using Calsatra.Core.Data.Models;
using System;
using Calsatra.AD2CP.Shared;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Calsatra.Windows.PerformanceEstimator;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser;


namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class Sig1000ConfigInitializer : ConfigInitializer
    {
        InstrumentId instrumentId;
        private readonly RuleManager ruleManager;
        /// <summary>
        /// Rule lookup key, built once in the constructor from the instrument identity and used by
        /// every SetDefaults call below.
        /// </summary>
        public readonly Key RuleKey;
        public Sig1000ConfigInitializer(ApplicationConfig applicationConfig, DeploymentConfigExtension deploymentConfigExtension, InstrumentId instrumentId, Driver.AD2CP.Validator.RuleManager ruleManager)
            : base(applicationConfig, deploymentConfigExtension) 
        {
            this.instrumentId = instrumentId;
            this.ruleManager = ruleManager;
            RuleKey = Generate(instrumentId, applicationConfig.Application);
        }

        

        /// <summary>
        /// The key takes the instrument type, firmware version and head frequency from the
        /// instrument identity. Frequency 1000, narrow bandwidth and no multiplexor are fixed, so
        /// instruments with equal identity get equal keys.
        /// </summary>
        public static Key Generate(InstrumentId instrumentId, Application application)
        {
            Key key = new Key();
            key.Product = instrumentId.InstrumentType.ToString();
            key.FWVersion = instrumentId.FWVersion;
            key.HeadFrequency = instrumentId.HeadFrequency;
            key.Frequency = 1000;
            key.BandWidth = Bandwidth.NARROW;
            key.Multiplexor = false;
            return key;
        }

        

        protected override void InitAvg(int configIdx = 0, bool echo = false)
        {
            //Plan ------------------------------------------------------------------------------
            if (!this.PlanInitialized())
            {
                // The plan is created and defaulted only when none exists yet. The assignments
                // after this block run in either case, so an existing plan keeps its other
                // settings but gets this frequency, interval and profile switch.
                planConfig = new PlanConfig();
                ruleManager.SetDefaults<PlanConfig>(ref planConfig, RuleKey, configIdx);
            }
            this.PlanConfig.Frequency = 1000;
            this.PlanConfig.ProfileInterval = 600;
            this.PlanConfig.ProfileEnabled = true;

            //Profile ---------------------------------------------------------------------------
            profileConfig = new ProfileConfig();
            // Unlike the plan, the profile section is always rebuilt, so earlier profile values
            // are discarded before the overrides below.
            ruleManager.SetDefaults<ProfileConfig>(ref profileConfig, RuleKey, configIdx);
            this.ProfileConfig.BandwidthSelection = Bandwidth.NARROW;
            this.ProfileConfig.PowerLevel = 0;
            this.ProfileConfig.BlankingDistance = 0.2f;
            this.ProfileConfig.CellSize = 1f;
            // The velocity range starts at 2.5, and later rules overwrite earlier ones in this
            // order: buoy and orientation choices, then deep-water bottom mounting, then the
            // concurrent down-looking conversion. For example, bottom mounted, up-looking, deep
            // water and not concurrent gives interval 120 and a range of 2.5, then 1.0.
            this.ProfileConfig.VelocityRange = 2.5f; //cm/s
            if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
            {
                // Surface buoys are forced to down-looking before the concurrency check below, so
                // a concurrent surface buoy always goes through GetVelRangeAverage.
                applicationConfig.Orientation = Orientation.DownLooking;
                this.ProfileConfig.VelocityRange = 5f; //cm/s
                this.ProfileConfig.AverageInterval = 180;
            }
            else if (applicationConfig.Mounting == Mounting.SubsurfaceBuoy ||
                     applicationConfig.Orientation == Orientation.UpLooking)
            {
                // Reached for subsurface buoys or any up-looking mounting that is not a surface
                // buoy. Other cases, such as bottom mounted and down-looking without concurrency,
                // keep the rule-default AverageInterval.
                this.ProfileConfig.AverageInterval = 120;
                if (applicationConfig.StrongWaves)
                    this.ProfileConfig.VelocityRange = 5f; //cm/s
            }

            if (applicationConfig.Mounting == Mounting.BottomMounted && instrumentId.IsDeepWater)
                this.ProfileConfig.VelocityRange = 1.0f; //cm/s

            // Concurrent applications replace any interval chosen above with 180. For down-looking
            // setups they also convert the range already chosen, such as the 5 of a surface buoy.
            if (ApplicationConfigHelper.IsConcurrent(applicationConfig.Application))
            {
                this.ProfileConfig.AverageInterval = 180;
                if (applicationConfig.Orientation == Orientation.DownLooking)
                    this.ProfileConfig.VelocityRange = BBPShared.GetVelRangeAverage(this.ProfileConfig.VelocityRange);
            }

            this.ProfileConfig.CoordSystem = CoordinateSystem.ENU;

            //TimMgmt
            tmavgConfig = new TmAvgConfig();
            ruleManager.SetDefaults<TmAvgConfig>(ref tmavgConfig, RuleKey, configIdx);
            // Telemetry copies AverageInterval and CoordSystem from the finished profile, so these
            // lines must stay after all profile overrides.
            this.TmAvgConfig.AverageInterval = ProfileConfig.AverageInterval;
            this.TmAvgConfig.CellsDivisor = 1;
            this.TmAvgConfig.FileOutputEnabled = true;
            this.TmAvgConfig.SerialOutputEnabled = true;
            this.TmAvgConfig.CoordSystem = ProfileConfig.CoordSystem;
            this.TmAvgConfig.TiltDisabled = false;
            this.TmAvgConfig.PercentGoodEnabled = false;
            this.TmAvgConfig.BinMappingEnabled = false;

            // Only buoy mountings switch telemetry on; other mountings keep whatever Enable value
            // the rule defaults gave.
            if (applicationConfig.Mounting== Mounting.SurfaceBuoy || applicationConfig.Mounting == Mounting.SubsurfaceBuoy)
                this.TmAvgConfig.Enable = true;
        }

        protected override void InitAvgIce(bool altimeter)
        {
            // Runs the full averaging setup first, with index 0, so the profile it builds is the
            // one that receives the altimeter and ice-track flags here.
            InitAvg(0, false);
            //Profile ---------------------------------------------------------------------------
            this.ProfileConfig.Altimeter = altimeter;
            this.ProfileConfig.BottomTrack = false;
            this.ProfileConfig.IceTrack = true;

            //Bottom track -----------------------------------------------------------------------
            btConfig = new BTConfig();
            ruleManager.SetDefaults<BTConfig>(ref btConfig, RuleKey, 0);
            // The bottom-track range takes whatever AvgEndProfile value deploymentConfigExtension
            // holds at call time; this method does not compute it.
            this.btConfig.Range = deploymentConfigExtension.AvgEndProfile;
            this.btConfig.NBeams = 4;
            this.BTConfig.VelocityRange = 1.0f; //cm/s
            this.BTConfig.DataFormat = 20;
            this.BTConfig.PowerLevel = -20; //dB
        }

        protected override void InitAvgFine()
        {
            // This initializer provides averaging, averaging with ice, and turbulence bursts; the
            // fine and bottom-track variants throw NotSupportedException.
            throw new NotSupportedException();
        }

        protected override void InitAvgBottomTrack(int configIdx = 0)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds a burst plan from the beam count and feature flags. Interval, sampling rate and
        /// sample count start from a base value and pass through a series of independent if blocks,
        /// where a later match overwrites an earlier one; tide then overrides them all.
        /// </summary>
        protected override void InitTurbulence(int configIdx, int beams, bool verticalBeam, bool wave, bool altimeter, bool tide, bool hr = false, bool hr5 = false, bool echo = false, bool waveProc = false, bool vel=true)
        {
            //Plan
            if (!this.PlanInitialized())
            {
                planConfig = new PlanConfig();
                ruleManager.SetDefaults<PlanConfig>(ref planConfig, RuleKey, configIdx);
            }
            this.PlanConfig.Frequency = 1000;
            this.PlanConfig.BurstEnabled = true;

            //Burst -------------------------------------------------------------------------
            burstConfig = new BurstConfig();
            ruleManager.SetDefaults<BurstConfig>(ref burstConfig, RuleKey, configIdx);
            this.BurstConfig.DisableVelocity=false;
            // Concurrent base: a 3600 s interval, 2 Hz with echo sounder or 4 Hz without, and 1024
            // samples per Hz, which gives 2048 or 4096 samples.
            if (ApplicationConfigHelper.IsConcurrent(applicationConfig.Application))
            {
                PlanConfig.BurstInterval = 3600; // seconds
                BurstConfig.SamplingRate = (ushort)(echo ? 2 : 4); // Hz
                BurstConfig.NSamples = 1024u * BurstConfig.SamplingRate;

                // Plain four-beam bursts use 4 Hz even with the echo sounder, giving 4096 samples.
                if (beams == 4 && !verticalBeam && !wave && !altimeter)
                {
                    BurstConfig.SamplingRate = 4;
                    BurstConfig.NSamples = 1024u * BurstConfig.SamplingRate;
                }
                if (beams == 4 && !verticalBeam && !wave)
                {
                    if (altimeter)
                    {
                        PlanConfig.BurstInterval = 600;
                        BurstConfig.SamplingRate = 1;
                        BurstConfig.NSamples = 1;
                    }
                }
                if (beams == 5)
                {
                    if (verticalBeam && !wave && !altimeter)
                    {
                        BurstConfig.SamplingRate = 2;
                        BurstConfig.NSamples = 1024u * BurstConfig.SamplingRate;
                    }
                }
                if (beams == 5)
                {
                    if (verticalBeam)
                    {
                        if (wave)
                        {
                            // Five beams with vertical beam, waves and altimeter take one sample
                            // per second for 600 s in a 600 s interval, which later marks the
                            // burst as continuous.
                            if (altimeter)
                            {
                                PlanConfig.BurstInterval = 600;
                                BurstConfig.SamplingRate = 1;
                                BurstConfig.NSamples = 600;
                            }
                        }
                    }
                }
            }
            else 
            {
                // Non-concurrent base: 3600 s at 2 Hz with 2048 samples. Combinations that match
                // none of the blocks below keep it, for example five beams with vertical beam and
                // waves but no altimeter.
                PlanConfig.BurstInterval = 3600; // seconds
                BurstConfig.SamplingRate = 2; // Hz
                BurstConfig.NSamples = 1024u * BurstConfig.SamplingRate;

                if (beams == 4 && !verticalBeam && !wave && !altimeter)
                {
                    BurstConfig.SamplingRate = 16;
                    BurstConfig.NSamples = 2048;
                }
                if (beams == 4 && !verticalBeam && !wave)
                {
                    if (altimeter)
                    {
                        PlanConfig.BurstInterval = 600;
                        BurstConfig.SamplingRate = 1;
                        BurstConfig.NSamples = 1;
                    }
                }
                if (beams == 5)
                {
                    // Five beams with a vertical beam and no waves or altimeter get 8 Hz without
                    // echo sounder and 4 Hz with it, both at 2048 samples.
                    if (verticalBeam && !wave && !altimeter && !echo)
                    {
                        BurstConfig.SamplingRate = 8;
                        BurstConfig.NSamples = 2048;
                    }
                }
                if (beams == 5)
                {
                    if (verticalBeam && !wave && !altimeter)
                    {
                        if (echo)
                        {
                            BurstConfig.SamplingRate = 4;
                            BurstConfig.NSamples = 2048;
                        }
                    }
                }
                if (beams == 5)
                {
                    if (verticalBeam)
                    {
                        if (wave)
                        {
                            if (altimeter)
                            {
                                BurstConfig.SamplingRate = 4;
                                BurstConfig.NSamples = 2048;
                            }
                        }
                    }
                }
                if (beams == 1)
                {
                    if (verticalBeam && !wave && !altimeter)
                    {
                        BurstConfig.SamplingRate = 16;
                        BurstConfig.NSamples = 2048;
                    }
                }
                // This block is last in the branch, so it overrides those above. It takes one
                // sample per second for the whole interval, for example 600 samples for a
                // four-beam altimeter burst, and switches velocity off.
                if (altimeter && !vel)
                {
                    BurstConfig.SamplingRate = 1;
                    BurstConfig.NSamples = planConfig.BurstInterval;
                    BurstConfig.DisableVelocity = true;
                }


            }

            // Tide replaces every interval, rate and count chosen above with 60 one-second samples
            // every 300 s, in both branches.
            if(tide)
            {
                PlanConfig.BurstInterval = 300;
                BurstConfig.SamplingRate = 1;
                BurstConfig.NSamples = 60;
            }
            
            this.BurstConfig.NBeams = (ushort)beams;
            this.BurstConfig.Altimeter = wave || altimeter;
            this.BurstConfig.BottomTrack = false;
            this.BurstConfig.BeamSel = (ushort)ViewModel.BeamSelection.DontUseBeam5;
            // The velocity range follows the same order as in the averaging profile: 2.5, then 5
            // for surface buoys or strong waves, then 1.0 for deep-water bottom mounting, which
            // wins over strong waves.
            this.BurstConfig.VelocityRange = 2.5f; //cm/s

            if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
            {
                applicationConfig.Orientation = Orientation.DownLooking;
                this.BurstConfig.VelocityRange = 5f; //cm/s
            }
            else if (applicationConfig.StrongWaves)
                this.BurstConfig.VelocityRange = 5f; //cm/s

            if (applicationConfig.Mounting == Mounting.BottomMounted && instrumentId.IsDeepWater)
                this.BurstConfig.VelocityRange = 1.0f; //cm/s

            // The vertical-beam range is copied before the concurrent down-looking step, because
            // the two ranges are converted by different functions.
            this.BurstConfig.VelocityRange5 = this.BurstConfig.VelocityRange;
            if (ApplicationConfigHelper.IsConcurrent(applicationConfig.Application) && applicationConfig.Orientation == Orientation.DownLooking)
            {
                this.BurstConfig.VelocityRange = BBPShared.GetVelRangeBurst4(this.BurstConfig.VelocityRange);
                this.BurstConfig.VelocityRange5 = BBPShared.GetVelRangeBurstVertical(this.BurstConfig.VelocityRange5);
            }
            if (wave || tide)
            {
                if (applicationConfig.Application.HasFlag(Application.BurstWaves) ||
                    applicationConfig.Application.HasFlag(Application.BurstWaveHeight) ||
                    applicationConfig.Application.HasFlag(Application.BurstTide))
                {
                    // Example with ProfileRange 20 and TidalRange 2: the difference is 18, giving
                    // blanking 9.0 and cell size 0.9, with the cell size capped at 4 for large
                    // differences. The end profile below is set for wave or tide even without
                    // these application flags: round(1.1 * (20 + 1), 1) = 23.1.
                    this.BurstConfig.BlankingDistance =(float) Math.Round(0.5 * (applicationConfig.ProfileRange - applicationConfig.TidalRange), 1);
                    this.BurstConfig.CellSize = (float) Math.Min(Math.Round(0.05 * (applicationConfig.ProfileRange - applicationConfig.TidalRange), 1), 4);
                }
                deploymentConfigExtension.BurstEndProfile = (float)Math.Round(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange), 1);
            }
            
            this.BurstConfig.PowerLevel = 0; //dB

            this.BurstConfig.CoordSystem = CoordinateSystem.BEAM;
            this.BurstConfig.HighResolution = false;
            this.BurstConfig.HighResolution5 = false;
            // HR settings are created only when hr or hr5 is requested. The HR end profile is the
            // rule-default cell size times the cell count.
            if (hr || hr5)
            {
                BurstConfig.HighResolution = hr;
                BurstConfig.HighResolution5 = hr5;
                burstHrConfig = new BurstHrConfig();
                ruleManager.SetDefaults<BurstHrConfig>(ref burstHrConfig, RuleKey, configIdx);
                BurstHrConfig.Processing = 1;
                deploymentConfigExtension.BurstHrEndProfile = BurstHrConfig.CellSize * BurstHrConfig.NCells;
            }
            if (wave || tide || applicationConfig.Application.HasFlag(Application.BurstAltimeter))
            {
                // Same example: 1.1 * 21 = 23.1, end round(1.2 * 23.1 + 6, 1) = 33.7, start
                // round(40 - 33.7, 1) = 6.3. The start mirrors the end around ProfileRange, so
                // ProfileRange 2 with TidalRange 0 gives end 8.6 and start -4.6.
                this.BurstConfig.AltimeterEnd = (float)(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange));
                this.BurstConfig.AltimeterEnd = (float)Math.Round(1.2f * BurstConfig.AltimeterEnd + 6f, 1);
                this.BurstConfig.AltimeterStart = (float)Math.Round(2 * applicationConfig.ProfileRange - BurstConfig.AltimeterEnd, 1);
            }
            // A single vertical beam selects beam 5. With altimeter, it drops velocity, starts the
            // altimeter at the blanking distance and ends it at 1.2 * ProfileRange rounded to a
            // whole number, for example 24 for 20.
            if(verticalBeam && beams == 1)
            {
                BurstConfig.BeamSel = (ushort)ViewModel.BeamSelection.SelectBeam5;
                if(altimeter)
                {
                    BurstConfig.DisableVelocity = true;
                    BurstConfig.AltimeterStart = BurstConfig.BlankingDistance;
                    BurstConfig.AltimeterEnd = (float)Math.Round(1.2 * applicationConfig.ProfileRange);
                }

            }
            if (echo)
            {
                BurstConfig.EchoSounder = true;
                echoSounderConfig = new EchoSounderConfig();
                ruleManager.SetDefaults<EchoSounderConfig>(ref echoSounderConfig, RuleKey, configIdx);
                deploymentConfigExtension.EchoSounderEndProfile = (float)Math.Round(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange), 1);

                // Pulse compression on the first frequency is switched on for end profiles above
                // 10, such as 23.1 from the example above; 10 or less keeps the rule default.
                if (deploymentConfigExtension.EchoSounderEndProfile > 10)
                    echoSounderConfig.PulseCompFreq1 = true;
                if (beams == 1)
                {
                    // This runs after the single-beam altimeter block, so for one beam it replaces
                    // that block's DisableVelocity with whether the application includes
                    // BurstEchoSounder.
                    burstConfig.DisableVelocity = applicationConfig.Application.HasFlag(Application.BurstEchoSounder);
                }
            }

            // Compares the sample count divided by the rate (integer division) with the interval.
            // For example, 600 samples at 1 Hz over 600 s sets the flag, while tide's 60 samples
            // at 1 Hz over 300 s does not. The flag is only set here, never cleared.
            if (burstConfig.NSamples / burstConfig.SamplingRate == this.PlanConfig.BurstInterval)
                deploymentConfigExtension.BurstMeasurementContinuous = true;

            if(waveProc)
            {
                //WaveProcessingConfig
                waveProcessingConfig = new WaveProcessingConfig();
                ruleManager.SetDefaults<WaveProcessingConfig>(ref waveProcessingConfig, RuleKey, configIdx);
                // The limit is half the sampling rate, and the end frequency stays 0.01 below it
                // but at most 0.99: 4 Hz gives 0.99, and 1 Hz gives 0.49.
                float maxFrequency = 0.5f * this.BurstConfig.SamplingRate;
                this.WaveProcessingConfig.Enable = true;
                this.WaveProcessingConfig.Mode = WaveProcessingMode.SUV;
                this.WaveProcessingConfig.MountingHeight = 0.5f;
                this.WaveProcessingConfig.BandSeparationFrequency = 0.2f;
                this.WaveProcessingConfig.FrequencyStart = 0.02f;
                this.WaveProcessingConfig.FrequencyEnd = Math.Min(maxFrequency - 0.01f, 0.99f);
                this.WaveProcessingConfig.FrequencyStep = 0.01f;

                //TmWaveConfig
                tmWaveConfig = new TmWaveConfig();
                ruleManager.SetDefaults<TmWaveConfig>(ref tmWaveConfig, RuleKey, configIdx);
                // The wave telemetry section is created with output switched off and only wave
                // parameters selected.
                this.TmWaveConfig.Enable = false;
                this.TmWaveConfig.DataFormat = (ushort)TelemetryFormatWaveType.DF500_AD2CP; //string
                this.TmWaveConfig.FileOutput = false;
                this.TmWaveConfig.SerialOutput = false;
                this.TmWaveConfig.WaveParameters = true;
                this.TmWaveConfig.WaveBandEstimates = false;
                this.TmWaveConfig.FourierSpectrum = false;
                this.TmWaveConfig.EnergyDensitySpectrum = false;
                this.TmWaveConfig.TransmitWaveDirection = false;
            }
        }
    }
}
