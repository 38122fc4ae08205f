/*
 * Exposes burst-mode deployment settings to a property grid, writing through to a BurstConfig and
 * to the burst interval in a PlanConfig. As in the averaging view model, each setter narrows the
 * value to the model's type, stores it and broadcasts "DeploymentConfigChanged". The measurement
 * interval and its continuous flag are handled by a BurstMeasurementViewModel that shares both
 * models. When continuous is set, a sampling-rate change recomputes NSamples from the interval and
 * the rate. Beam settings are linked: setting the number of beams also sets BeamSel, and the
 * hidden Beam5 property goes through DeploymentConfigResolver. An "UpdateViewModel" message
 * refreshes every bound value.
 */
using Calsatra.AD2CP.Shared;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core.Model;
using System;
using System.ComponentModel;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace Calsatra.SeaConfig.Core.ViewModel
{
    [DisplayName("Burst measurements")]
    [Description("Burst mode configuration settings.")]
    [CategoryOrder("Functions", 1)]
    [CategoryOrder("General", 2)]
    [CategoryOrder("Measurement range and resolution", 3)]
    [CategoryOrder("Sampling rate", 4)]
    public class BurstDataViewModel : BaseViewModel
    {
        #region Models
        /// <summary>
        /// Read here only by the SamplingRate setter for the burst interval; otherwise it is handed
        /// to the burst measurement sub-view-model.
        /// </summary>
        private PlanConfig planconfig;
        /// <summary>
        /// Not readonly because the Beam5 setter passes this field by ref to
        /// DeploymentConfigResolver.SetupBeamsBy, which is then able to assign it.
        /// </summary>
        private BurstConfig burstConfig;
        #endregion
        #region UI Classes
        protected PowerLevelViewModel powerLevelVM;
        protected BurstMeasurementViewModel burstMeasurementViewModel;
        protected MeasurementloadViewModel measurementloadVM;
        #endregion
        #region ctor
        /// <summary>
        /// powerLevelVM and burstMeasurementViewModel receive the same burstConfig instance this
        /// class edits, so all three act on one object.
        /// </summary>
        public BurstDataViewModel(BurstConfig burstConfig, PlanConfig planConfig, ConfigParameterExtension configParameterExtension)
            : base()
        {
            planconfig = planConfig;
            this.burstConfig = burstConfig;
            powerLevelVM = new PowerLevelViewModel(burstConfig);
            burstMeasurementViewModel = new BurstMeasurementViewModel(planconfig, burstConfig);
            measurementloadVM = new MeasurementloadViewModel(configParameterExtension);
        }
        #endregion

        #region Sampling rate

        [Category("Sampling rate")]
        [DisplayName("Measurement interval (s)")]
        [Description("Specifies the burst data storage interval.")]
        [PropertyOrder(10)]
        public BurstMeasurementViewModel BurstMeasurementInterval
        {
            // The interval value and the continuous flag both sit in the sub-view-model. The flag
            // is kept only in that object's memory and is not stored in either config.
            get { return burstMeasurementViewModel; }
            set
            {
                burstMeasurementViewModel = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Sampling rate")]
        [DisplayName("Sampling rate (Hz)")]
        [Description("Specifies the sampling rate for\r\n" +
                     "burst data measurements.")]
        [PropertyOrder(11)]
        public int SamplingRate
        {
            get { return burstConfig.SamplingRate; }
            set
            {
                // The rate is stored before the recalculation, so CalcMaxNSburst sees the new
                // rate. It is narrowed to ushort like the other counts.
                burstConfig.SamplingRate = (ushort)value;
                // The flag is read through the BurstMeasurementInterval property, so a replaced
                // sub-view-model supplies it. In continuous mode NSamples is recomputed from the
                // burst interval, the rate and the current count, and the result is cast to uint.
                // Otherwise NSamples keeps whatever was entered.
                if(BurstMeasurementInterval.Continuous)
                    burstConfig.NSamples = (uint)BBPShared.CalcMaxNSburst((int)planconfig.BurstInterval, (float)burstConfig.SamplingRate, (int)burstConfig.NSamples);
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Sampling rate")]
        [DisplayName("Number of samples")]
        [Description("Specifies the number of samples\r\n" +
                     "in each burst measurement.")]
        [PropertyOrder(12)]
        public int NSamples
        {
            // The model holds a uint. In an unchecked context, counts above int.MaxValue read back
            // negative, for example 3000000000 shows as -1294967296.
            get { return (int)burstConfig.NSamples; }
            set
            {
                // A manual entry replaces any computed count. A negative int wraps, so -1 becomes
                // 4294967295. In continuous mode, a later change of rate, interval or the flag
                // recomputes it.
                burstConfig.NSamples = (uint)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Sampling rate")]
        [DisplayName("Measurement load")]
        [Description("Specifies the relative time spent in active mode within the average\r\n" +
                     "interval and can have value from 1 to 100 (always in active mode).\r\n" +
                     "The minimum value depends on the instrument in use and the length\r\n" +
                     "of the average interval. With the Auto option selected, the program\r\n" +
                     "will automatically calculate an appropriate measurement load to target\r\n" +
                     "a horizontal velocity precision of 1 cm/s.")]
        [PropertyOrder(13)]
        public MeasurementloadViewModel MeasurementLoad
        {
            get { return measurementloadVM; }
            set
            {
                // Swaps only the reference; edits normally arrive through the sub-view-model's own
                // Value and Auto.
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
            get { return burstConfig.NCells; }
            set
            {
                // Narrowed to ushort without a range check, as in the averaging view model.
                burstConfig.NCells = (ushort)value;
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
            get { return burstConfig.CellSize; }
            set
            {
                // Stored as float, so about seven significant digits survive.
                burstConfig.CellSize = (float)value;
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
            // Rounded to two decimals on read to hide float-to-double widening, so 0.1f shows as
            // 0.1.
            get { return Math.Round(burstConfig.BlankingDistance, 2); }
            set
            {
                burstConfig.BlankingDistance = (float)value;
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
                // The replacement decides which model its Value writes to.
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
            get { return burstConfig.VelocityRange; }
            set
            {
                // Stored as float. This is a separate field from the fifth-beam range below.
                burstConfig.VelocityRange = (float)value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Measurement range and resolution")]
        [DisplayName("Vel. range Beam 5 (m/s)")]
        [Description("Specifies the expected velocity range\r\n" +
                     "for beam 5 measurements.")]
        [PropertyOrder(25)]
        public double Beam5Velocity
        {
            get { return burstConfig.VelocityRange5; }
            set
            {
                // Maps to VelocityRange5, which is kept apart from VelocityRange.
                burstConfig.VelocityRange5 = (float)value;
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
            get { return burstConfig.Altimeter; }
            set
            {
                burstConfig.Altimeter = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Functions")]
        [DisplayName("Bottom track")]
        [Description("Specifies if the bottom track mode is enabled.")]
        [PropertyOrder(31)]
        public bool BottomTrackEnable
        {
            get { return burstConfig.BottomTrack; }
            set
            {
                burstConfig.BottomTrack = value;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }


        /// <summary>
        /// Browsable(false) keeps it out of the grid. It can still be set from code, and
        /// UpdateViewModel still refreshes it.
        /// </summary>
        [Category("Functions")]
        [DisplayName("Beam 5 mode")]
        [Description("Specifies the beam 5 mode.")]
        [PropertyOrder(32)]
        [Browsable(false)]
        public DeploymentConfigResolver.Beam5Mode Beam5
        {
            // Computed from the burstConfig by the resolver on every read and never cached here,
            // so edits made through NBeams show up on the next read.
            get { return DeploymentConfigResolver.GetBeam5Mode(burstConfig); }
            set
            {
                // Passing by ref lets the resolver change the field itself, not just members of
                // the object it refers to.
                DeploymentConfigResolver.SetupBeamsBy(value, ref burstConfig);
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }

        [Category("Functions")]
        [DisplayName("Number of beams")]
        [Description("Specifies the number of beams to use\r\n" +
                     "with burst data measurements.")]
        [PropertyOrder(34)]
        public int NBeams
        {
            get { return burstConfig.NBeams; }
            set
            {
                // The count is narrowed to ushort, but the test below uses the int before
                // narrowing. So 65537 stores NBeams as 1 and still sets BeamSel to DontUseBeam5.
                burstConfig.NBeams = (ushort)value;
                // Exactly 1 selects beam 5 on its own. Any other value, including 0, sets BeamSel
                // to DontUseBeam5.
                if (value == 1)
                    burstConfig.BeamSel = (ushort)BeamSelection.SelectBeam5;
                else
                    burstConfig.BeamSel = (ushort)BeamSelection.DontUseBeam5;
                Mediator.NotifyColleagues("DeploymentConfigChanged", null, null);
            }
        }
        #endregion


        /// <summary>
        /// Disposes both sub-view-models created in the constructor, power level through its
        /// property, and then runs the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            PowerLevel.Dispose();
            burstMeasurementViewModel.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Only "UpdateViewModel" is handled. Each name makes bound views re-read the matching
        /// getter, and the hidden Beam5 is included. Names are strings and must track any property
        /// renames.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            if (message== "UpdateViewModel")
            {
                OnPropertyChanged("Enabled");
                OnPropertyChanged("BurstMeasurementInterval");
                OnPropertyChanged("SamplingRate");
                OnPropertyChanged("NSamples");
                OnPropertyChanged("NPings");
                OnPropertyChanged("NCells");
                OnPropertyChanged("CellSize");
                OnPropertyChanged("BlankingDistance");
                OnPropertyChanged("PowerLevel");
                OnPropertyChanged("VelocityRange");
                OnPropertyChanged("AltimeterEnable");
                OnPropertyChanged("BottomTrackEnable");
                OnPropertyChanged("Beam5");
                OnPropertyChanged("Beam5Velocity");
                OnPropertyChanged("NBeams");
                OnPropertyChanged("MeasurementLoad");
            }
        }
    }
}
