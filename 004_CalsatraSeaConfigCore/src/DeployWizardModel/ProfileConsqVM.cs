/*
 * Presents one profile entry of a deployment as read-only figures for a property grid. Plain
 * settings are read straight from ProfileConfig[idx], while ranges, precision, power and memory
 * are recomputed through PerformanceEstimator on every get, so each read reflects the
 * configuration as it is at that moment. Any notification makes the instance raise change events
 * for all its properties, which makes bound views read the getters again. Energy and memory totals
 * use the same estimator calls as the per-hour figures, but with the deployment length in place of
 * one hour.
 */
using Calsatra.Driver.AD2CP.DataModel;
using System;
using Calsatra.Windows.PerformanceEstimator;
using System.ComponentModel;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class ProfileConsqVM : ModeConseqVM
    {
        AD2CPConfiguration ad2cpConfiguration;
        AppBasedDeployConfig appdeploymentConfig;
        /// <summary>
        /// Index of the profile this view model shows. It selects
        /// DeploymentConfig.ProfileConfig[idx] and ApplicationConfig[idx] and is passed to every
        /// estimator call, so it must be valid for all of them.
        /// </summary>
        int idx;

        public ProfileConsqVM(AD2CPConfiguration ad2cpConfiguration, AppBasedDeployConfig appdeploymentConfig, int idx)
        {
            // Registration under "ModeParameterChanged" pairs with the MessageNotification
            // override at the end of the class, which refreshes every property.
            Mediator.Register(this, "ModeParameterChanged");
            this.ad2cpConfiguration = ad2cpConfiguration;
            this.appdeploymentConfig = appdeploymentConfig;
            this.idx = idx;
        }

        [DisplayName("Power level (dB)")]
        public float PowerLevel
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].PowerLevel; }
        }

        [DisplayName("Long range mode")]
        public Bandwidth Bandwidth
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].BandwidthSelection; }
        }
        [DisplayName("Number of pings")]
        public int NPings
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].NPings; }
        }
        [DisplayName("Horizontal prec. (cm/s)")]
        public double HorVelPrecision
        {
            // Like the other estimate getters, this builds the estimator on each read from the
            // current BBP info, deployment config, battery voltage and AHRS flag, so every grid
            // refresh repeats the whole estimate.
            get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled,true).GetHorizontalVelocityPrecision(idx); }
        }
        [DisplayName("Velocity range (cm/s)")]
        public double BeamVelRange
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].VelocityRange; }
        }
        [DisplayName("Horizontal vel. range (cm/s)")]
        public double HorVelRange
        {
            // Converts the beam velocity range to a horizontal one by dividing it by the sine of
            // the first beam's Theta in degrees. For example, 2.5 cm/s at Theta 25 gives 2.5 /
            // 0.4226 ≈ 5.92 cm/s. Only BeamConfigurations[0] is used, and a Theta of 0 makes the
            // double division return infinity.
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].VelocityRange / Math.Sin(Math.PI / 180 * ad2cpConfiguration.BBPInfo.BeamConfigurations[0].Theta); }
        }

        [DisplayName("Configured range (m)")]
        [Description("Configured vertical measurement range.")]
        public double MeasurementRange
        {
            get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled,true).GetMeasurementRange(idx); }
        }

        [DisplayName("Estimated range (m)")]
        [Description("Estimated theoretical profile range.\r\nThe actual maximum range depends on\r\nenvironmental conditions such as temperature,\r\nsalinity and suspended materials.")]
        public double NominalRange
        {
            get
            {
                // The SNR adjustment comes from the instrument type and the geography of the
                // matching ApplicationConfig entry, and it shifts the nominal range estimate for
                // this profile.
                var snrAdjustment = ApplicationConfigHelper.SnrAdjustment(appdeploymentConfig.InstrumentId.InstrumentType, appdeploymentConfig.ApplicationConfig[idx].Geography);
                return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled,true).GetNominalRange(idx, snrAdjustment);
            }
        }
        [DisplayName("Blanking distance (m)")]
        public double BlankingDistance
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].BlankingDistance; }
        }
        [DisplayName("Number of cells")]
        public int NCell
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].NCells; }
        }
        [DisplayName("Cell size")]
        public float CellSize
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].CellSize; }
        }
        [DisplayName("Number of beams")]
        public int NBeam
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].NBeams; }
        }
        [DisplayName("Altimeter")]
        public bool Altimeter
        {
            get { return appdeploymentConfig.DeploymentConfig.ProfileConfig[idx].Altimeter; }
        }


        [DisplayName("Power")]
        [Description("Estimated power.")]
        public override double Power
        {
            // Passes 1 where EnergyConsumption passes DeploymentDays * 24, so this is the estimate
            // for a single hour. Both calls pass false for the last two flags.
            get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled,true).GetPowerUsageAvg(idx, 1f, false, false);}
        }
        [DisplayName("MemoryUsagePerHour")]
        [Description("Estimated memory usage per hour.")]
        public double MemoryUsagePerHour
        {
            // Per-hour counterpart of MemoryUsage, with a duration of 1 instead of the deployment
            // hours.
            get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled,true).GetMemoryUsageAvg(idx, 1f); }
        }
        [DisplayName("Power usage (Wh)")]
        [Description("Estimated power consumption for given days.")]
        public override double EnergyConsumption
        {
            // The duration is the deployment length in hours, so 30 days gives 720. ToltalConseqVM
            // sums this value across all its mode view models.
            get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled,true).GetPowerUsageAvg(idx, appdeploymentConfig.DeploymentDays * 24f, false, false); }
        }
        [DisplayName("Memory usage (MB)")]
        [Description("Estimated memory usage for given days.")]
        public override double MemoryUsage
        {
            get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled,true).GetMemoryUsageAvg(idx, appdeploymentConfig.DeploymentDays * 24f); }
        }
        /// <summary>
        /// Ignores message, source and args. Each string must match a property name exactly; a
        /// property that is added or renamed without updating this list will not refresh in bound
        /// views.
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
            OnPropertyChanged("Power");
            OnPropertyChanged("MemoryUsagePerHour");
            OnPropertyChanged("EnergyConsumption");
            OnPropertyChanged("MemoryUsage");
        }
    }
    
}
