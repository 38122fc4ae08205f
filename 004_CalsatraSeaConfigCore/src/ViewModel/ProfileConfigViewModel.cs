/*
 * Exposes the main profile settings to a property grid, reading and writing directly through to
 * the given ProfileConfig and PlanConfig objects. The constructor computes the measurement load
 * once, as the configured ping count relative to the maximum returned by
 * BBPShared.NPingsAvgMeasLoad. It stores that load in the ConfigParameterExtension and wraps it in
 * a MeasurementloadViewModel; this class does not recompute the load when settings change. Each
 * setter writes the value, narrowing it where the model field is smaller, then broadcasts
 * "DeploymentConfigChanged" through the shared mediator. The "UpdateViewModel" message makes the
 * view model raise PropertyChanged for a list of setting names, so bound views reread the model.
 */
using System.ComponentModel;
using Calsatra.Driver.AD2CP.DataModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System;
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.Driver.Instrument;
using Calsatra.SeaConfig.Core.Model;
using Calsatra.Driver.AD2CP.Instrument;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    /// <summary>
    ///     Profile configuration view model.
    /// </summary>
    [Obsolete]
    [CategoryOrder("Frequency", 1)]
    [CategoryOrder("Measurement range and resolution", 2)]
    [CategoryOrder("Sampling rate", 3)]
    [DisplayName("Profile - main")]
    [Description("Profile - main")]
    public class ProfileConfigViewModel : BaseViewModel
    {
        #region Fields

        /// <summary>
        ///     Profile configuration.
        /// </summary>
        protected ProfileConfig profileConfig;

        /// <summary>
        ///     Plan configuration.
        /// </summary>
        protected PlanConfig planConfig;

        /// <summary>
        ///     Power level view model.
        /// </summary>
        protected PowerLevelViewModel powerLevelVM;

        /// <summary>
        ///     Measurement load view model.
        /// </summary>
        protected MeasurementloadViewModel measurmentloadVM;

        /// <summary>
        ///     Configuration parameter extension.
        /// </summary>
        private ConfigParameterExtension configParameterExtension;

        #endregion

        /// <summary>
        ///     Constructor for the profile configuration view model.
        /// </summary>
        public ProfileConfigViewModel(ProfileConfig profileConfig, BurstConfig burstConfig, EchoSounderConfig echoSounderConfig, PlanConfig planConfig, ConfigParameterExtension configParameterExtension)
        {
            //Gets configuration data
            this.profileConfig = profileConfig;
            // ProfileInterval and Frequency read and write this plan object rather than the
            // profile.
            this.planConfig = planConfig;
            // Built on the same profile object, so power-level edits land in the configuration
            // this view model shows; Dispose disposes whichever instance PowerLevel holds at that
            // time.
            this.powerLevelVM = new PowerLevelViewModel(profileConfig);
            // Must not be null, because the measurement load is written into it two lines below.
            this.configParameterExtension = configParameterExtension;
            //Calculates and sets the measurement load
            bool bsystemData = true;
            // A null echoSounderConfig is allowed and counts as zero echograms and no pulse
            // compression, while profileConfig and planConfig must be non-null. The multiplexer
            // flag is passed as 1 or 0, and system data is always passed as true.
            ushort maxNPings = (ushort)BBPShared.NPingsAvgMeasLoad(100, planConfig.Frequency, (int)profileConfig.AverageInterval, profileConfig.CellSize, (int)profileConfig.NCells, profileConfig.BlankingDistance, profileConfig.MultiplexorSelection == true ? 1 : 0, (int)profileConfig.NBeams, profileConfig.Altimeter, profileConfig.IceTrack, planConfig.BurstEnabled, echoSounderConfig != null ? echoSounderConfig.NEchograms : 0, echoSounderConfig != null ? echoSounderConfig.PulseCompEnabled : false, bsystemData);
            // Multiplying by 1.0 makes this a floating-point division so that partial loads are
            // not cut off; for example, NPings 30 with a maximum of 60 gives 50.0.
            configParameterExtension.MeasurementLoad = 100.0 * (profileConfig.NPings * 1.0) / (maxNPings * 1.0);
            // Created after the load is stored, so the extension it wraps already holds the
            // computed value.
            this.measurmentloadVM = new MeasurementloadViewModel(configParameterExtension);
        }

        #region Properties
        /// <summary>
        ///     Sample rate property for profiling. 
        /// </summary>
        [Category("Sampling rate")]
        [DisplayName("Measurement interval (s)")]
        [Description("Specifies the measurement data storage interval.")]
        [PropertyOrder(10)]
        public int ProfileInterval
        {
            get { return planConfig.ProfileInterval;}
            set 
            {
                // The int is narrowed to ushort. In an unchecked context, values outside 0..65535
                // wrap, so 70000 becomes 4464; AverageInterval and NCells narrow the same way.
                planConfig.ProfileInterval = (ushort)value;                
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Average interval property for profiling. 
        /// </summary>
        [Category("Sampling rate")]
        [DisplayName("Average interval (s)")]
        [Description("Specifies how long the instrument will be actively collecting\r\n" +
                     "current velocity profile data within each measurement interval.")]
        [PropertyOrder(11)]
        public int AverageInterval
        {
            get { return profileConfig.AverageInterval; }
            set 
            { 
                profileConfig.AverageInterval = (ushort)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        [Category("Sampling rate")]
        [DisplayName("Measurement load")]
        [Description("Specifies the relative time spent in active mode within each sample\r\nand can have value from 1 to 100 (always in active mode).\r\nThe minimum value depends on the instrument in use. With the Auto option\r\nselected, the program will automatically calculate an appropriate\r\nmeasurement load to target a velocity precision of 1 cm/s.")]
        [PropertyOrder(13)]
        public MeasurementloadViewModel MeasurementLoad
        {
            get { return this.measurmentloadVM; }
            set
            {
                // Only the reference held here is replaced; this setter does not write anything
                // into the ConfigParameterExtension.
                this.measurmentloadVM = value;                
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Number of bins property for profiling. 
        /// </summary>
        [Category("Measurement range and resolution")]
        [DisplayName("Number of cells")]
        [Description("Specifies how many cells are used\r\nin the current profile.")]
        [PropertyOrder(20)]
        public int NCells
        {
            get { return profileConfig.NCells; }
            set 
            {
                profileConfig.NCells = (ushort)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Bin size property for profiling. 
        /// </summary>
        [Category("Measurement range and resolution")]
        [DisplayName("Cell size (m)")]
        [Description("Specifies the vertical length of each depth cell\r\nin the current profile.")]
        [PropertyOrder(21)]
        public double CellSize
        {
            get { return profileConfig.CellSize; }
            set 
            { 
                // The double is stored as float, so the model keeps only float precision of what
                // the grid entered.
                profileConfig.CellSize = (float)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Power level property for profiling. 
        /// </summary>
        [Category("Measurement range and resolution")]
        [DisplayName("Power level")]
        [Description("Specifies how much acoustic energy\r\nthe instrument transmits into the water.")]
        [PropertyOrder(22)]
        public PowerLevelViewModel PowerLevel
        {
            get { return powerLevelVM; }
            set 
            {
                // The previous instance is not disposed here; only the instance held when Dispose
                // runs is disposed.
                powerLevelVM = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Velocity range property for profiling. 
        /// </summary>
        [Category("Measurement range and resolution")]
        [DisplayName("Velocity range (m/s)")]
        [Description("Sets the maximum anticipated along-beam velocity.")]
        [PropertyOrder(23)]
        public double VelocityRange
        {
            get { return profileConfig.VelocityRange; }
            set 
            { 
                profileConfig.VelocityRange = (float)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Blanking distance property for profiling. 
        /// </summary>
        [Category("Measurement range and resolution")]
        [DisplayName("Blanking distance (m)")]
        [Description("Specifies the distance from instrument head\r\nto the start of the first measurement cell.")]
        [PropertyOrder(24)]
        public double BlankingDistance
        {
            get { return profileConfig.BlankingDistance; }
            set 
            {
                profileConfig.BlankingDistance = (float)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }

        /// <summary>
        ///     Frequency property for profiling. 
        /// </summary>
        [Category("Frequency")]
        [DisplayName("Frequency (kHz)")]
        [Description("Specifies the transmit frequency to be used.\r\nThe frequency determines profiling range\r\nand affects standard deviation.")]
        [PropertyOrder(30)]
        public int Frequency
        {
            get { return planConfig.Frequency; }
            set
            {
                planConfig.Frequency = value;
                // Unlike the other setters, this one passes null and this view model as the two
                // extra arguments, so it is the only setter here that sends a payload with
                // "DeploymentConfigChanged".
                Mediator.NotifyColleagues("DeploymentConfigChanged", null , this);
            }
        }

        /// <summary>
        ///     Bandwitdh property for profiling. 
        /// </summary>
        [Category("Frequency")]
        [DisplayName("Long range mode")]
        [Description("Specifies the transmit bandwith to be used.\r\n\r\nNARROW maximizes range,\r\nBROAD maximizes velocity precision.")]
        [PropertyOrder(31)]
        public Bandwidth BandwidthSelection
        {
            get { return profileConfig.BandwidthSelection; }
            set 
            { 
                profileConfig.BandwidthSelection = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged");
            }
        }
       
        #endregion

        /// <summary>
        ///     Message notification handler.
        /// </summary>
        /// <param name="message">The message name.</param>
        /// <param name="source"> Content of the message, if the content is null, sender is the message content.</param>
        /// <param name="args">Content of the message, if the content isn't null, args is the message content.</param>
        public override void MessageNotification(string message, object source, object args)
        {
            // Only "UpdateViewModel" is handled; every other message, including
            // "DeploymentConfigChanged", is ignored here.
            switch (message)
            {
                // Each raised name tells bound views to reread that value from the model, which
                // covers changes made to the configuration objects outside this view model.
                case "UpdateViewModel":
                    OnPropertyChanged("MeasurementInterval");
                    OnPropertyChanged("AverageInterval");
                    OnPropertyChanged("NPings");
                    OnPropertyChanged("NCells");
                    OnPropertyChanged("CellSize");
                    OnPropertyChanged("VelocityRange");
                    OnPropertyChanged("PowerLevel");
                    OnPropertyChanged("Frequency");
                    OnPropertyChanged("MultiplexorSelection");
                    OnPropertyChanged("BandwidthSelection");
                    OnPropertyChanged("BlankingDistance");
                    OnPropertyChanged("MeasurementLoad");
                    break;
            }
        }

        public override void Dispose()
        {
             // Disposes the current power-level view model before base.Dispose unregisters this
             // one; if PowerLevel was set to null, this line throws.
             PowerLevel.Dispose();
            base.Dispose();
        }
    }
}
