/*
 * Exposes averaging-mode deployment settings to a property grid. It reads and writes straight
 * through to the ProfileConfig and PlanConfig objects it was handed, and keeps no copies of its
 * own. Each setter converts the grid's int, double or bool to the model's field type, stores it,
 * then broadcasts "DeploymentConfigChanged" through the Mediator. Power level and measurement load
 * are handled by sub-view-models built in the constructor over the same model objects. An
 * "UpdateViewModel" message makes it raise property-change notifications, so bound views read each
 * value from the models again.
 */
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core.Model;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    /// <summary>
    /// DisplayName and Description label the object in the grid. The CategoryOrder ranks put
    /// Functions first and Sampling rate last, and PropertyOrder sorts rows within each category,
    /// tens for sampling, twenties for range, thirties for functions.
    /// </summary>
    [DisplayName("Average measurements")]
    [Description("Averaging mode configuration settings.")]
    [CategoryOrder("Functions", 1)]
    [CategoryOrder("General", 2)]
    [CategoryOrder("Measurement range and resolution", 3)]
    [CategoryOrder("Sampling rate", 4)]
    public class AverageDataViewModel : BaseViewModel
    {
        #region models

        /// <summary>
        /// Held by reference, so every setter changes the caller's objects directly and anyone else
        /// holding the same instances sees the edits at once.
        /// </summary>
        protected ProfileConfig profileConfig;
        protected PlanConfig planConfig;

        #endregion

        #region UI Classes

        /// <summary>
        /// Nested editors for values that need more than one field each: power level has an Off
        /// switch, and measurement load has an Auto switch.
        /// </summary>
        protected PowerLevelViewModel powerLevelVM;
        protected MeasurementloadViewModel measurementloadVM;

        #endregion

        #region ctor

        /// <summary>
        /// PowerLevelViewModel gets the same profileConfig instance, so its edits land in the
        /// object this class reads. configParameterExtension is used only to build the
        /// measurement-load sub-view-model.
        /// </summary>
        public AverageDataViewModel(ProfileConfig profileConfig, PlanConfig planConfig, ConfigParameterExtension configParameterExtension)
            : base()
        {
            this.profileConfig = profileConfig;
            this.planConfig = planConfig;
            powerLevelVM = new PowerLevelViewModel(profileConfig);
            measurementloadVM = new MeasurementloadViewModel(configParameterExtension);
        }

        #endregion

        #region Sampling rate

        [Category("Sampling rate")]
        [DisplayName("Measurement interval (s)")]
        [Description("Specifies the measurement data storage interval.")]
        [PropertyOrder(10)]
        public int ProfileInterval
        {
            // The interval is stored as ushort and the int setter casts without a range check. In
            // an unchecked context 70000 becomes 4464 and -1 becomes 65535.
            get { return planConfig.ProfileInterval; }
            set
            {
                planConfig.ProfileInterval = (ushort)value;
                // The broadcast comes after the write, so listeners that query the models see the
                // new value.
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Sampling rate")]
        [DisplayName("Average interval (s)")]
        [Description("Specifies how long the instrument will be\r\n" +
                     "actively collecting current velocity\r\n" +
                     "profile data within each measurement interval.")]
        [PropertyOrder(11)]
        public int AverageInterval
        {
            get { return profileConfig.AverageInterval; }
            set
            {
                // Same ushort narrowing as ProfileInterval. The average interval lives in
                // ProfileConfig, while the measurement interval above lives in PlanConfig.
                profileConfig.AverageInterval = (ushort)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Sampling rate")]
        [DisplayName("Measurement load (%)")]
        [Description("Specifies the relative time spent in active mode within the average\r\n" +
                     "interval and can have value from 1 to 100 (always in active mode).\r\n" +
                     "The minimum value depends on the instrument in use and the length\r\n" +
                     "of the average interval. With the Auto option selected, the program\r\n" +
                     "will automatically calculate an appropriate measurement load to target\r\n" +
                     "a horizontal velocity precision of 1 cm/s.")]
        [PropertyOrder(12)]
        public MeasurementloadViewModel MeasurementLoad
        {
            // The grid receives the sub-view-model object itself, and edits go through its own
            // Value and Auto properties rather than through this setter.
            get { return measurementloadVM; }
            set
            {
                // Only the reference held here is swapped. The new instance may point at a
                // different ConfigParameterExtension than the one given to the constructor.
                measurementloadVM = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }
        #endregion

        #region Measurement range and resolution

        [Category("Measurement range and resolution")]
        [DisplayName("Number of cells")]
        [Description("Specifies how many cells are used\r\n" +
                     "in the current profile.")]
        [PropertyOrder(20)]
        public int NCells
        {
            get { return profileConfig.NCells; }
            set
            {
                // Narrowed to ushort like the intervals, so values above 65535 or below zero wrap
                // in an unchecked context.
                profileConfig.NCells = (ushort)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Measurement range and resolution")]
        [DisplayName("Cell size (m)")]
        [Description("Specifies the vertical length of each\r\n" +
                     "depth cell in the current profile.")]
        [PropertyOrder(21)]
        public double CellSize
        {
            // Unlike BlankingDistance, this is not rounded on read, so a float value widened to
            // double can show extra digits.
            get { return profileConfig.CellSize; }
            set
            {
                // The cast to float keeps about seven significant digits. For example, 0.1 is
                // stored as the nearest float and reads back as 0.100000001490116.
                profileConfig.CellSize = (float)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Measurement range and resolution")]
        [DisplayName("Blanking distance (m)")]
        [Description("Specifies the distance from instrument head\r\n" +
                     "to the start of the first measurement cell.")]
        [PropertyOrder(22)]
        public double BlankingDistance
        {
            // Rounding to two decimals hides the float-to-double widening on read, so a stored
            // 0.1f comes back as 0.1. Math.Round with no mode argument rounds a midpoint to the
            // even neighbour.
            get { return Math.Round(profileConfig.BlankingDistance,2); }
            set
            {
                profileConfig.BlankingDistance = (float)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Measurement range and resolution")]
        [DisplayName("Power level")]
        [Description("Specifies how much acoustic energy\r\n" +
                     "the instrument transmits into the water.")]
        [PropertyOrder(23)]
        public PowerLevelViewModel PowerLevel
        {
            get { return powerLevelVM; }
            set
            {
                // Replaces only this reference. The replacement decides which model its Value
                // setter writes to.
                powerLevelVM = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Measurement range and resolution")]
        [DisplayName("Velocity range (m/s)")]
        [Description("Sets the maximum anticipated along-beam velocity.")]
        [PropertyOrder(24)]
        public double VelocityRange
        {
            get { return profileConfig.VelocityRange; }
            set
            {
                // Stored as float with the same precision loss as CellSize, and not rounded on
                // read.
                profileConfig.VelocityRange = (float)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Measurement range and resolution")]
        [DisplayName("Long range mode")]
        [Description("Specifies the transmit bandwith to be used.\r\n\r\n" +
                     "NARROW maximizes range,\r\n" +
                     "BROAD maximizes velocity precision.")]
        [PropertyOrder(25)]
        public Bandwidth BandwidthSelection
        {
            get { return profileConfig.BandwidthSelection; }
            set
            {
                // The enum value is stored unchanged; no conversion is needed because the model
                // uses the same Bandwidth type.
                profileConfig.BandwidthSelection = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }
        #endregion

        #region Functions

        [Category("Functions")]
        [DisplayName("Altimeter")]
        [Description("Specifies if the altimeter mode is enabled.")]
        [PropertyOrder(30)]
        public bool AltimeterEnable
        {
            get { return profileConfig.Altimeter; }
            set
            {
                // Bool flags are copied as they are. Each toggle still broadcasts the change like
                // the numeric settings.
                profileConfig.Altimeter = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Functions")]
        [DisplayName("Bottom track")]
        [Description("Description...")]
        [PropertyOrder(31)]
        public bool BottomTrackEnable
        {
            get { return profileConfig.BottomTrack; }
            set
            {
                profileConfig.BottomTrack = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Functions")]
        [DisplayName("Ice track")]
        [Description("Description...")]
        [PropertyOrder(32)]
        public bool IceTrackEnable
        {
            get { return profileConfig.IceTrack; }
            set
            {
                profileConfig.IceTrack = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        #endregion

        /// <summary>
        /// Only "UpdateViewModel" is handled, and every other message is ignored. Raising a change
        /// for each name makes bound views call the getters again, and the getters pull the current
        /// model values after outside edits. The names are plain strings, so renaming a property
        /// also means changing its entry here.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            if (message == "UpdateViewModel")
            {
                OnPropertyChanged("Enabled");
                OnPropertyChanged("ProfileInterval");
                OnPropertyChanged("AverageInterval");
                OnPropertyChanged("NPings");
                OnPropertyChanged("NCells");
                OnPropertyChanged("CellSize");
                OnPropertyChanged("BlankingDistance");
                OnPropertyChanged("PowerLevel");
                OnPropertyChanged("VelocityRange");
                OnPropertyChanged("BandwidthSelection");
                OnPropertyChanged("AltimeterEnable");
                OnPropertyChanged("MeasurementLoad");
            }
        }

        /// <summary>
        /// Disposes the power-level sub-view-model, reached through the PowerLevel property so a
        /// replaced instance is the one disposed, and then runs the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            PowerLevel.Dispose();
            base.Dispose();
        }
    }
}
