/*
 * Backs the deployment wizard's application page. It reads and writes the primary plan in
 * ApplicationConfig[0] and the alternating plan in ApplicationConfig[1] of the shared
 * AppBasedDeployConfig. From licenses, firmware version, instrument type and the offline flag, it
 * works out which plan kinds and options the page may offer. The page exchanges the plan as text
 * through ApplicationPlan, whose getter is built by ToPlan and whose setter parses it back into
 * flags. Option toggles change flag bits and booleans, then broadcast "ApplicationChanged" through
 * WizardViewModel.mediatorInstance, and MessageNotification re-raises property changes so bound
 * controls re-read the derived values.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Newtonsoft.Json.Linq;

using Calsatra.Core.Common;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.SeaConfig.Core.ViewModel;
using Common.Logging;
using Calsatra.AD2CP.Shared;
using Calsatra.SeaConfig.Core.Misc;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// Getters read live state from the injected objects instead of caching it, so they follow any
    /// outside change to the config, the license list or the offline flag once a property change is
    /// raised.
    /// </summary>
    public class ApplicationViewModel : ContentViewModel
    {

        /// <summary>
        /// Shared deployment config. ApplicationConfig entry 0 is the primary plan and entry 1 the
        /// alternating plan, so the list must hold at least two entries before any plan property is
        /// read.
        /// </summary>
        private AppBasedDeployConfig appBasedDeployConfig;
        /// <summary>
        /// Source of the license list that every Has...License property checks.
        /// </summary>
        private AD2CPConfiguration ad2CPConfiguration;

        /// <summary>
        /// Supplies the minimum firmware versions that the firmware properties compare against.
        /// </summary>
        private CoreContext coreContext;
        /// <summary>
        /// Store for the alternating ratio values, which are kept apart from the deploy config.
        /// </summary>
        private PersistentSettings persistentSettings;
        /// <summary>
        /// When true, the licensed-feature checks skip firmware version tests and decide on
        /// licenses alone.
        /// </summary>
        private bool offLine;

        /// <summary>
        /// No argument is checked for null; the getters dereference appBasedDeployConfig,
        /// ad2CPConfiguration, coreContext and persistentSettings directly.
        /// </summary>
        public ApplicationViewModel(AD2CPConfiguration ad2CPConfiguration, AppBasedDeployConfig appBasedDeployConfig, CoreContext coreContext, bool offLine, PersistentSettings persistentSettings)
        {
            this.ad2CPConfiguration = ad2CPConfiguration;
            this.appBasedDeployConfig = appBasedDeployConfig;
            this.coreContext = coreContext;
            this.offLine = offLine;
            this.persistentSettings = persistentSettings;
            // Assigning the property to itself runs its setter on the loaded primary plan, so the
            // Signature250 concurrent echo sounder restriction strips ExtBurstEchoSounder before
            // the page shows anything.
            Application = Application;
        }

        /// <summary>
        /// Can be changed after construction; later reads of the firmware-dependent feature
        /// properties follow the new value.
        /// </summary>
        public bool IsOffline {
            get { return offLine; }
            set { offLine = value; }
        }

        /// <summary>
        /// Comes from the instrument id in the deploy config, so every type-based rule below
        /// follows whatever instrument the config describes.
        /// </summary>
        public InstrumentType InstrumentType
        {
            get
            {
                return appBasedDeployConfig.InstrumentId.InstrumentType;
            }
        }

        /// <summary>
        /// Picks the localized label for the echo sounder choice: Signature100 gets the plain echo
        /// sounder text, every other type the burst-with-echo-sounder text.
        /// </summary>
        public string EchosounderAppName
        {
            get
            {
                if(this.InstrumentType == InstrumentType.Signature100)
                {
                    return LocalizationHelper.GetValue("ApplicationViewModel.EchoSounder");
                }
                else
                {
                    return LocalizationHelper.GetValue("ApplicationViewModel.BurstWithEchoSounder");
                }
            }
        }

        /// <summary>
        /// The alternating half is written as None whenever entry 1 is disabled, even if it still
        /// holds flags. removeExt is true, so ExtBurstHR and ExtBurstEchoSounder never appear in
        /// the text.
        /// </summary>
        public string ApplicationPlan
        {
            get { return ToPlan(appBasedDeployConfig.ApplicationConfig[0].Application, appBasedDeployConfig.ApplicationConfig[1].Enabled ? appBasedDeployConfig.ApplicationConfig[1].Application : Application.None, true); }
            set
            {
                // Expects two comma-separated parts, primary then alternating, each a |-separated
                // list of enum names. "Burst4Beams|BurstEchoSounder,None" gives a primary of
                // Burst4Beams plus BurstEchoSounder and no alternating plan. A value with fewer
                // than two parts fails at split[1], and an unknown name throws from Enum.Parse.
                string[] split = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Folds the parsed names into one flags value by OR, starting from None.
                Application application = split[0].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Aggregate(Application.None, (current, t) => current | (Application)Enum.Parse(typeof(Application), t));
                Application alternating = split[1].Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).Aggregate(Application.None, (current, t) => current | (Application)Enum.Parse(typeof(Application), t));
                //RemoveFlag any extended modifiers (Ext)
                application = application.RemoveFlag<Application>(Application.ExtBurstHR);
                application = application.RemoveFlag<Application>(Application.ExtBurstEchoSounder);
                alternating = alternating.RemoveFlag<Application>(Application.ExtBurstHR);
                alternating = alternating.RemoveFlag<Application>(Application.ExtBurstEchoSounder);
                // The Ext modifiers are stripped and then rebuilt. ExtBurstEchoSounder comes back
                // only where BurstEchoSounder is present; ExtBurstHR is not restored, matching the
                // HR booleans cleared below. In the example above, the primary ends as
                // Burst4Beams, BurstEchoSounder and ExtBurstEchoSounder.
                if (application.HasFlag(Application.BurstEchoSounder))
                {
                    application = application.AddFlag<Application>(Application.ExtBurstEchoSounder);
                }
                if (alternating.HasFlag(Application.BurstEchoSounder))
                {
                    alternating = alternating.AddFlag<Application>(Application.ExtBurstEchoSounder);
                }
                // Computed before anything is written, so the notification below fires only when
                // the normalized flags differ from what entries 0 and 1 held.
                bool changed = application != appBasedDeployConfig.ApplicationConfig[0].Application ||
                               alternating != appBasedDeployConfig.ApplicationConfig[1].Application;
                appBasedDeployConfig.ApplicationConfig[1].Application = alternating;
                // Entry 1 is switched on exactly when some alternating flag survives parsing; None
                // turns the alternating plan off.
                appBasedDeployConfig.ApplicationConfig[1].Enabled = alternating != Application.None;
                // Goes through the Application setter so the Signature250 echo sounder restriction
                // applies to the new primary plan.
                Application = application;


                // Every plan string written here resets entry 0's HR, HR5 and wave processing
                // choices, whether or not the plan changed. Entry 1's wave processing choice is
                // left as it was.
                appBasedDeployConfig.ApplicationConfig[0].BurstHR = false;
                appBasedDeployConfig.ApplicationConfig[0].BurstHR5 = false;
                appBasedDeployConfig.ApplicationConfig[0].WaveProcessing = false;


                // Lets the other wizard colleagues react to the new plan.
                if (changed)
                    WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }
        /// <summary>
        /// Passes straight through to the deploy config without notifying anyone.
        /// </summary>
        public int AlternatingOptions
        {
            get
            {

                return appBasedDeployConfig.AlternatingOptions;

            }
            set
            {
                appBasedDeployConfig.AlternatingOptions = value;
            }
        }

        public string AlternatingPlan
        {
            get { return ""; }
            set
            {
            }
        }

        /// <summary>
        /// Single and concurrent are judged from the primary flags by ApplicationConfigHelper;
        /// alternating depends only on entry 1 being enabled.
        /// </summary>
        public bool IsSingle
        {
            get { return ApplicationConfigHelper.IsSingle(Application); }
        }
        public bool IsConcurrent
        {
            // Excluding the alternating case means a plan counts as concurrent only while no
            // alternating plan is enabled, so the Concurrent... toggles read false whenever one is
            // enabled.
            get { return ApplicationConfigHelper.IsConcurrent(Application) && !IsAlternating; }
        }

        public bool IsAlternating
        {
            get { return appBasedDeployConfig.ApplicationConfig[1].Enabled; }
        }

        /// <summary>
        /// Primary plan flags, stored in entry 0.
        /// </summary>
        public Application Application
        {
            get
            {

                return appBasedDeployConfig.ApplicationConfig[0].Application;

            }
            set
            {
                // Written before the restriction check because IsConcurrentEchoSounderRestricted
                // reads Application itself; checking first would judge the old flags.
                appBasedDeployConfig.ApplicationConfig[0].Application = value;
                if(IsConcurrentEchoSounderRestricted)
                {
                    appBasedDeployConfig.ApplicationConfig[0].Application = value.RemoveFlag(Application.ExtBurstEchoSounder);
                }
            }
        }

        /// <summary>
        /// The setter writes entry 1's flags without touching its Enabled flag or notifying.
        /// </summary>
        public Application AlternatingApplication
        {
            get
            {
                return appBasedDeployConfig.ApplicationConfig[1].Application;


            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[1].Application = value;
            }
        }


        /// <summary>
        /// The HR toggles of all three plan kinds share entry 0's BurstHR and BurstHR5 booleans.
        /// Each getter adds its own plan-kind gate and also requires the ExtBurstHR flag.
        /// </summary>
        public bool SinglePlanWithHR
        {
            get
            {
                return IsSingle && Application.HasFlag(Application.ExtBurstHR) && appBasedDeployConfig.ApplicationConfig[0].BurstHR;
            }
            set
            {
                // ExtBurstHR stays set while either boolean is true. With BurstHR5 still true,
                // clearing BurstHR leaves the flag on; clearing both removes it.
                appBasedDeployConfig.ApplicationConfig[0].BurstHR = value;
                if (appBasedDeployConfig.ApplicationConfig[0].BurstHR || appBasedDeployConfig.ApplicationConfig[0].BurstHR5)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstHR);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstHR);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        /// <summary>
        /// Same pattern as SinglePlanWithHR but toggles BurstHR5; both booleans drive the one
        /// ExtBurstHR flag.
        /// </summary>
        public bool SinglePlanWithHR5
        {
            get
            {
                return IsSingle && Application.HasFlag(Application.ExtBurstHR) && appBasedDeployConfig.ApplicationConfig[0].BurstHR5;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[0].BurstHR5 = value;
                if (appBasedDeployConfig.ApplicationConfig[0].BurstHR || appBasedDeployConfig.ApplicationConfig[0].BurstHR5)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstHR);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstHR);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        /// <summary>
        /// Echo sounder toggles keep no boolean; the ExtBurstEchoSounder bit itself is the state.
        /// </summary>
        public bool SinglePlanWithEchoSounder
        {
            get
            {
                return IsSingle && Application.HasFlag(Application.ExtBurstEchoSounder);
            }
            set
            {
                if (value)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstEchoSounder);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstEchoSounder);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        /// <summary>
        /// Wave processing is a plain boolean on entry 0 with no flag bit behind it.
        /// </summary>
        public bool SinglePlanWithWaveProcessing
        {
            get
            {
                return IsSingle && appBasedDeployConfig.ApplicationConfig[0].WaveProcessing;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[0].WaveProcessing = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        /// <summary>
        /// Reads false whenever an alternating plan is enabled, because IsConcurrent excludes that
        /// case, even if the stored BurstHR is still true.
        /// </summary>
        public bool ConcurrentPlanWithHR
        {
            get
            {
                return IsConcurrent && Application.HasFlag(Application.ExtBurstHR) && appBasedDeployConfig.ApplicationConfig[0].BurstHR;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[0].BurstHR = value;
                if (appBasedDeployConfig.ApplicationConfig[0].BurstHR || appBasedDeployConfig.ApplicationConfig[0].BurstHR5)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstHR);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstHR);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        public bool ConcurrentPlanWithHR5
        {
            get
            {
                return IsConcurrent && Application.HasFlag(Application.ExtBurstHR) && appBasedDeployConfig.ApplicationConfig[0].BurstHR5;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[0].BurstHR5 = value;
                if (appBasedDeployConfig.ApplicationConfig[0].BurstHR || appBasedDeployConfig.ApplicationConfig[0].BurstHR5)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstHR);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstHR);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }
        /// <summary>
        /// Both directions honor the Signature250 restriction: the getter hides the bit, and while
        /// restricted the setter removes it instead of adding it.
        /// </summary>
        public bool ConcurrentPlanWithEchoSounder
        {
            get
            {
                return IsConcurrent && !IsConcurrentEchoSounderRestricted && Application.HasFlag(Application.ExtBurstEchoSounder);
            }
            set
            {
                if (value && !IsConcurrentEchoSounderRestricted)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstEchoSounder);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstEchoSounder);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        /// <summary>
        /// Shares entry 0's WaveProcessing boolean with the single-plan toggle; only the plan-kind
        /// gate differs.
        /// </summary>
        public bool ConcurrentPlanWithWaveProcessing
        {
            get
            {
                return IsConcurrent && appBasedDeployConfig.ApplicationConfig[0].WaveProcessing;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[0].WaveProcessing = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }


        /// <summary>
        /// The alternating HR toggles act on entry 0, the primary plan, and share its booleans with
        /// the single and concurrent toggles.
        /// </summary>
        public bool AlternatingPlanWithHR
        {
            get
            {
                return IsAlternating && Application.HasFlag(Application.ExtBurstHR) && appBasedDeployConfig.ApplicationConfig[0].BurstHR;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[0].BurstHR = value;
                if (appBasedDeployConfig.ApplicationConfig[0].BurstHR || appBasedDeployConfig.ApplicationConfig[0].BurstHR5)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstHR);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstHR);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        public bool AlternatingPlanWithHR5
        {
            get
            {
                return IsAlternating && Application.HasFlag(Application.ExtBurstHR) && appBasedDeployConfig.ApplicationConfig[0].BurstHR5;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[0].BurstHR5 = value;
                if (appBasedDeployConfig.ApplicationConfig[0].BurstHR || appBasedDeployConfig.ApplicationConfig[0].BurstHR5)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstHR);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstHR);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        public bool AlternatingPlanWithEchoSounder
        {
            get
            {
                return IsAlternating && Application.HasFlag(Application.ExtBurstEchoSounder);
            }
            set
            {
                if (value)
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.AddFlag(Application.ExtBurstEchoSounder);
                else
                    appBasedDeployConfig.ApplicationConfig[0].Application = appBasedDeployConfig.ApplicationConfig[0].Application.RemoveFlag(Application.ExtBurstEchoSounder);
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        /// <summary>
        /// Unlike the other alternating toggles, this one stores its choice on entry 1.
        /// </summary>
        public bool AlternatingPlanWithWaveProcessing
        {
            get
            {
                return IsAlternating && appBasedDeployConfig.ApplicationConfig[1].WaveProcessing;
            }
            set
            {
                appBasedDeployConfig.ApplicationConfig[1].WaveProcessing = value;
                WizardViewModel.mediatorInstance.NotifyColleagues("ApplicationChanged", "Application", this);
            }
        }

        /// <summary>
        /// Read-only: true when an alternating plan is enabled and the primary plan carries
        /// AvgBottomTrack.
        /// </summary>
        public bool AlternatingPlanWithBottomTrack
        {
            get
            {
                return IsAlternating && Application.HasFlag(Application.AvgBottomTrack);
            }
        }

        /// <summary>
        /// Builds the plan text that ApplicationPlan's setter parses. The flags' ToString gives
        /// comma-separated names, which are rejoined with |; the alternate part follows a comma, or
        /// the word None. Example: Burst4Beams with BurstEchoSounder and no alternate gives
        /// "Burst4Beams, BurstEchoSounder", joined as "Burst4Beams| BurstEchoSounder,None", and the
        /// final Replace yields "Burst4Beams|BurstEchoSounder,None".
        /// </summary>
        public string ToPlan(Application application, Application alternate = Application.None, bool removeExt = false)
        {
            // With removeExt true, the Ext modifiers are dropped so the text round-trips through
            // the setter, which rebuilds ExtBurstEchoSounder itself.
            if (removeExt)
            {
                        application = application.RemoveFlag(Application.ExtBurstHR);
                        application = application.RemoveFlag(Application.ExtBurstEchoSounder);
                        alternate = alternate.RemoveFlag(Application.ExtBurstHR);
                        alternate = alternate.RemoveFlag(Application.ExtBurstEchoSounder);
            }
            string[] split = application.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string plan = String.Join("|", split);
            if (alternate != Application.None)
            {
               
                split = alternate.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                plan += ",";
                plan += String.Join("|", split);
            }
            else
            {
                // The literal None keeps the text in two parts, which the setter's split[1]
                // depends on.
                plan += ",None";
            }
            // Removes the space that the enum's ToString places after each comma.
            return plan.Replace(" ", "");
        }


        /// <summary>
        /// These four ratios live in persistent settings and raise no notification when set.
        /// </summary>
        public int AlternatingRatioAvgFine
        {
            get { return persistentSettings.AlternatingRatioAvgFine; }
            set { persistentSettings.AlternatingRatioAvgFine = value; }
        }
        public int AlternatingRatioAvgBurstVBeam
        {
            get { return persistentSettings.AlternatingRatioAvgBurstVBeam; }
            set { persistentSettings.AlternatingRatioAvgBurstVBeam = value; }
        }

        public int AlternatingRatioAvgBurstVBeamHr
        {
            get { return persistentSettings.AlternatingRatioAvgBurstVBeamHr; }
            set { persistentSettings.AlternatingRatioAvgBurstVBeamHr = value; }
        }

        public int AlternatingRatioAvgTide
        {
            get { return persistentSettings.AlternatingRatioAvgTide; }
            set { persistentSettings.AlternatingRatioAvgTide = value; }
        }

        /// <summary>
        /// Reads and writes element 0 of the two-element ratio array; element 1 is preserved.
        /// </summary>
        public int AlternatingRatio
        {
            get { return appBasedDeployConfig.AlternatingRatio[0]; }
            set {
                // A fresh array is assigned rather than writing element 0 in place, so the
                // config's AlternatingRatio member is replaced as a whole.
                appBasedDeployConfig.AlternatingRatio = new int[] { value, appBasedDeployConfig.AlternatingRatio[1] };
                // Sends ModeParameterChanged, a different message from the one the plan toggles
                // use.
                WizardViewModel.mediatorInstance.NotifyColleagues("ModeParameterChanged", "AlternatingRatio", this);
            }
        }

        public bool IsDeepWater
        {
            get
            {

                return appBasedDeployConfig.InstrumentId.IsDeepWater;
            }
        }

        public bool IsDeepWater5001000orLADCP
        {
            // && binds tighter than ||, so a LADCP instrument qualifies regardless of depth rating
            // or type. Otherwise the instrument must be deep water and a Signature500 or
            // Signature1000.
            get { return IsDeepWater && (InstrumentType == InstrumentType.Signature500 || InstrumentType == InstrumentType.Signature1000) || IsLADCP; }
        }

        public bool HasHROption
        {
            get
            {
                // Needs the licensed high-resolution feature plus a 4-beam or 5-beam burst in the
                // primary plan.
                return HasHighResolutionBeam5LicensedFeature && (Application.HasFlag(Application.Burst4Beams) || Application.HasFlag(Application.Burst5Beams));
            }
        }

        public bool HasHR5Option
        {
            get
            {
                // Accepts 5-beam, vertical beam or 5-beam waves bursts, but not the 4-beam burst.
                return HasHighResolutionBeam5LicensedFeature && (Application.HasFlag(Application.Burst5Beams) ||
                    Application.HasFlag(Application.BurstVerticalBeam) || Application.HasFlag(Application.BurstWaves5Beams) ); 
            }
        }

        public bool HasEchoSounderOption
        {
            get
            {
                // The restriction is checked first: a Signature250 concurrent waves or ice plan
                // never offers the echo sounder, whatever the license.
                if (IsConcurrentEchoSounderRestricted)
                    return false;
                // Otherwise needs the licensed feature, a type other than Signature100, and one of
                // the listed burst flags in the primary plan.
                return HasEchoSounderLicensedFeature && InstrumentType != InstrumentType.Signature100 &&
                        (Application.HasFlag(Application.Burst4Beams)
                        || Application.HasFlag(Application.Burst5Beams)
                        || Application.HasFlag(Application.BurstIceThickness)
                        || Application.HasFlag(Application.BurstVerticalBeam)
                        || Application.HasFlag(Application.BurstWaveHeight)
                        || Application.HasFlag(Application.BurstWaves5Beams)
                        || Application.HasFlag(Application.BurstTide)
                        || Application.HasFlag(Application.BurstWaves));
            }
        }


        /// <summary>
        /// Defines the restriction used by the Application setter, the concurrent echo sounder
        /// toggle and HasEchoSounderOption.
        /// </summary>
        private bool IsConcurrentEchoSounderRestricted
        {
            get
            {
                return InstrumentType == InstrumentType.Signature250 && IsConcurrent && (Application.HasFlag(Application.BurstWaves) || Application.HasFlag(Application.BurstIceThickness));
            }
        }

        public bool HasWaveProcessingOption
        {
            get
            {
                // An altimeter burst in the alternating plan rules out wave processing before any
                // license is checked.
                if (AlternatingApplication.HasFlag(Application.BurstAltimeter))
                {
                    return false;
                }
                // Waves in the alternating plan count here, as well as the three wave burst kinds
                // in the primary plan.
                return HasWaveProcessingLicensedFeature && InstrumentType != InstrumentType.SignatureNone && InstrumentType != InstrumentType.Signature100 &&
                    (Application.HasFlag(Application.BurstWaveHeight) || Application.HasFlag(Application.BurstWaves5Beams) || Application.HasFlag(Application.BurstWaves) || AlternatingApplication.HasFlag(Application.BurstWaves));
                
            }

        }

        public bool HasConcurrentPlans
        {
            get
            {
                // Signature55 has no concurrent plans, Signature100 has them only when it is not a
                // LADCP, and every other type has them.
                switch(InstrumentType)
                {
                    case InstrumentType.Signature55:
                        return false;
                    case InstrumentType.Signature100:
                        return !IsLADCP;
                }
                return true;
            }

        }
        public bool HasAlternatingPlans
        {
            get
            {
                // Signature250 has no alternating plans. Signature100 must be a LADCP and hold the
                // bottom track license. Every other type has them.
                switch (InstrumentType)
                {

                    case InstrumentType.Signature250:
                        return false;
                    case InstrumentType.Signature100:
                        return IsLADCP && HasBottomTrackLicense;
                }
                return true;
            }
        }

        public bool IsLADCP
        {
            get { return appBasedDeployConfig.InstrumentId.IsLADCP; }
        }

        /// <summary>
        /// Four-beam averaging needs only the averaging license.
        /// </summary>
        public bool HasAverageMode4BeamsLicensedFeature
        {
            get
            {
                return HasAverageModeLicense;
            }
        }

        /// <summary>
        /// Three-beam dual-frequency averaging needs the averaging license plus both dual-frequency
        /// licenses.
        /// </summary>
        public bool HasAverageMode3BeamsDualFreqLicensedFeature
        {
            get
            {
                return HasAverageModeLicense && HasDualHighFreqLicense && HasDualLowFreqLicense;
            }
        }

        public bool HasBurstMode4BeamsLicensedFeature
        {
            get
            {
                // Any instrument with the 5-beam burst feature also counts as having 4-beam burst.
                return HasBurstModeLicense || HasBurstMode5BeamsLicensedFeature;
            }
        }

        public bool HasBurstMode5BeamsLicensedFeature
        {
            get
            {
                // Signature250 and Signature100 qualify without any license. Other types need the
                // 5-beam burst license, or the burst license plus vertical velocity, and must not
                // be a LADCP.
                return InstrumentType == InstrumentType.Signature250 || InstrumentType == InstrumentType.Signature100 ||
                    ((HasBurst5BeamsLicense || (HasBurstModeLicense && HasVerticalVelocityLicense))
                    && !IsLADCP);
            }
        }

        public bool HasWavesLicensedFeature
        {
            get
            {
                // Online, the firmware must also reach the waves minimum; offline, the licenses
                // alone decide.
                if (!IsOffline)
                {
                    return HasWaveModeLicense && HasWaveFirmware && !IsLADCP;
                }
                else  // only check for licenses
                {
                    return HasWaveModeLicense && !IsLADCP;
                }
            }
        }

        /// <summary>
        /// Like the waves feature, but also needs the 5-beam burst license.
        /// </summary>
        public bool HasWavesAndBurstMode5BeamsLicensedFeature
        {
            get
            {
                if (!IsOffline)
                {
                    return HasWaveModeLicense && HasBurst5BeamsLicense && HasWaveFirmware && !IsLADCP;
                }
                else // only check for licenses
                {
                    return HasWaveModeLicense && HasBurst5BeamsLicense && !IsLADCP;
                }
            }
        }

        public bool HasHighResolutionBeam5LicensedFeature
        {
            get
            {
                // Online, also needs firmware at the high-resolution minimum through
                // HasHighResolutionFirmware.
                if (!IsOffline)
                {
                    return HasHighResolutionLicense && HasHighResolutionFirmware && ! IsLADCP;                        
                }
                else // only check for licenses
                {
                    return HasHighResolutionLicense && !IsLADCP;
                }
            }
        }

        /// <summary>
        /// Needs the license and a non-LADCP instrument, with no firmware test.
        /// </summary>
        public bool HasEchoSounderLicensedFeature
        {
            get
            {
                return HasEchoSounderLicense && !IsLADCP;
            }
        }

        public bool HasMultiFrequencyLicensedFeature
        {
            get
            {
                // Signature100 needs only the echo sounder license; other types also need the
                // multi-frequency license.
                if(InstrumentType == InstrumentType.Signature100)
                {
                    return HasEchoSounderLicense;
                }
                else
                {
                    return HasEchoSounderLicense && HasMultiFrequencyLicense;
                }
            }
        }

        public bool HasIceLicensedFeature
        {
            get
            {
                bool result;
                // Signature100 skips the wave mode license and tests ice firmware only when
                // online; other types also need the wave mode license.
                if (InstrumentType == InstrumentType.Signature100)
                {
                    result = HasIceMeasurementLicense && (IsOffline || HasIceFirmware) && !IsLADCP;
                }
                else
                {
                    if (!IsOffline)
                    {
                        result = HasIceMeasurementLicense && HasWaveModeLicense && HasIceFirmware && !IsLADCP;
                    }
                    else // only check for licenses
                    {
                        result = HasIceMeasurementLicense && HasWaveModeLicense && !IsLADCP;
                    }
                }              

                return result;

            }
        }

        public bool HasWaveProcessingLicensedFeature
        {
            get
            {
                //waveprocessing license and wavemode license and firmware
                bool result;
                // Unlike the other wave checks, this one does not exclude LADCP instruments.
                if (!IsOffline)
                {
                    result = HasWaveProcessingLicense && HasWaveModeLicense && HasWaveProcessingFirmware;
                }
                else // only check for licenses
                {
                    result = HasWaveProcessingLicense && HasWaveModeLicense;
                }
                return result;
                        
            }
        }


        public bool HasConcurrentLicenseFeature
        {
            get
            {
                // What counts as concurrent capability depends on type: the waves feature for
                // Signature250, the echo sounder feature for Signature100, and otherwise any of
                // 5-beam burst, 4-beam burst or echo sounder.
                switch(InstrumentType)
                {
                    case InstrumentType.Signature250:
                        return HasWavesLicensedFeature;
                    case InstrumentType.Signature100:
                        return HasEchoSounderLicensedFeature;
                    default:
                        return HasBurstMode5BeamsLicensedFeature || HasBurstMode4BeamsLicensedFeature || HasEchoSounderLicensedFeature;
                }
            }
        }

        // For some licenses, we need to ignore whether the instrument has the correct firmware to support the license, in case we are changing the
        // firmware, or the instrument is connected but has not been restarted.


        public bool HasAverageModeLicense
        {
            get
            {
                // Each license property asks LicenseChecker whether the configuration's license
                // list includes the named license.
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.AverageMode);
            }
        }
        public bool HasBurstModeLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.BurstMode);
            }
        }
        public bool HasVerticalVelocityLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.VerticalVelocity);
            }
        }
        public bool HasAltimeterLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.Altimeter);
            }
        }
        public bool HasIceMeasurementLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.IceMeasurement);
            }
        }
        public bool HasDualHighFreqLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.DualHighFreq);
            }
        }
        public bool HasDualLowFreqLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.DualLowFreq);
            }
        }
        public bool HasBottomTrackLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.BottomTrack);
            }
        }
        public bool HasEchoSounderLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.EchoSounder);
            }
        }
        public bool HasMultiFrequencyLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.MultiFrequency);
            }
        }

        public bool HasBurst5BeamsLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.Burst5Beams);
            }
        }
        public bool HasHighResolutionLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.HighResolution);
            }
        }
        public bool HasWaveModeLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.WaveMode);
            }
        }

        public bool HasWaveProcessingLicense
        {
            get
            {
                return LicenseChecker.Include(ad2CPConfiguration.Licenses, Calsatra.Driver.AD2CP.Instrument.License.WaveProcessing);
            }
        }

        //Firmware
        public bool HasWaveFirmware
        {
            get
            {
                // Compares the firmware version recorded in the instrument id with the minimum
                // from the core context, in both online and offline mode.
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

        // Ice is only supported in waves firmware
        public bool HasIceFirmware
        {
            get
            {
                // Within this class, this property is read only when online, since Signature100's
                // check short-circuits on IsOffline. The offline branch, which falls back to the
                // waves minimum, therefore serves outside readers.
                if (!IsOffline)
                {
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_ICE;
                }
                else
                {
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_WAVE;
                }
            }
        }
        // HR is only supported in waves firmware
        public bool HasHighResolutionFirmware
        {
            get
            {
                // Read here only from the online branch of HasHighResolutionBeam5LicensedFeature.
                // Offline, it compares against the waves minimum instead of the high-resolution
                // minimum.
                if (!IsOffline)
                {
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_HR;
                }
                else
                {
                    return appBasedDeployConfig.InstrumentId.FWVersion >= coreContext.MIN_FIRMWARE_WAVE;
                }
            }
        }

        /// <summary>
        /// Ignores message, source and args. Any mediator message re-raises change events for the
        /// plan text, the ratio, the nine HR, HR5 and echo sounder toggles, and echo sounder
        /// availability, so bound controls re-read them.
        /// </summary>
        public override void MessageNotification(string message, object source, object args)
        {
            OnPropertyChanged("ApplicationPlan");
            OnPropertyChanged("AlternatingRatio");
            OnPropertyChanged("SinglePlanWithHR");
            OnPropertyChanged("SinglePlanWithHR5");
            OnPropertyChanged("SinglePlanWithEchoSounder");
            OnPropertyChanged("ConcurrentPlanWithHR");
            OnPropertyChanged("ConcurrentPlanWithHR5");
            OnPropertyChanged("ConcurrentPlanWithEchoSounder");
            OnPropertyChanged("AlternatingPlanWithHR");
            OnPropertyChanged("AlternatingPlanWithHR5");
            OnPropertyChanged("AlternatingPlanWithEchoSounder");
            OnPropertyChanged("HasEchoSounderOption");
        }

    }
}
