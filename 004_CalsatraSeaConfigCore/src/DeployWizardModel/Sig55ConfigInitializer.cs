/*
 * Builds deployment settings for a 55 kHz head in two averaging modes. InitAvg fills a
 * narrow-band, multiplexed profile and InitAvgFine fills a 75 kHz broad-band one, each by loading
 * rule-manager defaults into fresh objects and then overwriting chosen fields by mounting and
 * orientation. A plan is kept when one already exists, while the profile and telemetry objects are
 * always replaced. Ice, bottom-track and turbulence modes throw NotSupportedException.
 */
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Validator;
using System;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class Sig55ConfigInitializer : ConfigInitializer
    {
        /// <summary>
        /// Built once in the constructor with the same values as Generate's Avg/AvgCoarse branch.
        /// It is used for every SetDefaults call in this class, including fine mode.
        /// </summary>
        private Key key;
        protected readonly RuleManager ruleManager;
        private InstrumentId instrumentId;

        public Sig55ConfigInitializer(ApplicationConfig applicationConfig, DeploymentConfigExtension deploymentConfigExtension, InstrumentId instrumentId, RuleManager ruleManager)
            : base(applicationConfig, deploymentConfigExtension)
        {
            this.instrumentId = instrumentId;
            this.ruleManager = ruleManager;
            this.key = new Key()
            {
                Product = instrumentId.InstrumentType.ToString(),
                FWVersion = instrumentId.FWVersion,
                HeadFrequency = instrumentId.HeadFrequency,
                Frequency = 55,
                BandWidth = Bandwidth.NARROW,
                Multiplexor = true
            };
        }

        /// <summary>
        /// Chooses the key from the application flags. Avg and AvgCoarse are checked first, so an
        /// application that carries one of them and AvgFine gets the 55 kHz narrow-band key.
        /// AvgFine alone gets 75 kHz broad band without multiplexing. An application with none of
        /// these flags causes ArgumentException.
        /// </summary>
        public static Key Generate(InstrumentId instrumentId, Application application)
        {
            if (application.HasFlag(Application.Avg) || application.HasFlag(Application.AvgCoarse))
            {
                return new Key()
                {
                    Product = instrumentId.InstrumentType.ToString(),
                    FWVersion = instrumentId.FWVersion,
                    HeadFrequency = instrumentId.HeadFrequency,
                    Frequency = 55,
                    BandWidth = Bandwidth.NARROW,
                    Multiplexor = true
                };
            }

            if (application.HasFlag(Application.AvgFine))
            {
                return new Key()
                {
                    Product = instrumentId.InstrumentType.ToString(),
                    FWVersion = instrumentId.FWVersion,
                    HeadFrequency = instrumentId.HeadFrequency,
                    Frequency = 75,
                    BandWidth = Bandwidth.BROAD,
                    Multiplexor = false
                };
            }

            throw new ArgumentException();
        }

        protected override void InitAvg(int configIdx = 0, bool echo = false)
        {
            // Only a missing plan is created; an existing plan keeps its other settings while
            // frequency and profile interval are forced.
            if (!PlanInitialized())
            {
                this.planConfig = new PlanConfig();
                ruleManager.SetDefaults<PlanConfig>(ref this.planConfig, key, configIdx);
            }
            this.PlanConfig.Frequency = 55;
            this.PlanConfig.ProfileInterval = 1800;

            this.profileConfig = new ProfileConfig();
            ruleManager.SetDefaults<ProfileConfig>(ref this.profileConfig, key, configIdx);

            this.ProfileConfig.BandwidthSelection = Bandwidth.NARROW;
            this.ProfileConfig.PowerLevel = -3;
            this.ProfileConfig.MultiplexorSelection = true;
            this.ProfileConfig.BlankingDistance = 2.0f;
            this.ProfileConfig.CellSize = 20;
            this.ProfileConfig.VelocityRange = 1.0f;

            // A surface buoy wins over up-looking orientation, also changes the shared application
            // config's orientation, and replaces the -3 power level with -6. Mounts that are
            // neither buoys nor up-looking keep the rule's default average interval.
            if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
            {
                this.applicationConfig.Orientation = Orientation.DownLooking;
                this.profileConfig.PowerLevel = -6;
                this.ProfileConfig.VelocityRange = 5.0f;
                this.ProfileConfig.AverageInterval = 300;
            }
            else if (applicationConfig.Mounting == Mounting.SubsurfaceBuoy || applicationConfig.Orientation == Orientation.UpLooking)
            {
                this.ProfileConfig.AverageInterval = 180;
            }

            this.ProfileConfig.CoordSystem = CoordinateSystem.ENU;

            this.tmavgConfig = new TmAvgConfig();
            ruleManager.SetDefaults<TmAvgConfig>(ref this.tmavgConfig, key, configIdx);
            // Copied after the mounting branch, so telemetry uses the final interval and frame.
            this.TmAvgConfig.AverageInterval = this.ProfileConfig.AverageInterval;
            TmAvgConfig.CellsDivisor = (ushort)1;
            TmAvgConfig.FileOutputEnabled = true;
            TmAvgConfig.SerialOutputEnabled = true;
            TmAvgConfig.CoordSystem = this.ProfileConfig.CoordSystem;
            TmAvgConfig.TiltDisabled = false;
            TmAvgConfig.PercentGoodEnabled = false;
            TmAvgConfig.BinMappingEnabled = false;

            // Telemetry is switched on only for buoy mounts; otherwise Enable keeps its rule
            // default.
            if (applicationConfig.Mounting == Mounting.SurfaceBuoy || applicationConfig.Mounting == Mounting.SubsurfaceBuoy)
            {
                TmAvgConfig.Enable = true;
            }
        }

        protected override void InitAvgFine()
        {
            // Fine mode reads defaults at index 1 under the same key InitAvg uses.
            int configIdx = 1;

            if (!PlanInitialized())
            {
                this.planConfig = new PlanConfig();
                ruleManager.SetDefaults<PlanConfig>(ref this.planConfig, key, configIdx);
            }
            this.planConfig.Frequency = 75;
            this.planConfig.ProfileInterval = 600;

            this.profileConfig = new ProfileConfig();
            ruleManager.SetDefaults<ProfileConfig>(ref this.profileConfig, key, configIdx);

            this.profileConfig.BandwidthSelection = Bandwidth.BROAD;
            this.profileConfig.PowerLevel = -6;
            this.profileConfig.MultiplexorSelection = false;
            this.profileConfig.BlankingDistance = 2.0f;
            this.profileConfig.CellSize = 5;
            this.profileConfig.VelocityRange = 1.0f;

            // Same mounting choices as InitAvg, except that power stays at -6 for every mounting.
            if (applicationConfig.Mounting == Mounting.SurfaceBuoy)
            {
                this.applicationConfig.Orientation = Orientation.DownLooking;
                this.profileConfig.VelocityRange = 5.0f;
                this.profileConfig.AverageInterval = 300;
            }
            else if (applicationConfig.Mounting == Mounting.SubsurfaceBuoy || applicationConfig.Orientation == Orientation.UpLooking)
            {
                this.profileConfig.AverageInterval = 180;
            }

            this.ProfileConfig.CoordSystem = CoordinateSystem.ENU;

            this.tmavgConfig = new TmAvgConfig();
            ruleManager.SetDefaults<TmAvgConfig>(ref this.tmavgConfig, key, configIdx);
            // Copied after the mounting branch, so telemetry averages over the profile's final
            // interval.
            this.TmAvgConfig.AverageInterval = this.ProfileConfig.AverageInterval;
            TmAvgConfig.CellsDivisor = (ushort)1;
            TmAvgConfig.FileOutputEnabled = true;
            TmAvgConfig.SerialOutputEnabled = true;
            TmAvgConfig.CoordSystem = this.ProfileConfig.CoordSystem;
            TmAvgConfig.TiltDisabled = false;
            TmAvgConfig.PercentGoodEnabled = false;
            TmAvgConfig.BinMappingEnabled = false;

            if (applicationConfig.Mounting == Mounting.SurfaceBuoy || applicationConfig.Mounting == Mounting.SubsurfaceBuoy)
            {
                TmAvgConfig.Enable = true;
            }
        }

        /// <summary>
        /// This head offers no ice mode, and the bottom-track and turbulence methods below are
        /// refused the same way, so callers get NotSupportedException.
        /// </summary>
        protected override void InitAvgIce(bool altimeter)
        {
            throw new NotSupportedException();
        }

        protected override void InitAvgBottomTrack(int configIdx = 0)
        {
            throw new NotSupportedException();
        }

        protected override void InitTurbulence(int configIdx, int beams, bool verticalBeam, bool wave, bool altimeter, bool tide, bool hr = false, bool hr5 = false, bool echo = false, bool waveProc = false, bool vel = true)
        {
            throw new NotSupportedException();
        }

    }
}
