/*
 * Aggregates several per-mode view models into deployment totals. Energy and memory are summed
 * over the held list, while configured and estimated length come from the shared deployment config
 * and PerformanceEstimator. ModeConseqVM is the abstract contract each mode supplies. Disposing
 * the aggregator disposes every member, including members added after construction.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using Calsatra.Windows.PerformanceEstimator;
using System.ComponentModel;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System.Windows;
using Calsatra.Driver.AD2CP.Instrument;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class ToltalConseqVM : ContentViewModel
    {
        AppBasedDeployConfig appBasedDeployConfig;
        AD2CPConfiguration ad2cpConfiguration;
        List<ModeConseqVM> conseqVMs;
        public ToltalConseqVM(AppBasedDeployConfig appBasedDeployConfig, AD2CPConfiguration ad2cpConfiguration, params ModeConseqVM[] conseqVMs)
        {
            Mediator.Register(this, "ModeParameterChanged");
            this.appBasedDeployConfig = appBasedDeployConfig;
            this.ad2cpConfiguration = ad2cpConfiguration;
            // Because of params, zero arguments are allowed; that gives an empty list whose sums
            // stay 0 until AddModeConseqVM adds entries.
            this.conseqVMs = conseqVMs.ToList();
        }
        public void AddModeConseqVM(ModeConseqVM conseqVm)
        {
            this.conseqVMs.Add(conseqVm);
        }

        [Browsable(false)]
        public IEnumerable<ModeConseqVM> ModeConseqVMs
        {
            get { return conseqVMs; }
        }

        public override void Dispose()
        {
            base.Dispose();
            // Base disposal runs first, then each held mode view model is disposed, so anything
            // else holding those instances sees them disposed too.
            this.conseqVMs.ForEach(x => { x.Dispose(); });
        }

        [DisplayName("Power usage (Wh)")]
        public double EnergyConsumption
        {
            get { return conseqVMs.Sum(x => { return x.EnergyConsumption; }); }

        }

        [DisplayName("Memory usage (MB)")]
        public double MemoryUsage
        {
            get
            {
                return conseqVMs.Sum(x => { return x.MemoryUsage; });
            }
        }

        [DisplayName("Configured length (days)")]
        public double ConfiguredLength
        {
            get { return appBasedDeployConfig.DeploymentDays; }
        }

        [DisplayName("Estimated max length (days)")]
        public double EstimatedLength
        {
            // The estimated duration is derived from battery volume and does not depend on
            // DeploymentDays, so it can be set against ConfiguredLength.
            get { return PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appBasedDeployConfig.DeploymentConfig, appBasedDeployConfig.BatteryCombo.Voltage, appBasedDeployConfig.AhrsInstalled,true).GetDurationBy( appBasedDeployConfig.BatteryCombo.Volume); }
        }


        /// <summary>
        /// Refreshes only the four totals; the member view models are not notified from here.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            OnPropertyChanged("EnergyConsumption");
            OnPropertyChanged("MemoryUsage");
            OnPropertyChanged("ConfiguredLength");
            OnPropertyChanged("EstimatedLength");
        }

    }
    
    public abstract class ModeConseqVM : ContentViewModel
    {
        protected ModeConseqVM()
        {
        }

        public abstract double EnergyConsumption
        {
            get;
        }

        public abstract double Power
        {
            get;
        }

        public abstract double MemoryUsage
        {
            get;
        }
    }
}
