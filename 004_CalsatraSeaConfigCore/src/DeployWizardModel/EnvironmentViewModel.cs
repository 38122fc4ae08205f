/*
 * Exposes the environment settings of one deploy configuration to a wizard page. Reads come from
 * the first entry of ApplicationConfig, and writes are copied into every entry so the entries stay
 * equal. Each setter raises its own property change and then tells mediator colleagues, passing
 * the property name and this instance, under either "PerformanceParameterChanged" or
 * "ApplicationParameterChanged". MessageNotification goes the other way: when another page reports
 * a change, it re-raises change events so bindings re-read the shared values. Read-only flags
 * derived from the application flags and the instrument id decide options such as surface buoy
 * mounting and the range label.
 */
using System.Linq;
using Calsatra.SeaConfig.Core.Misc;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class EnvironmentViewModel : ContentViewModel
    {

        /// <summary>
        /// Every property on this page reads and writes through this object's ApplicationConfig
        /// entries and InstrumentId.
        /// </summary>
        private AppBasedDeployConfig appBasedDeployConfig;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appBasedDeployConfig">Application based deploy configuration object</param>
        public EnvironmentViewModel(AppBasedDeployConfig appBasedDeployConfig)
        {
            this.appBasedDeployConfig = appBasedDeployConfig;
        }

        public bool HasAST
        {
            get
            {
                // True as soon as any application config has any of the three burst wave flags
                // set; an empty ApplicationConfig gives false.
                return appBasedDeployConfig.ApplicationConfig.Any(x => x.Application.HasFlag(Application.BurstWaves5Beams) ||
                                                                       x.Application.HasFlag(Application.BurstWaveHeight) ||
                                                                       x.Application.HasFlag(Application.BurstWaves));
            }
        }

        public bool HasICE
        {
            get
            {
                // Same test as HasAST, but for the three ice flags.
                return appBasedDeployConfig.ApplicationConfig.Any(x => x.Application.HasFlag(Application.AvgIce) ||
                                                                       x.Application.HasFlag(Application.AvgIceThick) ||
                                                                       x.Application.HasFlag(Application.BurstIceThickness));
            }
        }

        public bool EnableSurfaceBuoy
        {
            get
            {
                // Surface buoy mounting is offered only when no wave or ice application is
                // configured. For example, one config with BurstWaves makes HasAST true, so this
                // returns false.
                return !this.HasAST && !HasICE;
            }
        }

        public bool IsDeepWater
        {
            get
            {
                return appBasedDeployConfig.InstrumentId.IsDeepWater;
            }
        }

        public bool IsDeepWater100kHz
        {
            get
            {
                // Both conditions must hold: a deep water instrument of any other type gives
                // false.
                return appBasedDeployConfig.InstrumentId.IsDeepWater && InstrumentType == InstrumentType.Signature100;
            }
        }

        public SoundVelocity SoundVelocity 
        { 
            get
            {
                // Getters assume at least one entry exists; index 0 stands for all entries because
                // the setters write the same value to each one.
                return appBasedDeployConfig.ApplicationConfig[0].SoundVelocity;
            }
            set
            {
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.SoundVelocity = value;
                }

                // Choosing Manual goes through the SoundVelocityValue setter to zero the value.
                // That setter's change event and mediator notification therefore fire before the
                // SoundVelocity ones below.
                if (value == SoundVelocity.Manual)
                {
                    SoundVelocityValue = 0;
                }

                base.OnPropertyChanged("SoundVelocity");

                // Sound velocity, its value and salinity are sent under the performance category;
                // the remaining setters use the application category.
                WizardViewModel.mediatorInstance.NotifyColleagues("PerformanceParameterChanged", "SoundVelocity", this);
            }
        }

        public double SoundVelocityValue 
        { 
            get
            {
                return appBasedDeployConfig.ApplicationConfig[0].SoundVelocityValue;
            }
            set
            {
                // Keeps every application config in step, so reading index 0 afterwards returns
                // this value.
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.SoundVelocityValue  = value;
                }

                base.OnPropertyChanged("SoundVelocityValue");

                WizardViewModel.mediatorInstance.NotifyColleagues("PerformanceParameterChanged", "SoundVelocityValue", this);
            }
        }
        public Mounting Mounting 
        { 
            get
            {
                return appBasedDeployConfig.ApplicationConfig[0].Mounting;
            }
            set
            {
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.Mounting = value;
                }
                // A surface buoy forces down-looking orientation. The Orientation setter runs
                // here, so its change event and notification go out before those for Mounting.
                if (value == Mounting.SurfaceBuoy)
                {
                    this.Orientation = Orientation.DownLooking;
                }

                base.OnPropertyChanged("Mounting");

                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationParameterChanged", "Mounting", this);

            }
        }

        public Geography Geography 
        { 
            get
            {
                return  appBasedDeployConfig.ApplicationConfig[0].Geography;
            }
            set
            {

                // Geography is written to every entry but is not among the properties that
                // MessageNotification refreshes.
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.Geography = value;
                }


                base.OnPropertyChanged("Geography");

                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationParameterChanged", "Geography", this);

            }
        }

        public Orientation Orientation 
        { 
            get
            {
                return  appBasedDeployConfig.ApplicationConfig[0].Orientation;
            }
            set
            {

                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.Orientation = value;
                }

                base.OnPropertyChanged("Orientation");

                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationParameterChanged", "Orientation", this);


            }
        }

        /// <summary>
        /// Salinity is a performance parameter, like sound velocity, so listeners treat it
        /// differently from the application parameters around it.
        /// </summary>
        public double Salinity
        {
            get
            {
                return appBasedDeployConfig.ApplicationConfig[0].Salinity;
            }
            set
            {
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.Salinity = value;
                }
                base.OnPropertyChanged("Salinity");

                WizardViewModel.mediatorInstance.NotifyColleagues("PerformanceParameterChanged", "Salinity", this);

            }
        }

        public double ProfileRange
        {
            get
            {
                return appBasedDeployConfig.ApplicationConfig[0].ProfileRange;
            }
            set
            {
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.ProfileRange = value;
                }

                base.OnPropertyChanged("ProfileRange");

                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationParameterChanged", "ProfileRange", this);
            }
        }

        /// <summary>
        /// Shares its label with ProfileRange: ProfileRangeLabel picks the wording that matches the
        /// instrument's setup.
        /// </summary>
        public double InstrumentDepth
        {
            get
            {
                return appBasedDeployConfig.ApplicationConfig[0].InstrumentDepth;
            }
            set
            {
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.InstrumentDepth = value;
                }

                base.OnPropertyChanged("InstrumentDepth");

                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationParameterChanged", "InstrumentDepth", this);
            }
        }

        /// <summary>
        /// Stored and notified in the same way as the other application parameters; there is no
        /// range check here.
        /// </summary>
        public double TidalRange
        {
            get
            {
                return appBasedDeployConfig.ApplicationConfig[0].TidalRange;
            }
            set
            {
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.TidalRange = value;
                }

                base.OnPropertyChanged("TidalRange");

                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationParameterChanged", "TidalRange", this);
            }
        }

        /// <summary>
        /// A flag, unlike the numeric settings above, but written and notified in the same way.
        /// </summary>
        public bool StrongWaves
        {
            get
            {
                return appBasedDeployConfig.ApplicationConfig[0].StrongWaves;
            }
            set
            {
                foreach (var c in appBasedDeployConfig.ApplicationConfig)
                {
                    c.StrongWaves = value;
                }

                base.OnPropertyChanged("StrongWaves");
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationParameterChanged", "StrongWaves", this);
            }
        }

        public string  ProfileRangeLabel
        {
            get
            {
                // Only an up-looking instrument that is not deep water gets the instrument depth
                // label. For example, UpLooking with IsDeepWater false gives the InstrumentDepth
                // text, while DownLooking or any deep water instrument gives the ProfileRange
                // text.
                if (Orientation != Orientation.UpLooking || IsDeepWater)
                    return Calsatra.SeaConfig.Core.Misc.LocalizationHelper.GetValue("EnvironmentViewModel.ProfileRange");

                return Calsatra.SeaConfig.Core.Misc.LocalizationHelper.GetValue("EnvironmentViewModel.InstrumentDepth");
            }
        }

        public InstrumentType InstrumentType 
        {
            get
            {
                // Read from the instrument id rather than the application configs;
                // IsDeepWater100kHz compares against it.
                return appBasedDeployConfig.InstrumentId.InstrumentType;
            }
        }


        /// <summary>
        /// Ignores message, source and args and re-raises change events for nine editable
        /// properties, so this page shows values that another page changed. It sends no mediator
        /// notifications, so it does not start a new round of messages.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            base.OnPropertyChanged("SoundVelocity");
            base.OnPropertyChanged("SoundVelocityValue");
            base.OnPropertyChanged("Mounting");
            base.OnPropertyChanged("Orientation");
            base.OnPropertyChanged("StrongWaves");
            base.OnPropertyChanged("Salinity");
            base.OnPropertyChanged("ProfileRange");
            base.OnPropertyChanged("InstrumentDepth");
            base.OnPropertyChanged("TidalRange");
        }

    }
}
