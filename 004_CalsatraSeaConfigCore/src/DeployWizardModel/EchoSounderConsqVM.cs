/*
 * Shows one burst entry of a deployment configuration, picked by an index, as read-only properties
 * labelled for display. Plain settings are read straight from the burst configuration at that
 * index. Precision, range, power and memory figures are computed on every read by building a
 * performance estimator from the instrument's beam info, the deployment configuration, the battery
 * voltage and the AHRS flag. Nothing is cached, so each message notification raises a change event
 * for every property and bound views read the current values again.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Windows.PerformanceEstimator;
using System;
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel {
	public class EchoSounderConsqVM : ModeConseqVM {
		private AD2CPConfiguration ad2cpConfiguration;
		private AppBasedDeployConfig appdeploymentConfig;
		/// <summary>
		/// Indexes both the burst configuration and the application configuration, so it must be in
		/// range for each list or the getters fail.
		/// </summary>
		private int idx;
		public EchoSounderConsqVM(AD2CPConfiguration ad2cpConfiguration, AppBasedDeployConfig appdeploymentConfig, int idx) {
			this.ad2cpConfiguration = ad2cpConfiguration;
			this.appdeploymentConfig = appdeploymentConfig;
			this.idx = idx;
		}

		[DisplayName("Power level (dB)")] public float PowerLevel { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].PowerLevel; } }
		/// <summary>
		/// Constant: the displayed mode is always narrow, whatever the configuration holds.
		/// </summary>
		[DisplayName("Long range mode")] public Bandwidth Bandwidth { get { return Bandwidth.NARROW; } }
		[DisplayName("Number of pings")] public int NPings { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].NPings; } }
		/// <summary>
		/// Builds a new estimator on each read with the same five arguments as the other computed
		/// properties, so it reflects any configuration edits made since the last read.
		/// </summary>
		[DisplayName("Horizontal prec. (cm/s)")] public double HorVelPrecision { get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, true).GetHorizontalVelocityPrecisionBurst(idx); } }
		/// <summary>
		/// Converts the beam velocity range to a horizontal range by dividing by the sine of the
		/// first beam's Theta, converted from degrees to radians. For example, a range of 2.5 with
		/// Theta 25° gives 2.5 / 0.4226 ≈ 5.92. A Theta of 0 gives a double division by zero, so
		/// the result is infinity.
		/// </summary>
		[DisplayName("Horizontal vel. range (cm/s)")] public double HorVelRange { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].VelocityRange / Math.Sin(Math.PI / 180 * ad2cpConfiguration.BBPInfo.BeamConfigurations[0].Theta); } }
		[DisplayName("Velocity range (cm/s)")] public double BeamVelRange { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].VelocityRange; } }
		[DisplayName("Configured range (m)"), Description("Configured vertical measurement range.")] public double MeasurementRange { get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, true).GetMeasurementRangeEchoSounder(idx); } }
		/// <summary>
		/// The SNR adjustment comes from the instrument type and the geography in the application
		/// config at the same index, then goes to the estimator.
		/// </summary>
		[DisplayName("Estimated range (m)"), Description("Estimated theoretical profile range.\r\nThe actual maximum range depends on\r\nenvironmental conditions such as temperature,\r\nsalinity and suspended materials.")]
		public double NominalRange { get { var snriAdjustment = ApplicationConfigHelper.SnrAdjustment(appdeploymentConfig.InstrumentId.InstrumentType, appdeploymentConfig.ApplicationConfig[idx].Geography); return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, true).GetNominalRangeEchoSounder(idx, snriAdjustment); } }
		[DisplayName("Blanking distance (m)")] public double BlankingDistance { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].BlankingDistance; } }
		[DisplayName("Number of cells")] public int NCell { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].NCells; } }
		[DisplayName("Cell size")] public float CellSize { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].CellSize; } }
		[DisplayName("Number of beams")] public int NBeam { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].NBeams; } }
		[DisplayName("Altimeter")] public bool Altimeter { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].Altimeter; } }
		[DisplayName("Vertical vel. prec.")] public double VertBeamVelPrecision { get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, true).GetVelocityPrecisionBeam5(idx); } }
		[DisplayName("Vertical vel. rang")] public float VertBeamVelRange { get { return appdeploymentConfig.DeploymentConfig.BurstConfig[idx].VelocityRange5; } }
		/// <summary>
		/// Acts as the per-hour figure: EnergyConsumption multiplies it by deployment hours.
		/// </summary>
		[DisplayName("Power"), Description("Estimated power.")] public override double Power { get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, true).GetPowerUsageBurst(idx, 1f, false); } }
		[DisplayName("MemoryUsagePerHour"), Description("Estimated memory usage per hour.")] public double MemoryUsagePerHour { get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, true).GetMemoryUsageBurst(idx, 1f); } }
		/// <summary>
		/// Deployment days become hours, then scale Power. For example, 10 days give 240 hours, and
		/// a Power of 0.5 gives 120.
		/// </summary>
		[DisplayName("Power usage (Wh)"), Description("Estimated power consumption for given days.")] public override double EnergyConsumption { get { var hrs = appdeploymentConfig.DeploymentDays * 24; return Power * hrs; } }
		/// <summary>
		/// Unlike EnergyConsumption, the total hours go to the estimator directly as a float
		/// instead of scaling the per-hour value.
		/// </summary>
		[DisplayName("Memory usage (MB)"), Description("Estimated memory usage for given days.")] public override double MemoryUsage { get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appdeploymentConfig.DeploymentConfig, appdeploymentConfig.BatteryCombo.Voltage, appdeploymentConfig.AhrsInstalled, true).GetMemoryUsageBurst(idx, appdeploymentConfig.DeploymentDays * 24f); } }

		/// <summary>
		/// Ignores its arguments and signals a change for every displayed property. Each string
		/// must match a property name exactly, and any new property needs its own line here or
		/// views will show stale values.
		/// </summary>
		public override void MessageNotification(string message, object source, object args) {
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
			OnPropertyChanged("EnergyConsumption");
			OnPropertyChanged("MemoryUsage");
		}
	}
}
