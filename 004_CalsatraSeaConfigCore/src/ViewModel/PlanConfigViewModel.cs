using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Calsatra.Driver.AD2CP.DataModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.Model;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    /// <summary>
    ///     Plan configuration view model.
    /// </summary>
    [DisplayName("Plan")]
    [Description("Measurement plan configuration settings.")]
    public class PlanConfigViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        ///     Plan configuration.
        /// </summary>
        protected PlanConfig planConfig;

        /// <summary>
        ///     Plan season configuration.
        /// </summary>
        protected PlanConfig planConfigSeason;
                /// <summary>
        ///     Deployment configuration extension.
        /// </summary>
        protected DeploymenConfigExtension deploymenConfigExtension;

        /// <summary>
        ///     Velocity view model.
        /// </summary>
        protected SoundVelocityViewModel soundVelocityViewModel;

        /// <summary>
        ///     AD2CP configuration.
        /// </summary>
        protected AD2CPConfiguration ad2CPConfiguration;

        /// <summary>
        ///     Deployment count.
        /// </summary>
        protected int deploymentCount;
                
        #endregion

        #region Constructors

        /// <summary>
        ///     Constructor for the plan configuration view model.
        /// </summary>
        public PlanConfigViewModel(AD2CPConfiguration ad2CPConfiguration, PlanConfig planConfig, PlanConfig planConfigSeason, DeploymenConfigExtension deploymenConfigExtension)
        {
            // The season configuration may be null; when present, salinity and sound velocity
            // edits are mirrored into it.
            this.ad2CPConfiguration = ad2CPConfiguration;
            this.planConfig = planConfig;
            this.planConfigSeason = planConfigSeason;
            this.deploymenConfigExtension = deploymenConfigExtension;
           // Building the sound velocity child already writes the current velocity back and sends
           // DeploymentConfigChanged through the shared mediator.
           soundVelocityViewModel = new SoundVelocityViewModel(planConfig, planConfigSeason);
        }

        
        /// <summary>
        ///     Constructor for AD2CP the plan configuration view model.
        /// </summary>
        public PlanConfigViewModel(AD2CPConfiguration ad2CPConfiguration, PlanConfig planConfig, DeploymenConfigExtension deploymenConfigExtension)
        {
            // Without a season configuration, planConfigSeason stays null and edits touch only the
            // main plan.
            this.ad2CPConfiguration = ad2CPConfiguration;
            this.deploymenConfigExtension = deploymenConfigExtension;
            this.planConfig = planConfig;
            soundVelocityViewModel = new SoundVelocityViewModel(planConfig);
        }
              
        #endregion

        #region Properties

        /// <summary>
        ///     Deployment days.
        /// </summary>
        [Category("General")]
        [PropertyOrder(2)]
        [DisplayName("Deployment length (days)")]
        [Description("Specifies the desired length of the deployment.")]
        public int DesiredDeploymentDays
        {
            // Stored in the deployment extension rather than the plan; a change is announced only
            // through the mediator, not through PropertyChanged.
            get { return deploymenConfigExtension.DesiredDeploymentDays; }
            set
            {
                deploymenConfigExtension.DesiredDeploymentDays = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

           /// <summary>
        ///     Measured sound velocity.
        /// </summary>
        [Category("General")]
        [PropertyOrder(3)]
        [DisplayName("Sound velocity (m/s)")]
        [Description("Specifies the sound velocity to use.")]
        public SoundVelocityViewModel SoundVelocityViewModel
        {
            get { return soundVelocityViewModel; }
            set { soundVelocityViewModel = value; }
        }

        /// <summary>
        /// Sets salinity used in sound velocity calculations.
        /// </summary>
        [Category("General")]
        [PropertyOrder(4)]
        [DisplayName("Salinity (ppt)")]
        [Description("Specifies nominal salinity to use\r\nfor sound velocity calculations.")]
        public double Salinity
        {
            // Reads only the main plan; the season copy is kept equal by the setter.
            get { return planConfig.Salinity; }
            set
            {
                // Narrowed to float, so 35.1 is stored as the nearest float and may read back as
                // 35.099998.
                planConfig.Salinity = (float)value;
                if (planConfigSeason != null)
                {
                    planConfigSeason.Salinity = (float)value;
                }
                // Sent after both configurations are written, so listeners see matching values.
                Mediator.NotifyColleagues("DeploymentConfigChanged"); 
            } 
        }        
        #endregion

        #region Methods

        /// <summary>
        ///     Message notification handler.
        /// </summary>
        /// <param name="message">The message name.</param>
        /// <param name="source"> Content of the message, if the content is null, sender is the message content.</param>
        /// <param name="args">Content of the message, if the content isn't null, args is the message content.</param>
        public override void MessageNotification(string message, object source, object args)
        {
        }

        /// <summary>
        /// The child view model is registered with the same static mediator and must be disposed
        /// too, or it stays registered.
        /// </summary>
        public override void Dispose()
        {    
            soundVelocityViewModel.Dispose();
            base.Dispose();
        }
        #endregion
    }

    public class DeploymentTimeViewModel : BaseViewModel
    {

        #region Fields

        private DateTime time;

        private bool now;

        #endregion


         /// <summary>
        ///     Constructor for the deployment time view model.
        /// </summary>
        public DeploymentTimeViewModel()
        {
            // Defaults to starting now, with local time as a placeholder value.
            this.time = DateTime.Now;
            this.now = true;
        }

        /// <summary>
        /// Gets or sets the deployment time
        /// </summary>
        public DateTime Time
        {
            get { return this.time; }
            set
            {
                this.time = value;
                // Notifies even when the value is unchanged.
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }



        /// <summary>
        /// Gets or sets whether the deployment starts now
        /// </summary>
        public bool Now
        {
            get { return this.now; }
            set
            {
                this.now = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Message notification handler.
        /// </summary>
        /// <param name="message">The message name.</param>
        /// <param name="source"> Content of the message, if the content is null, sender is the message content.</param>
        /// <param name="args">Content of the message, if the content isn't null, args is the message content.</param>
        public override void MessageNotification(string message, object source, object args)
        {
        }


    }

    /// <summary>
    /// A stored sound velocity of zero means "measured"; any other value is a fixed velocity.
    /// </summary>
    public class SoundVelocityViewModel : BaseViewModel
    {
        #region Fields

        private PlanConfig planConfig;
        private PlanConfig planConfigSeason;
        private double lastValue;
        private bool measured;
        #endregion

         /// <summary>
        ///     Constructor for the sound velocity view model.
        /// </summary>
        public SoundVelocityViewModel(PlanConfig planConfig, PlanConfig planConfigSeason)
        {
            this.planConfig = planConfig;
            this.planConfigSeason = planConfigSeason;
            // Remembers the fixed velocity so that turning Measured off can restore it.
            this.lastValue = planConfig.SoundVelocity;
            // Either branch goes through the Measured setter and rewrites Value: 1500 stays 1500
            // with Measured false, and 0 stays 0 with Measured true. Both send
            // DeploymentConfigChanged.
            if (planConfig.SoundVelocity == 0)
            {
                Measured = true;
            }
            else
            {
                Measured = false;
            }
        }

         /// <summary>
        ///     Constructor for the sound velocity view model.
        /// </summary>
        public SoundVelocityViewModel(PlanConfig planConfig)
        {
            this.planConfig = planConfig;
            this.lastValue = planConfig.SoundVelocity;
            if (planConfig.SoundVelocity == 0)
            {
                Measured = true;
            }
            else
            {
                Measured = false;
            }
        }


        /// <summary>
        /// Gets or sets Suond Velocity
        /// </summary>
        public double Value
        {
            get { return this.planConfig.SoundVelocity; }
            set
            {
                // Narrowed to float, like every other plan value written here.
                this.planConfig.SoundVelocity = (float)value;

                if (this.planConfigSeason != null)
                {
                    this.planConfigSeason.SoundVelocity = (float)value;
                }
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        public bool Measured
        {
            get { return this.measured; }
            set
            {
                this.measured = value;
                if (this.measured)
                {
                    // The current value must be saved before it is zeroed: Value 1500 with
                    // Measured set true gives lastValue 1500 and Value 0, and setting it false
                    // gives 1500 back.
                    this.lastValue = Value;
                    this.Value = 0;
                }
                else
                {
                    this.Value = this.lastValue;
                }
            }
        }

        /// <summary>
        ///     Message notification handler.
        /// </summary>
        /// <param name="message">The message name.</param>
        /// <param name="source"> Content of the message, if the content is null, sender is the message content.</param>
        /// <param name="args">Content of the message, if the content isn't null, args is the message content.</param>
        public override void MessageNotification(string message, object source, object args)
        {
        }
    }
}
