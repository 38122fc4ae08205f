/*
 * Builds the deployment settings for a 100 kHz broad-band, non-multiplexed head. Each Init method
 * creates fresh plan, profile, burst, bottom-track, echo-sounder or telemetry objects and fills
 * them with rule-manager defaults looked up under one key. It then overwrites chosen fields from
 * the mounting, orientation, wave, tide and range options in the application config. These objects
 * live in fields shared with the ConfigInitializer base, and a plan is created only when none
 * exists, so an earlier call's plan is kept and amended. Some Init methods call InitAvg and then
 * override its results, so the order of assignments decides which value wins.
 */
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Validator;
using System;
using System.Linq;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class Sig100ConfigInitializer : ConfigInitializer
    {
        private InstrumentId instrumentId;
        private readonly RuleManager ruleManager;
        /// <summary>
        /// Computed once in the constructor and passed to every SetDefaults call in this class, so
        /// all defaults come from the same rule set.
        /// </summary>
        public readonly Key RuleKey;

        public Sig100ConfigInitializer(ApplicationConfig applicationConfig, DeploymentConfigExtension deploymentConfigExtension, InstrumentId instrumentId, RuleManager ruleManager)
            : base(applicationConfig, deploymentConfigExtension)
        {
            this.instrumentId = instrumentId;
            this.ruleManager = ruleManager;
            this.RuleKey = Generate(instrumentId, applicationConfig.Application);
        }

        /// <summary>
        /// Builds the rule lookup key from the instrument's type, firmware and head frequency, plus
        /// fixed values: 100 kHz, broad band, no multiplexor. The application argument does not
        /// change the result.
        /// </summary>
        public static Key Generate(InstrumentId instrumentId, Application application)
        {
            return new Key()
            {
                Product = instrumentId.InstrumentType.ToString(),
                FWVersion = instrumentId.FWVersion,
                HeadFrequency = instrumentId.HeadFrequency,
                Frequency = 100,
                BandWidth = Bandwidth.BROAD,
                Multiplexor = false
            };
        }

        protected override void InitAvg(int configIdx = 0, bool echo = false)
        {
            // An existing plan is kept, so settings from an earlier Init call survive; only its
            // frequency, profile interval and profile flag are forced below.
            if (!PlanInitialized())
            {
                this.planConfig = new PlanConfig();
                ruleManager.SetDefaults<PlanConfig>(ref this.planConfig, RuleKey, configIdx);
            }
            this.PlanConfig.Frequency = 100;
            this.PlanConfig.ProfileInterval = 600;
            this.PlanConfig.ProfileEnabled = true;

            // The profile object is always rebuilt from rule defaults, so any earlier profile
            // settings are discarded.
            this.profileConfig = new ProfileConfig();
            ruleManager.SetDefaults<ProfileConfig>(ref this.profileConfig, RuleKey, configIdx);

            this.ProfileConfig.BandwidthSelection = Bandwidth.BROAD;
            this.ProfileConfig.PowerLevel = -3;
            this.ProfileConfig.MultiplexorSelection = false;
            this.ProfileConfig.BlankingDistance = 0.5f;
            this.ProfileConfig.CellSize = 5;
            this.ProfileConfig.VelocityRange = 2.5f;

            // A surface buoy takes precedence over up-looking orientation, and it rewrites the
            // shared application config's orientation to down-looking, which the caller sees. With
            // neither a buoy nor up-looking orientation, AverageInterval keeps the rule default.
            if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
            {
                this.applicationConfig.Orientation = Orientation.DownLooking;
                this.ProfileConfig.VelocityRange = 5.0f;
                this.ProfileConfig.AverageInterval = 180;
            }
            else if (applicationConfig.Mounting == Mounting.SubsurfaceBuoy || applicationConfig.Orientation == Orientation.UpLooking)
            {
                this.ProfileConfig.AverageInterval = 300;

                if (applicationConfig.StrongWaves)
                {
                    this.ProfileConfig.VelocityRange = 5.0f;
                }

                // This is checked after the strong-waves case, so a long range wins: strong waves
                // with ProfileRange 300 ends at 1.0, not 5.0.
                if (applicationConfig.ProfileRange >= 300)
                {
                    this.ProfileConfig.VelocityRange = 1.0f;
                }
            }

            // Applied after the mounting branches, so echo mode gives 300 s even where a surface
            // buoy set 180 s.
            if (echo)
            {
                ProfileConfig.AverageInterval = 300;
            }

            this.ProfileConfig.CoordSystem = CoordinateSystem.ENU;

            this.tmavgConfig = new TmAvgConfig();
            ruleManager.SetDefaults<TmAvgConfig>(ref this.tmavgConfig, RuleKey, configIdx);
            // Copied after every interval and coordinate change above, so telemetry uses the
            // profile's final interval and frame.
            this.TmAvgConfig.AverageInterval = this.ProfileConfig.AverageInterval;
            TmAvgConfig.CellsDivisor = (ushort)1;
            TmAvgConfig.FileOutputEnabled = true;
            TmAvgConfig.SerialOutputEnabled = true;
            TmAvgConfig.CoordSystem = this.ProfileConfig.CoordSystem;
            TmAvgConfig.TiltDisabled = false;
            TmAvgConfig.PercentGoodEnabled = false;
            TmAvgConfig.BinMappingEnabled = false;

            // For other mountings, Enable keeps the value the rule defaults gave.
            if (applicationConfig.Mounting == Mounting.SurfaceBuoy || applicationConfig.Mounting == Mounting.SubsurfaceBuoy)
            {
                TmAvgConfig.Enable = true;
            }
        }

        protected override void InitAvgFine()
        {
            throw new NotSupportedException();
        }

        protected override void InitAvgIce(bool altimeter)
        {
            // Starts from a full InitAvg at config index 0 without echo, then switches the profile
            // to ice tracking.
            this.InitAvg();

            this.profileConfig.Altimeter = altimeter;
            this.profileConfig.BottomTrack = false;
            this.profileConfig.IceTrack = true;
            this.profileConfig.RawAltimeterRecording = 1;
            if (altimeter)
            {
                // Reuses the 0.5 m blanking distance that InitAvg set.
                this.profileConfig.AltimeterStart = this.profileConfig.BlankingDistance;
                // Example: ProfileRange 40 gives 1.2 × 40 = 48.
                this.profileConfig.AltimeterEnd = (float)Math.Round(1.2 * applicationConfig.ProfileRange);
            }

            this.btConfig = new BTConfig();
            // Bottom-track defaults always come from index 0, matching the InitAvg call above.
            ruleManager.SetDefaults<BTConfig>(ref this.btConfig, RuleKey, 0);
            btConfig.Range = deploymentConfigExtension.AvgEndProfile;
            btConfig.NBeams = 4;
            btConfig.VelocityRange = 1;
            btConfig.DataFormat = 20;
            btConfig.PowerLevel = -20;
        }

        protected override void InitAvgBottomTrack(int configIdx = 0)
        {
            // InitAvg runs first with the same index and without echo; the profile fields it set
            // are then overridden.
            this.InitAvg(configIdx);
            ProfileConfig.BottomTrack = true;
            ProfileConfig.CellSize = 8;
            // Index 0 gives 60 s and any other index gives 2 s; the averaging interval is then set
            // equal to it.
            this.PlanConfig.ProfileInterval = (ushort)(configIdx == 0 ? 60 : 2);
            ProfileConfig.AverageInterval = this.PlanConfig.ProfileInterval;
            ProfileConfig.PowerLevel = -6;
            ProfileConfig.VelocityRange = 4;
            ProfileConfig.CoordSystem = CoordinateSystem.XYZ;

            this.btConfig = new BTConfig();
            ruleManager.SetDefaults<BTConfig>(ref this.btConfig, RuleKey, configIdx);
            btConfig.Range = deploymentConfigExtension.AvgEndProfile;
            btConfig.NBeams = 4;
            btConfig.VelocityRange = 5;
            btConfig.DataFormat = 20;
            btConfig.PowerLevel = -15;

            // Replaces the telemetry object InitAvg built, so it picks up the new interval and the
            // XYZ frame. Unlike in InitAvg, it is enabled for every mounting.
            this.tmavgConfig = new TmAvgConfig();
            ruleManager.SetDefaults<TmAvgConfig>(ref this.tmavgConfig, RuleKey, configIdx);
            this.TmAvgConfig.AverageInterval = this.ProfileConfig.AverageInterval;
            TmAvgConfig.CellsDivisor = 255;
            TmAvgConfig.StoreVelocity = true;
            TmAvgConfig.StoreAmplitude = true;
            TmAvgConfig.StoreVelocity = true;
            TmAvgConfig.FileOutputEnabled = true;
            TmAvgConfig.SerialOutputEnabled = true;
            TmAvgConfig.CoordSystem = this.ProfileConfig.CoordSystem;
            TmAvgConfig.DataFormat = (ushort)TelemetryFormatType.DF104_NMEA;
            TmAvgConfig.TiltDisabled = false;
            TmAvgConfig.PercentGoodEnabled = false;
            TmAvgConfig.BinMappingEnabled = false;
            TmAvgConfig.Enable = true;

            this.tmbtConfig = new TmBottomTrackConfig();
            ruleManager.SetDefaults<TmBottomTrackConfig>(ref this.tmbtConfig, RuleKey, configIdx);
            TmBtConfig.FileOutputEnabled = true;
            TmBtConfig.SerialOutputEnabled = true;
            // Bottom-track telemetry uses the same coordinate system as the profile.
            TmBtConfig.CoordSystem = this.ProfileConfig.CoordSystem;
            TmBtConfig.DataFormat = (ushort)TelemetryFormatBTType.DF304_NMEA;
            TmBtConfig.Enable = true;
        }

        protected override void InitTurbulence(int configIdx, int beams, bool verticalBeam, bool wave, bool altimeter, bool tide, bool hr = false, bool hr5 = false, bool echo = false, bool waveProc = false, bool vel = true)
        {
            // Only a missing plan is created; an existing plan keeps its other settings and is
            // switched to bursts.
            if (!PlanInitialized())
            {
                this.planConfig = new PlanConfig();
                ruleManager.SetDefaults<PlanConfig>(ref this.planConfig, RuleKey, configIdx);
            }
            this.planConfig.Frequency = 100;
            this.planConfig.BurstEnabled = true;

            this.burstConfig = new BurstConfig();
            ruleManager.SetDefaults<BurstConfig>(ref this.burstConfig, RuleKey, configIdx);

            // Concurrent applications start at a 3600 s interval, 1 Hz and 1024 samples per Hz.
            // Each following if refines one beam/option combination, and a later match overwrites
            // an earlier one.
            if (ApplicationConfigHelper.IsConcurrent(applicationConfig.Application))
            {
                this.planConfig.BurstInterval = 3600;
                this.burstConfig.SamplingRate = 1;
                // 1024 × 1 = 1024 samples; at the 2 Hz rate below it becomes 2048.
                this.burstConfig.NSamples = 1024u * this.burstConfig.SamplingRate;

                if (beams == 4 && !verticalBeam && !wave && !altimeter)
                {
                    this.burstConfig.SamplingRate = 2;
                    this.burstConfig.NSamples = 1024u * this.burstConfig.SamplingRate;
                }
                // Four slanted beams with altimeter and no waves: one sample every 600 s.
                if (beams == 4 && !verticalBeam && !wave)
                {
                    if (altimeter)
                    {
                        this.planConfig.BurstInterval = 600;
                        this.burstConfig.SamplingRate = 1;
                        this.burstConfig.NSamples = 1;
                    }
                }

                if (beams == 5)
                {
                    if (verticalBeam && !wave && !altimeter)
                    {
                        this.burstConfig.SamplingRate = 1;
                        this.burstConfig.NSamples = 1024u * this.burstConfig.SamplingRate;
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
                                this.planConfig.BurstInterval = 600;
                                this.burstConfig.SamplingRate = 1;
                                this.burstConfig.NSamples = 600;
                            }
                        }
                    }
                }

                // Single vertical beam with altimeter and no waves: one sample of one cell every 6
                // s.
                if (beams == 1)
                {
                    if (verticalBeam && !wave)
                    {
                        if (altimeter)
                        {
                            this.planConfig.BurstInterval = 6;
                            this.burstConfig.SamplingRate = 1;
                            this.burstConfig.NSamples = 1;
                            this.burstConfig.NCells = 1;
                        }
                    }
                }
            }
            else
            {
                // Non-concurrent default: a 3600 s interval, 8 Hz and 2048 samples.
                this.planConfig.BurstInterval = 3600;
                this.burstConfig.SamplingRate = 8;
                this.burstConfig.NSamples = 2048;

                if (beams == 4 && !verticalBeam && !wave && !altimeter)
                {
                    this.burstConfig.SamplingRate = 8;
                    this.burstConfig.NSamples = 2048;
                }
                if (beams == 4 && !verticalBeam && !wave)
                {
                    if (altimeter)
                    {
                        this.burstConfig.SamplingRate = 8;
                        this.burstConfig.NSamples = 2048;
                    }
                }

                if (beams == 5)
                {
                    if (verticalBeam && !wave && !altimeter)
                    {
                        this.burstConfig.SamplingRate = 4;
                        this.burstConfig.NSamples = 2048;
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
                                // Five beams with vertical beam, waves and altimeter: 3600 samples
                                // at 2 Hz every 1800 s.
                                this.planConfig.BurstInterval = 1800;
                                this.burstConfig.SamplingRate = 2;
                                this.burstConfig.NSamples = 3600;
                            }
                        }
                    }
                }

                if (beams == 1)
                {
                    if (verticalBeam && !wave)
                    {
                        if (altimeter)
                        {
                            this.burstConfig.SamplingRate = 8;
                            this.burstConfig.NSamples = 2048;
                            this.burstConfig.NCells = 1;
                        }
                    }
                }
            }

            // Checked after every beam case, so tide mode replaces those values with 60 samples at
            // 1 Hz every 300 s.
            if (tide)
            {
                this.planConfig.BurstInterval = 300;

                this.burstConfig.SamplingRate = 1;
                this.burstConfig.NSamples = 60;
            }

            burstConfig.NBeams = (ushort)beams;
            // The altimeter is on whenever waves or altimeter are requested.
            this.burstConfig.Altimeter = (wave || altimeter);
            this.burstConfig.BottomTrack = false;
            // The default excludes beam 5; the single-vertical-beam case below switches to beam 5
            // only.
            this.burstConfig.BeamSel = (ushort)ViewModel.BeamSelection.DontUseBeam5;            
            // Velocity is dropped for wave-height bursts. The vertical-beam altimeter and echo
            // branches below may change this again.
            this.burstConfig.DisableVelocity = applicationConfig.Application.HasFlag(Application.BurstWaveHeight);
            this.burstConfig.RawAltimeterRecording = 1;
            this.burstConfig.VelocityRange = 2.5f;

            if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
            {
                // As in InitAvg, a surface buoy also rewrites the shared orientation to
                // down-looking.
                this.applicationConfig.Orientation = Orientation.DownLooking;
                this.burstConfig.VelocityRange = 5.0f;
            }
            else if (applicationConfig.StrongWaves)
            {
                this.burstConfig.VelocityRange = 5.0f;
            }

            // Copied after the surface-buoy and strong-waves adjustments, so both ranges end
            // equal.
            this.burstConfig.VelocityRange5 = this.burstConfig.VelocityRange;

            if (wave || tide)
            {
                if (applicationConfig.Application.HasFlag(Application.BurstWaves) ||
                    applicationConfig.Application.HasFlag(Application.BurstWaveHeight) ||
                    applicationConfig.Application.HasFlag(Application.BurstTide))
                {
                    // Example: ProfileRange 20 and TidalRange 4 give blanking round(0.5 × 16, 1) =
                    // 8.0 and cell size min(round(0.8, 1), 4) = 0.8; cell size never exceeds 4.
                    this.burstConfig.BlankingDistance = (float)Math.Round(0.5 * (applicationConfig.ProfileRange - applicationConfig.TidalRange), 1);
                    this.burstConfig.CellSize = (float)Math.Min(Math.Round(0.05 * (applicationConfig.ProfileRange - applicationConfig.TidalRange), 1), 4);
                }

                // With the same numbers: 1.1 × (20 + 0.5 × 4) = 24.2.
                this.deploymentConfigExtension.BurstEndProfile = (float)Math.Round(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange), 1);
                this.burstConfig.AltimeterEnd = (float)(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange));
                // Continuing: 1.2 × 24.2 + 6 = 35.04, rounded to 35.0.
                this.burstConfig.AltimeterEnd = (float)Math.Round(1.2f * this.burstConfig.AltimeterEnd + 6, 1);
                // Continuing: 2 × 20 − 35.0 = 5.0, so the altimeter window is centred on
                // ProfileRange.
                this.burstConfig.AltimeterStart = (float)Math.Round(2 * applicationConfig.ProfileRange - this.burstConfig.AltimeterEnd, 1);
            }

            if (verticalBeam && beams == 1)
            {
                this.burstConfig.BeamSel = (ushort)ViewModel.BeamSelection.SelectBeam5;

                if (altimeter)
                {
                    this.burstConfig.DisableVelocity = true;
                    // Replaces the wave window above: start reuses the burst blanking distance,
                    // and end is 1.2 × ProfileRange rounded to a whole number.
                    this.burstConfig.AltimeterStart = this.burstConfig.BlankingDistance;
                    this.burstConfig.AltimeterEnd = (float)Math.Round(1.2 * applicationConfig.ProfileRange);
                }
            }

            this.burstConfig.PowerLevel = -6f;
            this.burstConfig.CoordSystem = CoordinateSystem.XYZ;

            if (echo)
            {
                this.burstConfig.EchoSounder = true;

                this.echoSounderConfig = new EchoSounderConfig();
                ruleManager.SetDefaults<EchoSounderConfig>(ref this.echoSounderConfig, RuleKey, configIdx);
                // Same formula as BurstEndProfile; pulse compression on the first frequency is
                // turned on only when this exceeds 10.
                deploymentConfigExtension.EchoSounderEndProfile = (float)Math.Round(1.1 * (applicationConfig.ProfileRange + 0.5 * applicationConfig.TidalRange), 1);
                this.echoSounderConfig.NBinFreq1 = 5;
                this.echoSounderConfig.Frequency1 = 90;
                this.echoSounderConfig.Frequency2 = 70;
                this.echoSounderConfig.Frequency3 = 120;
                if (this.deploymentConfigExtension.EchoSounderEndProfile > 10)
                {
                    this.echoSounderConfig.PulseCompFreq1 = true;
                }

                if (beams == 1)
                {
                    // For a single beam, velocity is kept only when the application lacks the
                    // burst echo-sounder flag.
                    burstConfig.DisableVelocity = applicationConfig.Application.HasFlag(Application.BurstEchoSounder);
                }

                // Set last, so echo mode ends with one sample per burst, whatever the beam or tide
                // branches chose.
                burstConfig.NSamples = 1;
            }
        }
    }
}
