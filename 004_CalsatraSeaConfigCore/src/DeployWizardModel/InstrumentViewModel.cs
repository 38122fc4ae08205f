/*
 * Backs one page of a deployment wizard: it shows and edits the instrument type, the recorder
 * size, whether an AHRS is installed, and which licensed features are enabled for the instrument.
 * Each license flag reads from the configuration's license list, ad2CPConfiguration.Licenses. Each
 * setter first looks the license item up in the separate licenses list and does nothing if it is
 * not found there; otherwise it adds the item to, or removes it from, the configuration's list.
 * The composite "LicensedFeature" properties combine several flags with firmware checks, and some
 * clear dependent licenses when they are switched off. After a change they raise PropertyChanged
 * and notify the wizard's shared mediator, and MessageNotification refreshes the non-license
 * bindings when other pages send messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.Model;
using G = Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.DataModel;
using System.Linq;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    public class InstrumentViewModel : ContentViewModel
    {
        /// <summary>
        /// Holds the licenses actually enabled; every license getter reads this object's Licenses
        /// list, and every license setter writes to it.
        /// </summary>
        private readonly AD2CPConfiguration ad2CPConfiguration;
        /// <summary>
        /// Supplies the instrument identity (type, deep-water and LADCP flags, firmware version)
        /// and stores the recorder and AHRS choices.
        /// </summary>
        private readonly AppBasedDeployConfig appBasedDeployConfig;
        /// <summary>
        /// Provides the factory-mode flag and the minimum firmware versions that the firmware
        /// checks compare against.
        /// </summary>
        private readonly CoreContext coreContext;
        /// <summary>
        /// Lists the licenses that may be switched on; setters only act on items found here, and
        /// the Supports properties test membership in it.
        /// </summary>
        private readonly List<Calsatra.Driver.AD2CP.DataModel.LicenseItem> licenses;

        /// <summary>
        /// Backing field for SelectedRecorder. The constructor sets it directly, so the initial
        /// value is neither written back to the config nor announced to the mediator.
        /// </summary>
        private RecorderItem selectedRecorder;
        /// <summary>
        /// The recorder choices offered to the view; it starts with the five sizes the constructor
        /// lists.
        /// </summary>
        private ObservableCollection<RecorderItem> recorderOptions;
        public bool IsDefaultFeature { get; set; } = true;


        public InstrumentViewModel( AD2CPConfiguration ad2cpConfiguration, AppBasedDeployConfig appBasedDeployConfig, CoreContext coreContext, bool offLine, List<LicenseItem> offlinelicenses)
        {
            // Fields are assigned before anything else, because the lines below read
            // ad2cpConfiguration and appBasedDeployConfig.
            this.ad2CPConfiguration = ad2cpConfiguration;
            this.appBasedDeployConfig = appBasedDeployConfig;
            this.coreContext = coreContext;

            IsOffline = offLine;

            recorderOptions = new ObservableCollection<RecorderItem>(new List<RecorderItem>()
            { RecorderItem.Recorder4, RecorderItem.Recorder16,RecorderItem.Recorder64,RecorderItem.Recorder128,RecorderItem.Recorder256});


            // Chooses the list of available licenses: the offline list if one was given, else the
            // configuration's own list, else an empty list. If offlinelicenses is null and the
            // configuration is present, licenses is the same list object as
            // ad2CPConfiguration.Licenses. The license setters then add to and remove from the
            // same list they look items up in.
            licenses = offlinelicenses ?? ad2cpConfiguration?.Licenses ?? new List<Calsatra.Driver.AD2CP.DataModel.LicenseItem>();

            // Offline, the recorder comes from the app-based config. Online, it is mapped from the
            // configuration's RecorderState. The online branch dereferences ad2cpConfiguration
            // without a null check, so a connected instance needs a configuration.
            if (offLine)
            {
                selectedRecorder = appBasedDeployConfig.RecorderItem;
            }
            else
            {
                selectedRecorder = RecorderItem.GetType(ad2cpConfiguration.RecorderState);
            }
        }

        public bool IsOffline { get; set; }
        /// <summary>
        /// Read on every access, so it follows later changes to the core context.
        /// </summary>
        public bool FactoryMode => coreContext.FactoryMode;

        public Thickness WaveFeatureMargin
        {
            get
            {
                // The 500 and 1000 instrument types get a left margin 20 units larger than other
                // types (25 instead of 5), which indents the wave option one step deeper in the
                // view.
                if (InstrumentType == InstrumentType.Signature500 || InstrumentType == InstrumentType.Signature1000) { return new Thickness(25, 1, 0, 5); }
                else
                {
                    return new Thickness(5, 1, 0, 5);
                }
            }
        }
        public Thickness WaveProcessingFeatureMargin
        {
            get
            {
                // Same rule as WaveFeatureMargin, one level deeper: 45 for the 500 and 1000 types
                // and 25 for the others.
                if (InstrumentType == InstrumentType.Signature500 || InstrumentType == InstrumentType.Signature1000) { return new Thickness(45, 1, 0, 5); }
                else
                {
                    return new Thickness(25, 1, 0, 5);
                }
            }
        }
        public Thickness IceFeatureMargin
        {
            get
            {
                // Matches WaveProcessingFeatureMargin, so the ice option lines up with wave
                // processing.
                if (InstrumentType == InstrumentType.Signature500 || InstrumentType == InstrumentType.Signature1000) { return new Thickness(45, 1, 0, 5); }
                else
                {
                    return new Thickness(25, 1, 0, 5);
                }
            }
        }
        #region Instrument settings

        /// <summary>
        /// Read-only view of the type; changes go through InstrumentTypeEx, which also rewrites the
        /// deep-water and LADCP flags.
        /// </summary>
        public InstrumentType InstrumentType => appBasedDeployConfig.InstrumentId.InstrumentType;

        /// <summary>
        /// Get or Set the AD2CP instrument type
        /// </summary>
        public string InstrumentTypeEx
        {
            get
            {
                // Builds a comma-separated string: the type name, then ",DW" if deep water, then
                // ",LADCP" if LADCP. For example, a deep-water Signature1000 yields
                // "Signature1000,DW", and the setter below parses this back.
                return (appBasedDeployConfig.InstrumentId.InstrumentType.ToString() + ((appBasedDeployConfig.InstrumentId.IsDeepWater) ? ",DW" : "")) + ((appBasedDeployConfig.InstrumentId.IsLADCP) ? ",LADCP" : "");
            }
            set
            {
                // Parses a string in the getter's format. Example: "Signature500,DW,LADCP" splits
                // into three parts; the first is parsed as the enum, and both flags become true
                // because the list contains "DW" and "LADCP" exactly. Matching is by whole,
                // case-sensitive element. If the first part does not parse, TryParse leaves
                // instrumentType at the enum's default value, and that value is stored.
                var type = value.Split(',').ToList();
                Enum.TryParse(type.FirstOrDefault(), out InstrumentType instrumentType);
                appBasedDeployConfig.InstrumentId.InstrumentType = instrumentType;
                appBasedDeployConfig.InstrumentId.IsDeepWater = type.Contains("DW");
                appBasedDeployConfig.InstrumentId.IsLADCP = type.Contains("LADCP");
                // Only InstrumentTypeEx is raised here. Other pages learn of the change through
                // the "InstrumentChanged" mediator message, which carries the name InstrumentType.
                OnPropertyChanged("InstrumentTypeEx");
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(InstrumentType), this);
                
            }
        }

        public bool IsDeepWater => appBasedDeployConfig.InstrumentId.IsDeepWater;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as (deep water and type 500 or 1000) or
        /// LADCP. An LADCP instrument of any type gives true; a deep-water Signature250 without
        /// LADCP gives false.
        /// </summary>
        public bool IsDeepWater5001000orLADCP => IsDeepWater && (InstrumentType == InstrumentType.Signature500 || InstrumentType == InstrumentType.Signature1000) || IsLADCP;

        public bool IsLADCP => appBasedDeployConfig.InstrumentId.IsLADCP;



        public string AltimeterLicenseName
        {
            get
            {
                // A fixed display label; it does not depend on instrument or license state.
                return "AST (Waves)";
            }
        }

        public RecorderItem SelectedRecorder
        {
            get { return selectedRecorder; }
            set
            {
                // Writes the choice through to the app-based config before notifying, so mediator
                // listeners read the new recorder.
                selectedRecorder = value;
                appBasedDeployConfig.RecorderItem = selectedRecorder;
                OnPropertyChanged(nameof(SelectedRecorder));
                // Sent as "PerformanceParameterChanged" rather than "InstrumentChanged", as is the
                // AHRS change below.
                WizardViewModel.mediatorInstance.NotifyColleagues("PerformanceParameterChanged", nameof(SelectedRecorder), this);
            }
        }

        public bool AhrsInstalled
        {
            get
            {
                // Stored only in the app-based config; this view model keeps no copy.
                return appBasedDeployConfig.AhrsInstalled;
            }
            set
            {
                appBasedDeployConfig.AhrsInstalled = value;
                OnPropertyChanged(nameof(AhrsInstalled));
                WizardViewModel.mediatorInstance.NotifyColleagues("PerformanceParameterChanged", nameof(AhrsInstalled), this);
            }
        }

        public ObservableCollection<RecorderItem> RecorderOptions
        {
            get
            {
                return recorderOptions;
            }
            set
            {
                // Replacing the collection raises RecorderOptions so the view rebinds to the new
                // instance.
                recorderOptions = value;
                OnPropertyChanged(nameof(RecorderOptions));
            }
        }

        public bool HasAverageMode4BeamsLicensedFeature
        {
            get
            {
                // The four-beam average-mode feature is just the AverageMode license.
                return HasAverageModeLicense;
            }
            set
            {
                HasAverageModeLicense = value;
                OnPropertyChanged(nameof(HasAverageMode4BeamsLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasAverageMode4BeamsLicensedFeature), this);
            }
        }
        public bool HasAverageMode3BeamsDualFreqLicensedFeature
        {
            get
            {
                // True only when AverageMode and both dual-frequency licenses are enabled.
                return HasAverageModeLicense && HasDualHighFreqLicense && HasDualLowFreqLicense;
            }
            set
            {
                // Sets all three licenses to the same value. Each setter skips a license that is
                // missing from the available list, so switching this on can still leave the getter
                // false.
                HasAverageModeLicense = value;
                HasDualHighFreqLicense = value;
                HasDualLowFreqLicense = value;
                OnPropertyChanged(nameof(HasAverageMode3BeamsDualFreqLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasAverageMode3BeamsDualFreqLicensedFeature), this);
            }

        }
        public bool HasBurstMode5BeamsLicensedFeature
        {
            get
            {
                // The 250 and 100 types always report this feature, whatever licenses are enabled.
                // Otherwise it needs Burst5Beams, or BurstMode together with VerticalVelocity.
                if (InstrumentType == InstrumentType.Signature250 || InstrumentType == InstrumentType.Signature100) return true;
                return HasBurst5BeamsLicense || HasBurstModeLicense && HasVerticalVelocityLicense;

            }
            set
            {
                // Only Burst5Beams is set when the value is true. The other licenses this getter
                // accepts are left as they are.
                HasBurst5BeamsLicense = value;
                // Switching off cascades: it clears burst, vertical velocity, wave mode and
                // altimeter, clears ice on the four listed types, and clears high resolution on
                // the 1000 type. A later read can still return true for the 250 and 100 types
                // because of the getter's type rule.
                if (value == false)
                {
                    HasBurstModeLicense = false;
                    HasVerticalVelocityLicense = false;
                    if (InstrumentType == InstrumentType.Signature100 || InstrumentType == InstrumentType.Signature250 || InstrumentType == InstrumentType.Signature500 || InstrumentType == InstrumentType.Signature1000) // Signature 100, 250, 500 and 1000 does not have vertical beam 
                    {
                        HasIceMeasurementLicense = false;
                    }
                    HasWaveModeLicense = false;
                    HasAltimeterLicense = false;
                    if (InstrumentType == InstrumentType.Signature1000)
                    {
                        HasHighResolutionLicense = false;
                    }
                }
                OnPropertyChanged(nameof(HasBurstMode5BeamsLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasBurstMode5BeamsLicensedFeature), this);
            }
        }
        public bool HasBurstMode4BeamsLicensedFeature
        {
            get
            {
                // Requires both the BurstMode license and a deep-water instrument. The setter only
                // changes the license, so on a non-deep-water instrument setting true still reads
                // false.
                return HasBurstModeLicense && IsDeepWater;
            }
            set
            {
                HasBurstModeLicense = value;
                OnPropertyChanged(nameof(HasBurstMode4BeamsLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasBurstMode4BeamsLicensedFeature), this);
            }
        }
        public bool HasWavesLicensedFeature
        {
            get
            {
                // When connected, the firmware must also meet the wave minimum. Offline, only the
                // license is checked, since there is no live firmware version to rely on.
                if (!IsOffline) return HasWaveModeLicense && HasWaveFirmware;
                else return HasWaveModeLicense;
            }
            set
            {
                HasWaveModeLicense = value;
                // Turning waves off also clears burst and altimeter, and clears ice on the four
                // listed types. In that branch value is false, so ice is cleared too.
                if (value == false)
                {
                    HasBurstModeLicense = false;
                    HasAltimeterLicense = false;
                    if (InstrumentType == InstrumentType.Signature100 || InstrumentType == InstrumentType.Signature250 || InstrumentType == InstrumentType.Signature500 || InstrumentType == InstrumentType.Signature1000) // Signature 100, 250, 500 and 1000 does not have vertical beam 
                    {
                        HasIceMeasurementLicense = value;
                    }
                }
                OnPropertyChanged(nameof(HasWavesLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasWavesLicensedFeature), this);
            }
        }
        public bool HasWaveProcessingLicensedFeature
        {
            get
            {
                // Wave processing also needs the WaveMode license; when connected it also needs
                // firmware at or above the wave-processing minimum.
                if (!IsOffline) return HasWaveProcessingLicense && HasWaveModeLicense && HasWaveProcessingFirmware;
                else return (HasWaveProcessingLicense && HasWaveModeLicense);
            }
            set
            {
                HasWaveProcessingLicense = value;
                OnPropertyChanged(nameof(HasWaveProcessingLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasWaveProcessingLicensedFeature), this);
            }
        }
        public bool HasHighResolutionBeam5LicensedFeature
        {
            get
            {
                // When connected, high resolution needs firmware at or above the HR minimum;
                // offline, the license alone decides.
                if (!IsOffline) return HasHighResolutionLicense && HasHighResolutionFirmware;
                else return HasHighResolutionLicense;
            }
            set
            {
                HasHighResolutionLicense = value;
                OnPropertyChanged(nameof(HasHighResolutionBeam5LicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasHighResolutionBeam5LicensedFeature), this);
            }
        }
        public bool HasEchoSounderLicensedFeature
        {
            get
            {
                return HasEchoSounderLicense;
            }
            set
            {
                HasEchoSounderLicense = value;
                // Multi-frequency is cleared when the echo sounder is switched off. Both
                // properties are raised so the view updates the dependent checkbox too.
                if (value == false)
                {
                    HasMultiFrequencyLicense = false;
                }
                OnPropertyChanged(nameof(HasEchoSounderLicensedFeature));
                OnPropertyChanged(nameof(HasMultiFrequencyLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasEchoSounderLicensedFeature), this);
            }
        }
        public bool HasMultiFrequencyLicensedFeature
        {
            get
            {
                return HasMultiFrequencyLicense;
            }
            set
            {
                HasMultiFrequencyLicense = value;
                OnPropertyChanged(nameof(HasMultiFrequencyLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasMultiFrequencyLicensedFeature), this);
            }
        }
        public bool HasBottomTrackLicensedFeature
        {
            get
            {
                // A direct pass-through to the BottomTrack license, with no firmware or type
                // condition.
                return HasBottomTrackLicense;
            }
            set
            {
                HasBottomTrackLicense = value;
                OnPropertyChanged(nameof(HasBottomTrackLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasBottomTrackLicensedFeature), this);
            }
        }
        public bool HasIceLicensedFeature
        {
            get
            {
                // The Signature100 type needs only the ice license, plus ice firmware when
                // connected. Other types also need the WaveMode license. For example, an offline
                // Signature500 with ice but no wave license reads false, while an offline
                // Signature100 with the ice license alone reads true.
                if (InstrumentType == InstrumentType.Signature100)
                {
                    return HasIceMeasurementLicense && (IsOffline || HasIceFirmware);
                }
                else if (!IsOffline)
                {
                    return HasIceMeasurementLicense && HasWaveModeLicense && HasIceFirmware;
                }
                else
                {
                    return HasIceMeasurementLicense && HasWaveModeLicense;
                }
            }
            set
            {
                HasIceMeasurementLicense = value;
                OnPropertyChanged(nameof(HasIceLicensedFeature));
                WizardViewModel.mediatorInstance.NotifyColleagues("InstrumentChanged", nameof(HasIceLicensedFeature), this);
            }
        }



        /// <summary>
        /// Get or Set AverageMode Feature
        /// </summary>
        public bool HasAverageModeLicense
        {
            get
            {
                // Reads from the configuration's enabled list, not from the available list.
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.AverageMode);
            }
            set
            {
                // The item is taken from the available list, so the same object is added and later
                // removed. If the license is not available, the setter leaves the configuration
                // untouched.
                var licenseItem = G.LicenseChecker.Get(licenses, License.AverageMode);
                if (licenseItem == null) return;
                if (value)
                {
                    // The Contains check keeps the item from being added twice when true is set
                    // again.
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or Set BurstMode Feature
        /// </summary>
        public bool HasBurstModeLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.BurstMode);
            }
            set
            {
                // Same pattern as the other license setters: look the item up in the available
                // list, then add it without duplicates or remove it.
                var licenseItem = G.LicenseChecker.Get(licenses, License.BurstMode);
                if (licenseItem == null) return;


                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or set vertical velocity feature
        /// </summary>
        public bool HasVerticalVelocityLicense
        {
            get
            {
                // Unlike most getters here, this one calls LicenseChecker without the G alias.
                // Both the alias and the plain using point at the same namespace.
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, License.VerticalVelocity);
            }
            set
            {
                var licenseItem = G.LicenseChecker.Get(licenses, License.VerticalVelocity);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or set altimeter feature
        /// </summary>
        public bool HasAltimeterLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, License.Altimeter);
            }
            set
            {
                // Cleared by the burst-5-beam and waves setters when they are switched off.
                var licenseItem = G.LicenseChecker.Get(licenses, License.Altimeter);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or set ice measurement feature
        /// </summary>
        public bool HasIceMeasurementLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, License.IceMeasurement);
            }
            set
            {
                // Cleared on the 100, 250, 500 and 1000 types when burst-5-beam or waves is
                // switched off.
                var licenseItem = G.LicenseChecker.Get(licenses, License.IceMeasurement);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or Set Dual High Frequency licensed feature
        /// </summary>
        public bool HasDualHighFreqLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.DualHighFreq);
            }
            set
            {

                // Also driven together with AverageMode and DualLowFreq by the three-beam
                // dual-frequency setter.
                var licenseItem = G.LicenseChecker.Get(licenses, License.DualHighFreq);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or Set Dual Low Frequency Licensed Feature
        /// </summary>
        public bool HasDualLowFreqLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.DualLowFreq);
            }
            set
            {
                // Always set together with DualHighFreq by the three-beam dual-frequency setter.
                var licenseItem = G.LicenseChecker.Get(licenses, License.DualLowFreq);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or Set BottomTrack Feature
        /// </summary>
        public bool HasBottomTrackLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.BottomTrack);
            }
            set
            {
                // The same lookup, add or remove pattern, with no cascade to other licenses.
                var licenseItem = G.LicenseChecker.Get(licenses, License.BottomTrack);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }

        /// <summary>
        /// Get or Set EchoSounder feature
        /// </summary>
        public bool HasEchoSounderLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.EchoSounder);
            }
            set
            {
                // HasEchoSounderLicensedFeature wraps this setter and clears MultiFrequency when
                // it is set to false.
                var licenseItem = G.LicenseChecker.Get(licenses, License.EchoSounder);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }


        /// <summary>
        /// Get or Set Multi frequency feature
        /// </summary>
        public bool HasMultiFrequencyLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.MultiFrequency);
            }
            set
            {
                // Set to false by HasEchoSounderLicensedFeature whenever the echo sounder is
                // switched off.
                var licenseItem = G.LicenseChecker.Get(licenses, License.MultiFrequency);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }

        }
        public bool SupportsMultiFrequencyLicense
        {
            get
            {
                // Reports whether multi-frequency may be offered at all (present in the available
                // list), whether or not it is currently enabled.
                var l = G.LicenseChecker.Get(licenses, License.MultiFrequency);
                return l != null;
            }
        }
        public bool HasBurst5BeamsLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.Burst5Beams);
            }
            set
            {
                // Setting this alone does not clear the dependent licenses; only
                // HasBurstMode5BeamsLicensedFeature applies the cascade.
                var licenseItem = G.LicenseChecker.Get(licenses, License.Burst5Beams);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }
        public bool HasHighResolutionLicense
        {
            get
            {
                return G.LicenseChecker.Include(ad2CPConfiguration.Licenses, License.HighResolution);
            }
            set
            {
                // Cleared on the 1000 type when burst-5-beam is switched off.
                var licenseItem = G.LicenseChecker.Get(licenses, License.HighResolution);
                if (licenseItem == null) return;

                if (value)
                {
                    if (!ad2CPConfiguration.Licenses.Contains(licenseItem))
                        ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }
        /// <summary>
        /// Wave Mode measurement is capable
        /// </summary>
        public bool HasWaveModeLicense
        {
            get => LicenseChecker.Include(ad2CPConfiguration.Licenses, License.WaveMode);
            set
            {
                var licenseItem = G.LicenseChecker.Get(licenses, License.WaveMode);
                if (licenseItem == null) return;

                // Unlike the setters above, this one adds without first checking Contains, so
                // setting true twice puts the item in the list twice.
                if (value)
                {
                    ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }
        /// <summary>
        /// Wave processing is capable
        /// </summary>
        public bool HasWaveProcessingLicense
        {
            get => LicenseChecker.Include(ad2CPConfiguration.Licenses, License.WaveProcessing);
            set
            {
                var licenseItem = G.LicenseChecker.Get(licenses, License.WaveProcessing);
                if (licenseItem == null) return;

                // Like the WaveMode setter, this adds without a Contains check, so repeated true
                // sets add repeated items.
                if (value)
                {
                    ad2CPConfiguration.Licenses.Add(licenseItem);
                }
                else
                {
                    ad2CPConfiguration.Licenses.Remove(licenseItem);
                }
            }
        }
        public bool SupportsWaveProcessingLicense
        {
            get
            {
                // Availability test against the available list only, independent of whether the
                // license is enabled.
                var licenseItem = G.LicenseChecker.Get(licenses, License.WaveProcessing);
                return licenseItem != null;
            }
        }


        public bool HasWaveFirmware
        {
            get
            {

                // Compares the connected instrument's firmware version with the minimum from the
                // core context. At the minimum itself the result is true.
                return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_WAVE;
            }
        }
        public bool HasWaveProcessingFirmware
        {
            get
            {
                return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_WAVEPROCESSING;
            }
        }
        public bool HasIceFirmware
        {
            get
            {
                // When connected, compares against the ice minimum; offline, against the wave
                // minimum. HasIceLicensedFeature evaluates this only when connected, because its
                // offline branches skip the firmware check.
                if (!IsOffline)
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_ICE;
                else
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_WAVE;
            }
        }

        public bool HasHighResolutionFirmware
        {
            get
            {
                // When connected, compares against the high-resolution minimum; offline, against
                // the wave minimum.
                if (!IsOffline)
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_HR;
                else
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_WAVE;
            }
        }


        #endregion

        /// <summary>
        /// Mediator Message handler
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            // Raised for every mediator message, whatever its content. It refreshes only these
            // four bindings; license-based properties are not re-raised here.
            OnPropertyChanged(nameof(InstrumentTypeEx));
            OnPropertyChanged(nameof(RecorderOptions));
            OnPropertyChanged(nameof(SelectedRecorder));
            OnPropertyChanged(nameof(AhrsInstalled));
        }

    }

}
