/*
 * Presents display values for one burst configuration of a deployment, chosen by index. Some
 * values are read straight from that burst's settings. Others are computed by a performance
 * estimator built from the instrument's BBPInfo, the deployment config, the battery voltage and
 * the AHRS flag. Nothing is cached: each getter reads the shared configuration objects at the
 * moment it runs. After a ModeParameterChanged message, every property is re-announced so bound
 * views fetch fresh values.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Windows;
using Calsatra.Windows.PerformanceEstimator;
using Calsatra.SeaConfig.Core.Model;
using System;
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class TurbConsqVM : ModeConseqVM
    {
        private AD2CPConfiguration ad2cpConfiguration;

        private AppBasedDeployConfig appdeploymentConfig;

        /// <summary>
        /// Index used for both DeploymentConfig.BurstConfig and ApplicationConfig, so those two
        /// collections must line up entry for entry; it is not range-checked here.
        /// </summary>
        private int idx;

        public TurbConsqVM(AD2CPConfiguration ad2cpConfiguration, AppBasedDeployConfig appdeploymentConfig, int idx)
        {
            // Subscribing here is what makes MessageNotification run when mode parameters change;
            // without it the displayed values would stay stale.
            Mediator.Register(this, "ModeParameterChanged");
            this.ad2cpConfiguration = ad2cpConfiguration;
            this.appdeploymentConfig = appdeploymentConfig;
            this.idx = idx;
        }

        [DisplayName("Power level (dB)")]
        public float PowerLevel => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].PowerLevel;

        /// <summary>
        /// Always NARROW, whatever the burst configuration holds.
        /// </summary>
        [DisplayName("Long range mode")]
        public Bandwidth Bandwidth => Bandwidth.NARROW;

        [DisplayName("Number of pings")]
        public int NPings => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].NPings;

        [DisplayName("Horizontal prec. (cm/s)")]
        public double HorVelPrecision
        {
            get
            {
                BBPInfo bBPInfo = ad2cpConfiguration.BBPInfo;
                DeploymentConfig deploymentConfig = appdeploymentConfig.DeploymentConfig;
                BatteryCombo batteryCombo = appdeploymentConfig.BatteryCombo;
                // A new estimator is built on every read with flat: true, so the result tracks the
                // current configuration and battery voltage.
                PerformanceEstimator performanceEstimator = PerformanceEstimator.With(bBPInfo, deploymentConfig, batteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, flat: true);
                return performanceEstimator.GetHorizontalVelocityPrecisionBurst(idx);
            }
        }

        /// <summary>
        /// Converts the along-beam velocity range to horizontal by dividing by the sine of beam 0's
        /// Theta, with the angle turned from degrees into radians by the pi/180 factor. For
        /// example, Theta 25 gives sin ≈ 0.4226, so a range of 100 becomes about 236.6. Only the
        /// first beam's angle is used; a Theta of 0 makes the divisor zero.
        /// </summary>
        [DisplayName("Horizontal vel. range (cm/s)")]
        public double HorVelRange => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].VelocityRange / Math.Sin(0.017453292519943295 * ad2cpConfiguration.BBPInfo.BeamConfigurations[0].Theta);

        [DisplayName("Velocity range (cm/s)")]
        public double BeamVelRange => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].VelocityRange;

        [DisplayName("Configured range (m)")]
        [Description("Configured vertical measurement range.")]
        public double MeasurementRange
        {
            get
            {
                BBPInfo bBPInfo = ad2cpConfiguration.BBPInfo;
                DeploymentConfig deploymentConfig = appdeploymentConfig.DeploymentConfig;
                BatteryCombo batteryCombo = appdeploymentConfig.BatteryCombo;
                PerformanceEstimator performanceEstimator = PerformanceEstimator.With(bBPInfo, deploymentConfig, batteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, flat: true);
                // Comes from the same estimator setup as HorVelPrecision, so the two values always
                // agree on inputs.
                return performanceEstimator.GetMeasurementRangeBurst(idx);
            }
        }

        [DisplayName("Estimated range (m)")]
        [Description("Estimated theoretical profile range.\r\nThe actual maximum range depends on\r\nenvironmental conditions such as temperature,\r\nsalinity and suspended materials.")]
        public double NominalRange
        {
            get
            {
                InstrumentType instrumentType = appdeploymentConfig.InstrumentId.InstrumentType;
                // Reads the application entry at the same index as the burst, so a mismatch
                // between the two lists gives the wrong geography.
                Geography geography = appdeploymentConfig.ApplicationConfig[idx].Geography;
                // The adjustment depends on both the instrument type and the geography, and it
                // feeds into the nominal range as an attenuation term.
                float acoustincAttenuation = ApplicationConfigHelper.SnrAdjustment(instrumentType, geography);
                BBPInfo bBPInfo = ad2cpConfiguration.BBPInfo;
                DeploymentConfig deploymentConfig = appdeploymentConfig.DeploymentConfig;
                BatteryCombo batteryCombo = appdeploymentConfig.BatteryCombo;
                PerformanceEstimator performanceEstimator = PerformanceEstimator.With(bBPInfo, deploymentConfig, batteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, flat: true);
                return performanceEstimator.GetNominalRangeBurst(idx, acoustincAttenuation);
            }
        }

        [DisplayName("Blanking distance (m)")]
        public double BlankingDistance => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].BlankingDistance;

        [DisplayName("Number of cells")]
        public int NCell => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].NCells;

        [DisplayName("Cell size")]
        public float CellSize => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].CellSize;

        [DisplayName("Number of beams")]
        public int NBeam => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].NBeams;

        [DisplayName("Altimeter")]
        public bool Altimeter => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].Altimeter;

        [DisplayName("Vertical vel. prec.")]
        public double VertBeamVelPrecision
        {
            get
            {
                BBPInfo bBPInfo = ad2cpConfiguration.BBPInfo;
                DeploymentConfig deploymentConfig = appdeploymentConfig.DeploymentConfig;
                BatteryCombo batteryCombo = appdeploymentConfig.BatteryCombo;
                PerformanceEstimator performanceEstimator = PerformanceEstimator.With(bBPInfo, deploymentConfig, batteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, flat: true);
                // Uses the beam-5 estimate for this burst, which pairs with VelocityRange5 below
                // rather than with the horizontal figures above.
                return performanceEstimator.GetVelocityPrecisionBeam5(idx);
            }
        }

        [DisplayName("Vertical vel. rang")]
        public float VertBeamVelRange => appdeploymentConfig.DeploymentConfig.BurstConfig[idx].VelocityRange5;

        [DisplayName("Power")]
        [Description("Estimated power.")]
        public override double Power
        {
            get
            {
                BBPInfo bBPInfo = ad2cpConfiguration.BBPInfo;
                DeploymentConfig deploymentConfig = appdeploymentConfig.DeploymentConfig;
                BatteryCombo batteryCombo = appdeploymentConfig.BatteryCombo;
                PerformanceEstimator performanceEstimator = PerformanceEstimator.With(bBPInfo, deploymentConfig, batteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, flat: true);
                // Asks for a one-hour figure. EnergyConsumption multiplies this value by the
                // deployment hours, so changing the duration argument here would scale the total
                // energy as well.
                return performanceEstimator.GetPowerUsageBurst(idx, 1f, false);
            }
        }

        [DisplayName("MemoryUsagePerHour")]
        [Description("Estimated memory usage per hour.")]
        public double MemoryUsagePerHour
        {
            get
            {
                BBPInfo bBPInfo = ad2cpConfiguration.BBPInfo;
                DeploymentConfig deploymentConfig = appdeploymentConfig.DeploymentConfig;
                BatteryCombo batteryCombo = appdeploymentConfig.BatteryCombo;
                PerformanceEstimator performanceEstimator = PerformanceEstimator.With(bBPInfo, deploymentConfig, batteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, flat: true);
                // Same estimator call as MemoryUsage but over one hour, giving the per-hour rate.
                return performanceEstimator.GetMemoryUsageBurst(idx, 1f);
            }
        }

        [DisplayName("Power usage (Wh)")]
        [Description("Estimated power consumption for given days.")]
        public override double EnergyConsumption
        {
            get
            {
                // Days are converted to hours in integer arithmetic before multiplying. For
                // example, 30 days gives 720 hours, and a Power of 0.5 gives 360.
                int num = appdeploymentConfig.DeploymentDays * 24;
                return Power * (double)num;
            }
        }

        [DisplayName("Memory usage (MB)")]
        [Description("Estimated memory usage for given days.")]
        public override double MemoryUsage
        {
            get
            {
                BBPInfo bBPInfo = ad2cpConfiguration.BBPInfo;
                DeploymentConfig deploymentConfig = appdeploymentConfig.DeploymentConfig;
                BatteryCombo batteryCombo = appdeploymentConfig.BatteryCombo;
                PerformanceEstimator performanceEstimator = PerformanceEstimator.With(bBPInfo, deploymentConfig, batteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, flat: true);
                // Unlike EnergyConsumption, the full duration in hours goes to the estimator
                // directly as a float, rather than scaling a one-hour result afterwards.
                return performanceEstimator.GetMemoryUsageBurst(idx, appdeploymentConfig.DeploymentDays * 24f);
            }
        }

        /// <summary>
        /// Ignores the message text, source and args, and re-announces all 19 display properties.
        /// Each string must match a property name exactly, or views bound to that property will not
        /// refresh.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            OnPropertyChanged("PowerLevel");
            OnPropertyChanged("Bandwidth");
            OnPropertyChanged("NPings");
            OnPropertyChanged("HorVelPrecision");
            OnPropertyChanged("HorVelRange");
            OnPropertyChanged("BeamVelRange");
            OnPropertyChanged("MeasurementRange");
            OnPropertyChanged("NominalRange");
            OnPropertyChanged("BlankingDistance");
            OnPropertyChanged("NCell");
            OnPropertyChanged("CellSize");
            OnPropertyChanged("NBeam");
            OnPropertyChanged("Altimeter");
            OnPropertyChanged("VertBeamVelPrecision");
            OnPropertyChanged("VertBeamVelRange");
            OnPropertyChanged("Power");
            OnPropertyChanged("MemoryUsagePerHour");
            // EnergyConsumption depends on Power, so it is raised too even though it has no
            // estimator call of its own.
            OnPropertyChanged("EnergyConsumption");
            OnPropertyChanged("MemoryUsage");
        }
    }
}
