/*
 * Links the burst interval stored in PlanConfig with a continuous-mode flag kept only in this
 * object. While the flag is set, changing the interval, or setting the flag itself, recomputes
 * BurstConfig.NSamples with BBPShared.CalcMaxNSburst. That call takes the interval, the sampling
 * rate and the current sample count.
 */
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    public class BurstMeasurementViewModel : BaseViewModel
    {
        #region models
        private readonly PlanConfig planConfig;
        private readonly BurstConfig burstConfig;
        #endregion
        /// <summary>
        /// Starts false and is never written to either model, so each new instance begins
        /// non-continuous whatever the loaded configuration holds.
        /// </summary>
        private bool continuous;

        #region ctor
        public BurstMeasurementViewModel(PlanConfig planConfig, BurstConfig burstConfig)
            : base()
        {
            this.planConfig = planConfig;
            this.burstConfig = burstConfig;
        }
        #endregion

        #region Accessors
        public int Value
        {
            get
            {
                return planConfig.BurstInterval;
            }
            set
            {
                // The interval is written first so the recalculation uses it. The int is narrowed
                // to ushort, wrapping outside 0 to 65535 in an unchecked context.
                planConfig.BurstInterval = (ushort)value;
                if (continuous)
                    burstConfig.NSamples = (uint)BBPShared.CalcMaxNSburst((int)planConfig.BurstInterval, (float)burstConfig.SamplingRate, (int)burstConfig.NSamples);
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        public bool Continuous
        {
            get
            {
                return continuous;
            }
            set
            {
                // Turning the flag on recomputes NSamples immediately. Turning it off leaves
                // NSamples at its last value.
                continuous = value;
                if (continuous)
                    burstConfig.NSamples = (uint)BBPShared.CalcMaxNSburst((int)planConfig.BurstInterval, (float)burstConfig.SamplingRate, (int)burstConfig.NSamples);
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }
        #endregion

        /// <summary>
        /// Refreshes both bound values on "UpdateViewModel"; all other messages are ignored.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            if(message == "UpdateViewModel")
            {
                OnPropertyChanged("Value");
                OnPropertyChanged("Continuous");
            }
        }
    }
}
