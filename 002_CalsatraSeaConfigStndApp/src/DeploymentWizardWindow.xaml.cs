/*
 * A WPF wizard window for building an instrument deployment configuration (AppBasedDeployConfig).
 * A column of step radio buttons decides which ContentViewModel the window shows. The private
 * constructor loads one predefined instrument configuration per supported type from the virtual
 * config folder. The public constructors then create a ModelFactory and a default deploy config
 * and pass it to Initialize, which rebuilds the view models and then the step menu; that order
 * matters because the menu reads contentViewModels. Later edits arrive as Mediator messages, and
 * MessageNotification answers them by rebuilding the config, view models and menu and then
 * broadcasting "ProcessDeployConfig". Files are read through UIService and written through
 * IDeployFileService, while IsDataDirty decides whether closing the window asks to save.
 */
using Common.Logging;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.Core.VirtualModel;
using Calsatra.SeaConfig.StndApp.WizardContentControl;
using System;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.AD2CP.Validator;
using Calsatra.Windows.Common;
using Calsatra.SeaConfig.Core.Service;
using Calsatra.Windows;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Xceed.Wpf.Themes;
using Xceed.Wpf.Toolkit;
using CommonServiceLocator;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Calsatra.SeaConfig.Core.Model;
using Application = Calsatra.SeaConfig.Core.DeployWizardModel.Application;
using Key = Calsatra.Driver.AD2CP.Validator.Key;


namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Interaction logic for DeploymentWizardWindow.xaml
    /// </summary>
    public partial class DeploymentWizardWindow : Window, INotifyPropertyChanged, IViewModelColleague
    {
        #region private members     
        private readonly ILog log = LogManager.GetLogger(typeof(DeploymentWizardWindow));
        /// <summary>
        /// Fixed suffix of every window title built by UpdateTitle, and also the topic key passed
        /// to HelpProvider by the Help button.
        /// </summary>
        private const string windowName = "Deployment Wizard";
        private string windowTitle = "Deployment Wizard";
        /// <summary>
        /// The deploy config being edited. Initialize replaces it, and every view model built in
        /// InitializeViewModels receives this object, as do the battery and deployment-days
        /// properties, which read and write it directly.
        /// </summary>
        private AppBasedDeployConfig appBasedDeployConfig;
        private RuleManager ruleManager;
        private PersistentSettings persistentSettings;
        private ContentViewModel contentViewModel;
        private InstrumentViewModel instrumentViewModel;
        private ApplicationViewModel applicationViewModel;
        private EnvironmentViewModel environmentViewModel;
        private DeploymentViewModel deploymentViewModel;

        /// <summary>
        /// Set when an instrument change renames FileName, so the next save to that name asks
        /// before overwriting an existing file. It is cleared after a file is picked in the save
        /// dialog, because that dialog asks its own overwrite question, and again after every
        /// successful write.
        /// </summary>
        private bool confirmOverwriteOnSave;
        /// <summary>
        /// The connected instrument. Only the online constructor assigns it, and there it is an
        /// optional argument, so code that uses it while IsOnline is true still checks for null
        /// (Initialize) or depends on the caller having passed one (LoadFromFile).
        /// </summary>
        private IInstrument instrument;
        private CoreContext coreContext;
        private RecentFileList recentFileList;
        /// <summary>
        /// The instrument configuration the wizard plans against. The online constructor sets it
        /// from the caller; offline it points at one of the definedSig… configurations below,
        /// chosen by instrument type in MessageNotification and LoadFromFile.
        /// </summary>
        private AD2CPConfiguration ad2cpConfiguration;
        /// <summary>
        /// License list handed to InstrumentViewModel. It is set from the matching
        /// definedSig…Licenses list in the offline constructor and on every "InstrumentChanged"
        /// message.
        /// </summary>
        private List<LicenseItem> deploySigLicense;
        private IDeployFileService deployFileService;
        /// <summary>
        /// Disposed and recreated on every Initialize, so at most one processor exists for the
        /// current appBasedDeployConfig.
        /// </summary>
        private AppDeployConfigProcessor appDeployConfigProcessor;

        /// <summary>
        /// Built once in the private constructor from the virtual instrument configuration folder:
        /// one per key of frequency and bottom-track flag, with 100 appearing twice (with and
        /// without bottom track). Each license list is a separate List made from its
        /// configuration's license collection.
        /// </summary>
        private readonly AD2CPConfiguration definedSig55Config;
        private readonly List<LicenseItem> definedSig55Licenses;
        private readonly AD2CPConfiguration definedSig100Config;
        private readonly List<LicenseItem> definedSig100Licenses;
        private readonly AD2CPConfiguration definedSig100BTConfig;
        private readonly List<LicenseItem> definedSig100BTLicenses;
        private readonly AD2CPConfiguration definedSig250Config;
        private readonly List<LicenseItem> definedSig250Licenses;
        private readonly AD2CPConfiguration definedSig500Config;
        private readonly List<LicenseItem> definedSig500Licenses;
        private readonly AD2CPConfiguration definedSig1000Config;
        private readonly List<LicenseItem> definedSig1000Licenses;
        private ModelFactory modelFactory;

        /// <summary>
        /// Item sources for the internal and external battery combos. InitializeBatteryOptions
        /// replaces them according to the instrument type, and UserEnteredBattery may add to the
        /// external one.
        /// </summary>
        private ObservableCollection<BatteryItem> batteryInternalTypes;
        private ObservableCollection<BatteryItem> batteryExternalTypes;

        private ObservableCollection<RecorderItem> recorderOptions;
        /// <summary>
        /// Per-mode view models (profile, echo sounder, turbulence, burst HR) created by
        /// InitializeViewModels. The step menu finds entries here by Header, and the LADCP test in
        /// InitializeStepMenu counts them.
        /// </summary>
        private ObservableCollection<ContentViewModel> contentViewModels = new ObservableCollection<ContentViewModel>();
        private bool isOnline = false;

        /// <summary>
        /// Path of the current .deploy file. Null means untitled. A value passed to a constructor
        /// is loaded in Window_ContentRendered, and an empty value makes Save open the save dialog.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The setter raises PropertyChanged because InitializeBatteryOptions assigns a new
        /// collection rather than editing the old one, and bound combos must rebind to it.
        /// </summary>
        public ObservableCollection<BatteryItem> BatteryInternalTypes
        {
            get => batteryInternalTypes;
            set
            {
                batteryInternalTypes = value;
                OnPropertyChanged("BatteryInternalTypes");
            }
        }

        public ObservableCollection<BatteryItem> BatteryExternalTypes
        {
            get => batteryExternalTypes;
            set
            {
                batteryExternalTypes = value;
                OnPropertyChanged("BatteryExternalTypes");
            }
        }

        /// <summary>
        /// Turns free text typed into the external battery combo into a new BatteryItem. The first
        /// run of digits becomes Volume and the second, if present, becomes Voltage, which
        /// otherwise defaults to 18. For example, "Pack 3600 24V" gives volume 3600 and voltage 24,
        /// while "Pack 900" gives volume 900 and voltage 18.
        /// </summary>
        public string UserEnteredBattery
        {
            get
            {
                // Reads the external battery from appBasedDeployConfig through
                // SelectedExternalBattery, so the text shown is the selected item's Name.
                return SelectedExternalBattery.Name;
            }
            set
            {
                if (value != null)
                {
                    System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(value, @"\d+");
                    // Text with no digits at all is ignored, so no item is added and the selection
                    // does not change.
                    if (matches.Count == 0)
                    {
                        return;
                    }
                    float volume;
                    if (!float.TryParse(matches[0].Value, out volume))
                    {
                        return;
                    }
                    float voltage = 18f;
                    if (matches.Count > 1)
                    {
                        if (float.TryParse(matches[1].Value, out float volt))
                        {
                            voltage = volt;
                        }
                    }
                    BatteryItem newItem = new BatteryItem()
                    {
                        Name = value,
                        Volume = volume,
                        Voltage = voltage
                    };

                    // Containment uses BatteryItem's own equality. When an equal item is already
                    // listed, the text is dropped and the current selection is kept. Otherwise the
                    // new item is added and selected, which writes it into the config and
                    // broadcasts "PerformanceParameterChanged".
                    if (!BatteryExternalTypes.Contains(newItem))
                    {
                        BatteryExternalTypes.Add(newItem);
                        SelectedExternalBattery = newItem;
                    }
                }
            }
        }

        public ObservableCollection<RecorderItem> RecorderOptions
        {
            get => recorderOptions;
            set
            {
                recorderOptions = value;
                OnPropertyChanged("RecorderOptions");
            }
        }

        public ContentViewModel ContentViewModel 
        { 
            get => contentViewModel;
            set
            {
                contentViewModel = value;
                OnPropertyChanged("ContentViewModel");
            }
        }

        /// <summary>
        /// Bound to the custom title bar. The setter skips equal values so repeated UpdateTitle
        /// calls do not raise PropertyChanged.
        /// </summary>
        public string WindowTitle
        {
            get
            {
                return windowTitle;
            }
            set
            {
                if (windowTitle == value)
                    return;
                windowTitle = value;
                OnPropertyChanged("WindowTitle");
            }
        }

        /// <summary>
        /// change color theme to either dark or white
        /// </summary>
        /// <param name="theme"></param>
        private void ChangeTheme(ThemeResourceDictionary theme)
        {
            // Merges the given theme into this window's resources and gives it the license key
            // when one is set; a null theme is ignored. Dictionaries merged later take priority in
            // WPF resource lookup, so each call overrides keys from earlier themes.
            if (theme != null)
            {
                if (!String.IsNullOrEmpty(Licenser.LicenseKey))
                {
                    theme.LicenseKey = Licenser.LicenseKey;
                }
                this.Resources.MergedDictionaries.Add(theme);
            }
        }

        /// <summary>
        /// Same as ChangeTheme for a Metro theme dictionary, except that it also sets the accent
        /// brush to royal blue before merging.
        /// </summary>
        private void ChangeMetroTheme(Xceed.Wpf.Themes.Metro.MetroThemeResourceDictionaryBase metroThemeResourceDictionary)
        {
            if (metroThemeResourceDictionary != null)
            {
                metroThemeResourceDictionary.AccentBrush = Brushes.RoyalBlue;
                if (!String.IsNullOrEmpty(Licenser.LicenseKey))
                {
                    metroThemeResourceDictionary.LicenseKey = Licenser.LicenseKey;
                }
                this.Resources.MergedDictionaries.Add(metroThemeResourceDictionary);
            }
        }
      
        /// <summary>
        /// Makes the given config current and rebuilds everything that depends on it. Callers must
        /// set ad2cpConfiguration and modelFactory first, because the processor created below uses
        /// both. InitializeViewModels must run before InitializeStepMenu, because the menu counts
        /// and reads the view models it creates.
        /// </summary>
        private void Initialize(AppBasedDeployConfig appBasedDeployConfig)
        {
            // A config without a recorder choice gets RecorderItem.Recorder16, so later code can
            // use RecorderItem without a null check.
            if (appBasedDeployConfig.RecorderItem == null)
            {
                appBasedDeployConfig.RecorderItem = RecorderItem.Recorder16;
            }

            // Only a connected instrument can report whether AHRS is installed. Offline, or with
            // no instrument passed, AhrsInstalled keeps whatever the config already holds.
            if (IsOnline && instrument != null)
            {
                appBasedDeployConfig.AhrsInstalled = instrument.IsAhrsInstalled();
            }

            this.appBasedDeployConfig = appBasedDeployConfig;

            // The old processor is disposed before it is replaced, so only one processor works on
            // the current config.
            if (appDeployConfigProcessor != null)
            {
                appDeployConfigProcessor.Dispose();
            }

            appDeployConfigProcessor = new AppDeployConfigProcessor(ad2cpConfiguration, this.appBasedDeployConfig, modelFactory);

            InitializeViewModels();
            // Passing true makes the menu start again at the first step (Instrument) instead of
            // keeping the step the user was on.
            InitializeStepMenu(true);

            // Tells every Mediator colleague to recompute from the new config. This runs after the
            // view models are rebuilt, so the new ones receive it.
            Mediator.NotifyColleagues("ProcessDeployConfig", null, null);            
            
            // A new PersistentSettings is created on every Initialize, with fixed
            // alternating-ratio values for the averaged and burst modes.
            persistentSettings = new PersistentSettings();
            persistentSettings.AlternatingRatioAvgFine = 3;
            persistentSettings.AlternatingRatioAvgBurstVBeam = 2;
            persistentSettings.AlternatingRatioAvgBurstVBeamHr = 2;
            persistentSettings.AlternatingRatioAvgTide = 6;

            // A freshly initialized wizard counts as unsaved. A successful save, or an
            // "UpdateViewModel" message whose args are "Initialize", clears the flag afterwards.
            IsDataDirty = true;
        }

        /// <summary>
        /// Fills the battery combos for the current instrument type. A current selection is kept
        /// when it appears in the new list; otherwise a default is chosen, then deep-water rules
        /// are applied. An instrument type not handled by the switch leaves the previous lists in
        /// place.
        /// </summary>
        private void InitializeBatteryOptions()
        {
            switch (appBasedDeployConfig.InstrumentId.InstrumentType)
            {
                case InstrumentType.Signature55:
                    BatteryInternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Alkaline1080, BatteryItem.Lithum1800, BatteryItem.Lithum3600 });
                    BatteryExternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Alkaline1080, BatteryItem.Alkaline1620, BatteryItem.Alkaline2160, BatteryItem.Lithum1800, BatteryItem.Lithum3600, BatteryItem.Lithum5400, BatteryItem.Lithum7200 });
                    break;
                case InstrumentType.Signature100:
                    BatteryInternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Alkaline1080, BatteryItem.Lithum1800, BatteryItem.Lithum3600 });
                    BatteryExternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Alkaline1080, BatteryItem.Alkaline1620, BatteryItem.Alkaline2160, BatteryItem.Lithum1800, BatteryItem.Lithum3600, BatteryItem.Lithum5400, BatteryItem.Lithum7200 });
                    break;
                case InstrumentType.Signature250:
                    BatteryInternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Lithum1800 });
                    BatteryExternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Alkaline1080, BatteryItem.Alkaline1620, BatteryItem.Alkaline2160, BatteryItem.Lithum1800, BatteryItem.Lithum3600, BatteryItem.Lithum5400, BatteryItem.Lithum7200 });
                    break;
                case InstrumentType.Signature500:
                    // A deep-water Signature500 offers only None and Alkaline180 as internal
                    // batteries; the standard Signature500 also offers the 540 and lithium
                    // options.
                    BatteryInternalTypes = appBasedDeployConfig.InstrumentId.IsDeepWater
                        ? new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline180 })
                        : new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline180, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Lithum1800 });
                    BatteryExternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Alkaline1080, BatteryItem.Alkaline1620, BatteryItem.Alkaline2160, BatteryItem.Lithum1800, BatteryItem.Lithum3600, BatteryItem.Lithum5400, BatteryItem.Lithum7200 });
                    break;
                case InstrumentType.Signature1000:
                    BatteryInternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline90 });
                    BatteryExternalTypes = new ObservableCollection<BatteryItem>(new List<BatteryItem>() { BatteryItem.None, BatteryItem.Alkaline540, BatteryItem.Alkaline540_27, BatteryItem.Alkaline1080, BatteryItem.Alkaline1620, BatteryItem.Alkaline2160, BatteryItem.Lithum1800, BatteryItem.Lithum3600, BatteryItem.Lithum5400, BatteryItem.Lithum7200 });
                    break;
            }

            // The current internal battery is not offered for this instrument. A deep-water
            // Signature500 gets None; every other case takes the internal battery from the default
            // BatteryCombo for the type. Items.Count guards a combo whose items are not populated
            // yet.
            if (!BatteryInternalTypes.Contains(SelectedInternalBattery))
            {
                SelectedInternalBattery = appBasedDeployConfig.InstrumentId.IsDeepWater && appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature500 ? BatteryItem.None : BatteryCombo.DefaultFrom(appBasedDeployConfig.InstrumentId.InstrumentType, null).InternalBattery;
                if (CmbInternalBatteryType.Items.Count > 0) { CmbInternalBatteryType.SelectedIndex = 0; }
            }
            else
            {
                // The selection is still valid, so the combo index is moved to its position.
                // IndexOf returns -1 when the item is not found, and in that case index 0 (None)
                // is used.
                int index = BatteryInternalTypes.IndexOf(SelectedInternalBattery);
                if (CmbInternalBatteryType.Items.Count > 0) { CmbInternalBatteryType.SelectedIndex = (index > -1) ? index : 0; }
            }

            // Same fallback for the external battery, which takes its default from
            // BatteryCombo.DefaultFrom for the type.
            if (!BatteryExternalTypes.Contains(SelectedExternalBattery))
            {
                SelectedExternalBattery = BatteryCombo.DefaultFrom(appBasedDeployConfig.InstrumentId.InstrumentType, null).ExternalBattery;
                if (CmbExternalBatteryType.Items.Count > 0) { CmbExternalBatteryType.SelectedIndex = 0; }
            }
            else
            {
                int index = BatteryExternalTypes.IndexOf(SelectedExternalBattery);
                if (CmbExternalBatteryType.Items.Count > 0) { CmbExternalBatteryType.SelectedIndex = (index > -1) ? index : 0; }
            }

            // None is the first entry in every list, and Alkaline540 is the second entry in every
            // external list. So on deep-water units a disabled internal combo is reset to None,
            // and an external combo left on None is moved to Alkaline540.
            if (appBasedDeployConfig.InstrumentId.IsDeepWater)
            {
                // On deep-water units only the Signature500 keeps the internal battery combo
                // enabled.
                CmbInternalBatteryType.IsEnabled = appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature500;
                if (CmbInternalBatteryType.IsEnabled == false)
                {
                    CmbInternalBatteryType.SelectedIndex = 0;
                }
                if (CmbExternalBatteryType.SelectedIndex == 0)
                {
                    CmbExternalBatteryType.SelectedIndex = 1;
                }
            }
            else
            {
                CmbInternalBatteryType.IsEnabled = true;
            }
        }
        #endregion

        // Construct with pre created DeploymentWizardWindow
        private DeploymentWizardWindow(CoreContext coreContext, RuleManager ruleManager)
        {
            // Setup shared by both public constructors. InitializeComponent must run before the
            // named XAML elements are used, and the predefined configurations must exist before
            // either constructor picks one of them for ad2cpConfiguration.
            this.coreContext = coreContext;
            this.ruleManager = ruleManager;

            InitializeComponent();

            StateChanged += new EventHandler(MainWindowStateChangeRaised);

            SetValue(ToolTipBehavior.ToolTipEnabledProperty, coreContext.EnableTooltips);
            // The file service is taken from the service locator. It provides the default
            // file-name prefix and performs the save.
            deployFileService = ServiceLocator.Current.GetInstance<IDeployFileService>();

            // Reads the virtual instrument configurations from the folder given by CoreContext.
            // Each entry is looked up by frequency and bottom-track flag below.
            var vConfig = VirtualModelHelper.GetVInstrumentConfig(coreContext.VirtualConfigFolderPath);

            // Each predefined configuration copies five parts of the virtual entry (hardware info,
            // board info, recorder state, SEC configuration and licenses) into a new
            // AD2CPConfiguration. These readonly fields are the objects later assigned to
            // ad2cpConfiguration.
            var sig55Config = vConfig[new VirtualInstrumentConfigKey() { Frequency = 55, BottomTrack = false }];
            definedSig55Config = new AD2CPConfiguration()
            {
                BBPInfo = sig55Config.HardwareInfo,
                BoardInfo = sig55Config.BoardInfo,
                RecorderState = sig55Config.RecorderState,
                SECConfiguration = sig55Config.SECConfiguration,
                Licenses = sig55Config.Licenses
            };
            definedSig55Licenses = new List<LicenseItem>(definedSig55Config.Licenses);

            var sig100Config = vConfig[new VirtualInstrumentConfigKey() { Frequency = 100, BottomTrack = false }];
            definedSig100Config = new AD2CPConfiguration()
            {
                BBPInfo = sig100Config.HardwareInfo,
                BoardInfo = sig100Config.BoardInfo,
                RecorderState = sig100Config.RecorderState,
                SECConfiguration = sig100Config.SECConfiguration,
                Licenses = sig100Config.Licenses
            };
            definedSig100Licenses = new List<LicenseItem>(definedSig100Config.Licenses);

            var sig100BTConfig = vConfig[new VirtualInstrumentConfigKey() { Frequency = 100, BottomTrack = true }];
            definedSig100BTConfig = new AD2CPConfiguration()
            {
                BBPInfo = sig100BTConfig.HardwareInfo,
                BoardInfo = sig100BTConfig.BoardInfo,
                RecorderState = sig100BTConfig.RecorderState,
                SECConfiguration = sig100BTConfig.SECConfiguration,
                Licenses = sig100BTConfig.Licenses
            };
            definedSig100BTLicenses = new List<LicenseItem>(definedSig100BTConfig.Licenses);

            var sig250Config = vConfig[new VirtualInstrumentConfigKey() { Frequency = 250, BottomTrack = false }];
            definedSig250Config = new AD2CPConfiguration()
            {
                BBPInfo = sig250Config.HardwareInfo,
                BoardInfo = sig250Config.BoardInfo,
                RecorderState = sig250Config.RecorderState,
                SECConfiguration = sig250Config.SECConfiguration,
                Licenses = sig250Config.Licenses
            };
            definedSig250Licenses = new List<LicenseItem>(definedSig250Config.Licenses);

            var sig500Config = vConfig[new VirtualInstrumentConfigKey() { Frequency = 500, BottomTrack = false }];
            definedSig500Config = new AD2CPConfiguration()
            {
                BBPInfo = sig500Config.HardwareInfo,
                BoardInfo = sig500Config.BoardInfo,
                RecorderState = sig500Config.RecorderState,
                SECConfiguration = sig500Config.SECConfiguration,
                Licenses = sig500Config.Licenses
            };
            definedSig500Licenses = new List<LicenseItem>(definedSig500Config.Licenses);

            var sig1000Config = vConfig[new VirtualInstrumentConfigKey() { Frequency = 1000, BottomTrack = false }];
            definedSig1000Config = new AD2CPConfiguration()
            {
                BBPInfo = sig1000Config.HardwareInfo,
                BoardInfo = sig1000Config.BoardInfo,
                RecorderState = sig1000Config.RecorderState,
                SECConfiguration = sig1000Config.SECConfiguration,
                Licenses = sig1000Config.Licenses
            };
            definedSig1000Licenses = new List<LicenseItem>(definedSig1000Config.Licenses);

            //messenger
            Mediator.Register(this, new string[6] { "InstrumentChanged", "PerformanceParameterChanged", "ApplicationChanged", "ApplicationParameterChanged", "UpdateViewModel", "ModeParameterChanged" });  //for configuration change, init all settings

            // The Mediator comes from WizardViewModel.mediatorInstance, not from this window. This
            // window registers for six messages, all handled in MessageNotification, and this
            // handler clears the mediator's colleagues when the window closes.
            this.Closed += (e, f) => Mediator.ClearColleagues();
        }

        public DeploymentWizardWindow(CoreContext coreContext, RuleManager ruleManager, InstrumentType instrumentType, RecentFileList recentFileList, string fileName) : this(coreContext, ruleManager)
        {
            // The offline wizard starts on the Signature55 configuration and its licenses; the
            // user can then switch instruments, which sends "InstrumentChanged". IsOnline stays
            // false, so view models are created in offline mode.
            ad2cpConfiguration = definedSig55Config;
            deploySigLicense = definedSig55Licenses;

            modelFactory = new ModelFactory(InstrumentId.BuildFrom(ad2cpConfiguration), ruleManager);
            Initialize(modelFactory.CreateDefaultApplicationDeployConfig(true));

            this.recentFileList = recentFileList;
            this.FileName = fileName;

            // DataContext is set last, after Initialize has filled the properties the XAML binds
            // to.
            this.DataContext = this;

        }

        /// <summary>
        /// create deploymentwizard window
        /// </summary>
        /// <param name="coreContext"></param>
        /// <param name="ruleManager"></param>
        /// <param name="ad2cpConfiguration"></param>
        /// <param name="fileName"></param>
        /// <param name="instrument"></param>
        public DeploymentWizardWindow(CoreContext coreContext, RuleManager ruleManager, AD2CPConfiguration ad2cpConfiguration, RecentFileList recentFileList, string fileName, IInstrument instrument = null) : this(coreContext, ruleManager)
        {      
            // IsOnline must be true before Initialize, because Initialize only queries AHRS when
            // online and the view models receive !IsOnline to choose their mode.
            IsOnline = true;
            this.instrument = instrument;
            this.ad2cpConfiguration = ad2cpConfiguration;  //configuration changed to deal with WP parameters   
            modelFactory = new ModelFactory(InstrumentId.BuildFrom(ad2cpConfiguration), ruleManager);
            Initialize(modelFactory.CreateDefaultApplicationDeployConfig(true));

            this.recentFileList = recentFileList;
            this.FileName = fileName;

            this.DataContext = this;
        }

        #region theme
        /// <summary>
        /// The custom title-bar commands can run at any time.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = true;

        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e) => SystemCommands.MinimizeWindow(this);

        private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e) => SystemCommands.MaximizeWindow(this);

        private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e) => SystemCommands.RestoreWindow(this);

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e) => SystemCommands.CloseWindow(this);

        /// <summary>
        /// Keeps the custom chrome in step with the window state: maximized shows the Restore
        /// button and an 8-pixel border, any other state shows the Maximize button and no border.
        /// </summary>
        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                MainWindowBorder.BorderThickness = new Thickness(8);
                RestoreButton.Visibility = Visibility.Visible;
                MaximizeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainWindowBorder.BorderThickness = new Thickness(0);
                RestoreButton.Visibility = Visibility.Collapsed;
                MaximizeButton.Visibility = Visibility.Visible;
            }
        }
        #endregion 
        
        /// <summary>
        /// Rebuilds the step menu: Instrument, Application, Environment, one entry per enabled
        /// application mode, then Deployment. With reset false, the index of the checked button is
        /// kept so the user stays on the same step after a rebuild. Steps up to that index are
        /// drawn fully opaque and later ones faded to 0.2.
        /// </summary>
        private void InitializeStepMenu(bool reset = false)
        {
            int step = 0;
            if (!reset)
            {
                // Counts buttons until the checked one. If none is checked, step ends up equal to
                // the old button count and is clamped further down.
                foreach (RadioButton rd in StackPanelDynamicStepMenus.Children)
                {
                    if (rd.IsChecked.Value)
                        break;
                    step++;
                }
            }

            int stepIndex = 0;
            StackPanelDynamicStepMenus.Children.Clear();

            RadioButton stepsMenuInstrument = new RadioButton();
            stepsMenuInstrument.Content = (stepIndex + 1).ToString() + ".  " + LocalizationHelper.GetValue("DeploymentWizardWindow.Instrument");
            ++stepIndex;
            stepsMenuInstrument.GroupName = "StepsMenu";
            stepsMenuInstrument.Opacity = 1;
            stepsMenuInstrument.Padding = new Thickness(5, 0, 0, 0);
            stepsMenuInstrument.Checked += ToggleButton_Instrument_OnChecked;
            StackPanelDynamicStepMenus.Children.Add(stepsMenuInstrument);

            RadioButton stepsMenuApplication = new RadioButton();
            stepsMenuApplication.Content = (stepIndex + 1).ToString() + ".  " + LocalizationHelper.GetValue("DeploymentWizardWindow.Application");
            ++stepIndex;
            stepsMenuApplication.GroupName = "StepsMenu";
            // Application is drawn fully opaque only when the user had got past Instrument;
            // Environment below needs step > 1.
            stepsMenuApplication.Opacity = step > 0 ? 1 : 0.2;
            stepsMenuApplication.Padding = new Thickness(5, 0, 0, 0);
            stepsMenuApplication.Checked += ToggleButton_Application_OnChecked;
            StackPanelDynamicStepMenus.Children.Add(stepsMenuApplication);

            RadioButton stepsMenuEnvironment = new RadioButton();
            stepsMenuEnvironment.Content = (stepIndex + 1).ToString() + ".  " + LocalizationHelper.GetValue("DeploymentWizardWindow.Environment");
            ++stepIndex;
            stepsMenuEnvironment.GroupName = "StepsMenu";
            stepsMenuEnvironment.Opacity = step > 1 ? 1 : 0.2;
            stepsMenuEnvironment.Padding = new Thickness(5, 0, 0, 0);
            stepsMenuEnvironment.Checked += ToggleButton_Environment_OnChecked;
            StackPanelDynamicStepMenus.Children.Add(stepsMenuEnvironment);

            // Treated as the LADCP case when the instrument is a Signature100 and exactly three
            // per-mode view models exist. This depends on InitializeViewModels having already
            // filled contentViewModels.
            bool isLadcp = appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature100 && contentViewModels.Count == 3;   //LADCP case

            // RegularProfileVBeam and AvgBottomTrack share one menu entry across all enabled
            // configs. For example, if two enabled configs both expand to RegularProfileVBeam,
            // only the first one adds a button.
            int numHr = 0;
            foreach (ApplicationConfig config in appBasedDeployConfig.ApplicationConfig)
            {
                if (config.Enabled)
                {

                    foreach (Application application in ApplicationConfigHelper.GetApplicationList(config.Application, true, isLadcp))
                    {
                        if (application == Application.RegularProfileVBeam || application == Application.AvgBottomTrack)
                        {
                            if (numHr > 0)
                            {
                                continue;
                            }

                            numHr++;
                        }


                        // The step button shows the same header that InitializeViewModels put on
                        // the matching view model, and the Checked handler finds that view model
                        // by comparing Header with modeName.
                        string modeName = UIHelper.GetModeHeaderName(application, appBasedDeployConfig.InstrumentId.InstrumentType);
                        RadioButton stepsMenuProfile = new RadioButton();
                        stepsMenuProfile.Content = (stepIndex + 1).ToString() + ".  " + modeName;
                        ++stepIndex;
                        stepsMenuProfile.GroupName = "StepsMenu";
                        stepsMenuProfile.Opacity = 0.2;
                        stepsMenuProfile.Padding = new Thickness(5, 0, 0, 0);
                        stepsMenuProfile.Checked += delegate (object e, RoutedEventArgs f)
                        {
                            ContentViewModel vm = contentViewModels.FirstOrDefault(item => item.Header == modeName);
                            // When the old and new view models are the same type, clipping is
                            // switched off on the incoming one before it becomes current, and
                            // switched back on right after the swap.
                            if (ContentViewModel.GetType() == vm.GetType())
                            {
                                vm.ClipValueToMinMax = false;  //avoid crash save to file?
                            }
                            ContentViewModel = vm;
                            ContentViewModel.ClipValueToMinMax = true;
                        };
                        StackPanelDynamicStepMenus.Children.Add(stepsMenuProfile);
                    }
                }
            }

            RadioButton stepsMenuDeployment = new RadioButton();
            stepsMenuDeployment.Content = (stepIndex + 1).ToString() + ".  " + LocalizationHelper.GetValue("DeploymentWizardWindow.Deployment");
            ++stepIndex;
            stepsMenuDeployment.GroupName = "StepsMenu";
            stepsMenuDeployment.Opacity = 0.2;
            stepsMenuDeployment.Padding = new Thickness(5, 0, 0, 0);
            stepsMenuDeployment.Checked += ToggleButton_Deployment_OnChecked;
            StackPanelDynamicStepMenus.Children.Add(stepsMenuDeployment);

            //override to reset
            step = Math.Min(step, StackPanelDynamicStepMenus.Children.Count - 1);
            // The kept step is clamped to the last index because the new menu can be shorter. For
            // example, step 7 with six buttons becomes 5, the Deployment step. Checking the radio
            // button runs its Checked handler, which sets ContentViewModel.
            var radioElement = StackPanelDynamicStepMenus.Children[step] as RadioButton;
            if (radioElement != null)
            {
                radioElement.IsChecked = true;
            }

            // IsFirstStep is raised only for step 0 and IsLastStep is cleared whatever step is
            // restored; CheckStep is what recomputes both flags from an index.
            if (step == 0)
            {
                IsFirstStep = true;
            }

            IsLastStep = false;
        }

        /// <summary>
        /// True only for the instrument-backed constructor. It decides whether AHRS is queried, how
        /// LoadFromFile checks compatibility, and whether unselected instruments are hidden on
        /// load.
        /// </summary>
        public bool IsOnline
        {
            get => isOnline;
            set
            {
                isOnline = value;
                OnPropertyChanged("IsOnline");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Each fixed step button swaps ContentViewModel to its view model. MessageNotification
        /// also calls the Instrument handler directly with null arguments to return the view to
        /// that page.
        /// </summary>
        private void ToggleButton_Instrument_OnChecked(object sender, RoutedEventArgs e)
        {
            ContentViewModel = instrumentViewModel;
        }

        private void ToggleButton_Application_OnChecked(object sender, RoutedEventArgs e)
        {
            ContentViewModel = applicationViewModel;
        }

        private void ToggleButton_Environment_OnChecked(object sender, RoutedEventArgs e)
        {
            ContentViewModel = environmentViewModel;
        }

        private void ToggleButton_Deployment_OnChecked(object sender, RoutedEventArgs e)
        {
            ContentViewModel = deploymentViewModel;
        }

        /// <summary>
        /// Backing field for the consequence summary view model. InitializeViewModels disposes and
        /// rebuilds it.
        /// </summary>
        private IConsequenceVM _consequenceVm;

        public IConsequenceVM ConsequenceVM
        {
            get => _consequenceVm;
            set
            {
                _consequenceVm = value;
                OnPropertyChanged("ConsequenceVM");
            }
        }

        /// <summary>
        /// The mediator is shared through WizardViewModel rather than owned by this window, which
        /// is why the Closed handler clears its colleagues.
        /// </summary>
        public ViewModelMediator Mediator
        {
            get
            {
                return WizardViewModel.mediatorInstance;
            }
        }

        public ObservableCollection<ContentViewModel> ContentViewModels { get => contentViewModels; }

        /// <summary>
        /// Rebuilds every view model from appBasedDeployConfig. It disposes the old ones, creates
        /// the four fixed steps, fills in missing averaging configs, resets the alternate and LADCP
        /// sections, then adds per-mode view models and their consequence view models for each
        /// enabled application. It ends by refreshing battery options and DeploymentDays.
        /// </summary>
        private void InitializeViewModels()
        {
            // ContentViewModel is cleared first so the view does not keep showing a view model
            // that is about to be disposed.
            ContentViewModel = null;
            if (instrumentViewModel != null) { instrumentViewModel.Dispose(); }
            if (applicationViewModel != null) { applicationViewModel.Dispose(); }
            if (environmentViewModel != null) { environmentViewModel.Dispose(); }
            if (deploymentViewModel != null) { deploymentViewModel.Dispose(); }
            instrumentViewModel = new InstrumentViewModel(ad2cpConfiguration, appBasedDeployConfig, App.CoreContext, !IsOnline, deploySigLicense)
            {
                Header = LocalizationHelper.GetValue("DeploymentWizardWindow.Instrument")
            };

            applicationViewModel = new ApplicationViewModel(ad2cpConfiguration, appBasedDeployConfig, App.CoreContext, !IsOnline, persistentSettings)
            {
                Header = LocalizationHelper.GetValue("DeploymentWizardWindow.Application")
            };
            environmentViewModel = new EnvironmentViewModel(appBasedDeployConfig)
            {
                Header = LocalizationHelper.GetValue("DeploymentWizardWindow.Environment")
            };
            deploymentViewModel = new DeploymentViewModel(appBasedDeployConfig)
            {
                Header = LocalizationHelper.GetValue("DeploymentWizardWindow.Deployment")
            };

            foreach (ContentViewModel viewModel in contentViewModels)
            {
                viewModel.Dispose();
            }
            contentViewModels.Clear();

            if (ConsequenceVM != null)
            {
                ConsequenceVM.Dispose();
                ConsequenceVM = null;
            }

            DeploymentConfig config = appBasedDeployConfig.DeploymentConfig;
            // When profiles exist but the averaging configs do not, one TmAvgConfig is created per
            // plan. The code indexes ProfileConfig alongside PlanConfig, so it expects
            // ProfileConfig to be at least as long.
            if (config.ProfileConfig != null && config.TmAvgConfig == null)
            {
                config.TmAvgConfig = new TmAvgConfig[config.PlanConfig.Length];
                for (int i = 0; i < config.TmAvgConfig.Length; i++)
                {
                    // The rule key combines the instrument type, head frequency and firmware
                    // version with the plan's frequency and the profile's bandwidth and
                    // multiplexor selections. The rule manager fills the defaults for that key;
                    // then the averaging interval is copied from the profile, the cell divisor is
                    // set to 1 and file output is switched off.
                    Key key = new Key(appBasedDeployConfig.InstrumentId.InstrumentType.ToString(), appBasedDeployConfig.InstrumentId.HeadFrequency, appBasedDeployConfig.InstrumentId.FWVersion, config.PlanConfig[i].Frequency, config.ProfileConfig[i].BandwidthSelection, config.ProfileConfig[i].MultiplexorSelection);
                    config.TmAvgConfig[i] = new TmAvgConfig();
                    ruleManager.SetDefaults(ref config.TmAvgConfig[i], key, i);
                    config.TmAvgConfig[i].AverageInterval = config.ProfileConfig[i].AverageInterval;
                    config.TmAvgConfig[i].CellsDivisor = 1;
                    config.TmAvgConfig[i].FileOutputEnabled = false;
                }
            }

            //alternate config
            config.AlternateConfig = null;

            // AlternateConfig is rebuilt on every call, and exists only when there are exactly two
            // plans. With one or three plans it stays null, and each per-mode view model then
            // receives false for its alternate flag.
            if (config.PlanConfig.Count() == 2)
            {
                config.AlternateConfig = new AlternateConfig() { Enable = true };
            }

            //LADCP config
            config.LadcpConfig = null;
            // LadcpConfig is reset the same way. With exactly two plans and AvgBottomTrack as the
            // first application it is enabled; in every other case it stays null.
            if (config.PlanConfig.Count() == 2)
            {
                config.AlternateConfig = new AlternateConfig() { Enable = true };
                if (appBasedDeployConfig.ApplicationConfig[0].Application == Application.AvgBottomTrack)
                {
                    config.LadcpConfig = new LadcpConfig() { Enable = true };
                }

            }

            //ConsequenceVMs
            ToltalConseqVM toltalConseqVM = new ToltalConseqVM(appBasedDeployConfig, ad2cpConfiguration);


            // Index i selects matching entries from ApplicationConfig, PlanConfig,
            // DeploymentConfigExtensions and each per-mode config array, so these arrays must line
            // up. An enabled config can add up to four view models, one for each sub-config
            // present at i.
            for (int i = 0; i < appBasedDeployConfig.ApplicationConfig.Length; i++)
            {
                var applicationConfig = appBasedDeployConfig.ApplicationConfig[i];
                if (applicationConfig.Enabled)
                {
                    if (config.ProfileConfig != null)
                    {
                        var profileapplication = ApplicationConfigHelper.GetAvgApplication(applicationConfig.Application);
                        string modeHeaderName = UIHelper.GetModeHeaderName(profileapplication, appBasedDeployConfig.InstrumentId.InstrumentType);
                        ProfileMode profileMode = ProfileMode.RegularSingle;   //regular no vbeam
                        // Maps the averaged application to a profile mode: AvgCoarse gives
                        // RegularDual, RegularEchoSounder gives RegularEchoSounder, AvgBottomTrack
                        // gives RegularLadcp, and anything else gives RegularSingle.
                        if (profileapplication == Application.AvgCoarse)
                        {
                            profileMode = ProfileMode.RegularDual;
                        }
                        else if (profileapplication == Application.RegularEchoSounder)
                        {
                            profileMode = ProfileMode.RegularEchoSounder;
                        }
                        else if (profileapplication == Application.AvgBottomTrack)
                        {
                            profileMode = ProfileMode.RegularLadcp;
                        }
                        
                        TmAvgConfig tmAvgConfig = config.TmAvgConfig[i];
                        // The bottom-track configs are optional; when their arrays are null the
                        // profile view model receives null for them.
                        BTConfig btConfig = config.BTConfig != null ? config.BTConfig[i] : null;
                        TmBottomTrackConfig tmBottomTrackConfig = config.TmBottomTrackConfig != null ? config.TmBottomTrackConfig[i] : null;

                        contentViewModels.Add(new ProfileViewModel(ad2cpConfiguration, config.PlanConfig[i], config.ProfileConfig[i], tmAvgConfig, btConfig, tmBottomTrackConfig, appBasedDeployConfig.DeploymentConfigExtensions[i], appBasedDeployConfig.ApplicationConfig[i], modelFactory.Get(applicationConfig.Application, i), profileMode, config.AlternateConfig != null, App.CoreContext) { Header = modeHeaderName });

                        ProfileConsqVM consequenceVM = new ProfileConsqVM(ad2cpConfiguration, appBasedDeployConfig, i) { Header = modeHeaderName };
                        toltalConseqVM.AddModeConseqVM(consequenceVM);
                    }
                    // With a null array, ?.Length gives null and the comparison is false, so a
                    // missing or too-short echo-sounder array adds no view model and does not
                    // throw.
                    if (config.EchoSounderConfig?.Length > i)
                    {
                        string modeHeaderName = UIHelper.GetModeHeaderName(Application.ExtBurstEchoSounder, appBasedDeployConfig.InstrumentId.InstrumentType);
                        contentViewModels.Add(new EchoSounderViewModel(ad2cpConfiguration, config.PlanConfig[i], config.EchoSounderConfig[i], appBasedDeployConfig.DeploymentConfigExtensions[i], appBasedDeployConfig.ApplicationConfig[i], modelFactory.Get(appBasedDeployConfig.ApplicationConfig[i].Application, i),  config.AlternateConfig != null, App.CoreContext) { Header = modeHeaderName });

                        EchoSounderConsqVM consequenceVM = new EchoSounderConsqVM(ad2cpConfiguration, appBasedDeployConfig, i) { Header = modeHeaderName };
                        toltalConseqVM.AddModeConseqVM(consequenceVM);
                    }
                    // Only the presence of the BurstConfig array is checked here; the
                    // echo-sounder, wave-processing and wave-telemetry parts are passed only when
                    // their arrays reach index i, otherwise null.
                    if (config.BurstConfig != null)
                    {
                        string modeHeaderName = UIHelper.GetModeHeaderName(ApplicationConfigHelper.GetBurstApplication(applicationConfig.Application), appBasedDeployConfig.InstrumentId.InstrumentType);
                        EchoSounderConfig echosounderConfig = null;
                        if (config.EchoSounderConfig?.Length > i)
                        {
                            echosounderConfig = config.EchoSounderConfig[i];
                        }

                        WaveProcessingConfig waveProcessingConfig = null;
                        if (config.WaveProcessingConfig?.Length > i)
                        {
                            waveProcessingConfig = config.WaveProcessingConfig[i];   //combined wave
                        }

                        TmWaveConfig tmWaveConfig = null;
                        if (config.TmWaveConfig?.Length > i)
                        {
                            tmWaveConfig = config.TmWaveConfig[i];
                        }
                        contentViewModels.Add(new TurbulenceVM(ad2cpConfiguration, config.PlanConfig[i], config.BurstConfig[i], echosounderConfig, waveProcessingConfig, tmWaveConfig, appBasedDeployConfig.DeploymentConfigExtensions[i], appBasedDeployConfig.ApplicationConfig[i], modelFactory.Get(appBasedDeployConfig.ApplicationConfig[i].Application, i), config.AlternateConfig != null, App.CoreContext) { Header = modeHeaderName });

                        var consequenceVM = new TurbConsqVM(ad2cpConfiguration, appBasedDeployConfig, i) { Header = modeHeaderName };
                        toltalConseqVM.AddModeConseqVM(consequenceVM);

                    }
                    if (config.BurstHrConfig?.Length > i)
                    {
                        string modeHeaderName = UIHelper.GetModeHeaderName(Application.ExtBurstHR, appBasedDeployConfig.InstrumentId.InstrumentType);
                        contentViewModels.Add(new BurstHrViewModel(config.PlanConfig[i], config.BurstHrConfig[i], appBasedDeployConfig.DeploymentConfigExtensions[i], appBasedDeployConfig.ApplicationConfig[i], modelFactory.Get(appBasedDeployConfig.ApplicationConfig[i].Application, i), config.AlternateConfig != null, App.CoreContext) { Header = modeHeaderName });
                        

                        BurstHrConsqVM consequenceVM = new BurstHrConsqVM(ad2cpConfiguration, appBasedDeployConfig, i) { Header = modeHeaderName };
                        toltalConseqVM.AddModeConseqVM(consequenceVM);
                    }
                }
            }
            // Every per-mode consequence view model added above is summed by the total view model,
            // which becomes the current ConsequenceVM.
            ConsequenceVM = new IConsequenceVM() {ConsqSum = toltalConseqVM};
            // Battery options are refreshed here because the instrument type may have changed.
            // DeploymentDays is re-announced because appBasedDeployConfig may now be a different
            // object.
            InitializeBatteryOptions();
            OnPropertyChanged("DeploymentDays");
        }

        /// <summary>
        /// A firmware major version from 3000 up to, but not including, 4000 counts as bottom-track
        /// firmware. For example, 3012 is true while 2200 and 4000 are false; LoadFromFile uses
        /// this to choose between the two Signature100 configurations.
        /// </summary>
        private bool IsBottomtrackFirmwareVersion(Version firmwareVersion)
        {
            return firmwareVersion.Major >= 3000 && firmwareVersion.Major < 4000;
        }

        // Message Notification format
        //string message, object source, object args
        public void MessageNotification(string message, Object source, Object args)
        {
            // Swaps in the predefined configuration and licenses for the selected instrument type,
            // rebuilds the instrument id and model factory, and starts again from a default
            // config. For the Signature100, Signature500 and Signature1000, the name is taken from
            // the current id and written onto the predefined configuration before the id is
            // rebuilt from it. Unknown types throw NotSupportedException.
            if (message == "InstrumentChanged")
            {
                IsDataDirty = true;
                switch (appBasedDeployConfig.InstrumentId.InstrumentType)
                {
                    case InstrumentType.Signature55:
                        ad2cpConfiguration = definedSig55Config;
                        deploySigLicense = definedSig55Licenses;
                        appBasedDeployConfig.InstrumentId = InstrumentId.BuildFrom(definedSig55Config);
                        break;
                    case InstrumentType.Signature100:
                        if (appBasedDeployConfig.InstrumentId.IsLADCP)
                        {
                            ad2cpConfiguration = definedSig100BTConfig;
                            deploySigLicense = definedSig100BTLicenses;
                            ad2cpConfiguration.BBPInfo.Id.InstrumentName = InstrumentId.GetName(appBasedDeployConfig.InstrumentId);
                            appBasedDeployConfig.InstrumentId = InstrumentId.BuildFrom(definedSig100BTConfig);
                        }
                        else
                        {
                            ad2cpConfiguration = definedSig100Config;  // Hardware version not set!
                            deploySigLicense = definedSig100Licenses;
                            ad2cpConfiguration.BBPInfo.Id.InstrumentName = InstrumentId.GetName(appBasedDeployConfig.InstrumentId);
                            appBasedDeployConfig.InstrumentId = InstrumentId.BuildFrom(definedSig100Config);
                        }
                        break;
                    case InstrumentType.Signature250:
                        ad2cpConfiguration = definedSig250Config;
                        deploySigLicense = definedSig250Licenses;
                        appBasedDeployConfig.InstrumentId = InstrumentId.BuildFrom(definedSig250Config);
                        break;
                    case InstrumentType.Signature500:
                        ad2cpConfiguration = definedSig500Config;
                        deploySigLicense = definedSig500Licenses;
                        ad2cpConfiguration.BBPInfo.Id.InstrumentName = InstrumentId.GetName(appBasedDeployConfig.InstrumentId);
                        appBasedDeployConfig.InstrumentId = InstrumentId.BuildFrom(definedSig500Config);
                        break;
                    case InstrumentType.Signature1000:
                        ad2cpConfiguration = definedSig1000Config;
                        deploySigLicense = definedSig1000Licenses;
                        ad2cpConfiguration.BBPInfo.Id.InstrumentName = InstrumentId.GetName(appBasedDeployConfig.InstrumentId);
                        appBasedDeployConfig.InstrumentId = InstrumentId.BuildFrom(definedSig1000Config);
                        break;
                    default:
                        throw new NotSupportedException();
                }

                // The firmware version is published through Helper before the new factory and
                // default config are built.
                Helper.FirmwareVersion = appBasedDeployConfig.InstrumentId.FWVersion;
                modelFactory = new ModelFactory(InstrumentId.BuildFrom(ad2cpConfiguration), ruleManager);
                // The flag passed to CreateDefaultApplicationDeployConfig is true only when args
                // reads "InstrumentType"; the current config is handed over as the starting point.
                Initialize(modelFactory.CreateDefaultApplicationDeployConfig(args.ToString() == "InstrumentType", appBasedDeployConfig));
                ToggleButton_Instrument_OnChecked(null, null);
                if (!String.IsNullOrEmpty(FileName)) //only update in fresh state
                {
                    //Change file name
                    string defaultPrefix = deployFileService.GetDefaultFileName(ad2cpConfiguration);
                    // A file name that already contains the default prefix is kept. Otherwise it
                    // is rebuilt in the same folder with the same extension. For example,
                    // "C:\dep\old.deploy" with prefix P and deployment name D becomes
                    // "C:\dep\P_D.deploy", and the next save asks before overwriting an existing
                    // file of that name.
                    if (!Path.GetFileNameWithoutExtension(FileName).Contains(defaultPrefix))  //non-default prefix
                    {
                        string folerPath = Path.GetDirectoryName(FileName);
                        string extension = Path.GetExtension(FileName);
                        string newFilename = defaultPrefix + "_" + appBasedDeployConfig.DeploymentName + extension;
                        FileName = string.IsNullOrEmpty(folerPath) ? newFilename : Path.Combine(folerPath, newFilename);
                        confirmOverwriteOnSave = true;

                        UpdateTitle(FileName);
                    }
                }
            }
            else if (message == "PerformanceParameterChanged")  //from left menu [battery, days]
            {
                // Sent when the battery or deployment days change. The config keeps its structure,
                // so colleagues are only asked to recompute.
                IsDataDirty = true;
                Mediator.NotifyColleagues("ProcessDeployConfig", null, null);                
            }
            else if (message == "ApplicationChanged")
            {
                // A changed application needs a new environment and new mode configs. The
                // extensions are built first because CreateDefaultFrom takes them as input. The
                // menu is rebuilt with reset false so the user stays on the same step.
                IsDataDirty = true;
                modelFactory.BuildEnvironment(appBasedDeployConfig);

                appBasedDeployConfig.DeploymentConfigExtensions = modelFactory.CreateFrom(appBasedDeployConfig.ApplicationConfig);
                appBasedDeployConfig.DeploymentConfig = modelFactory.CreateDefaultFrom(appBasedDeployConfig.ApplicationConfig, appBasedDeployConfig.DeploymentConfigExtensions);

                InitializeViewModels();
                InitializeStepMenu(false);
                Mediator.NotifyColleagues("ProcessDeployConfig", null, null);
                // CheckStep(1) clears both IsFirstStep and IsLastStep, because the menu always has
                // at least four entries.
                CheckStep(1);
            }
            else if (message == "ApplicationParameterChanged")
            {
                // Same rebuild as "ApplicationChanged" but without rebuilding the environment.
                IsDataDirty = true;

                appBasedDeployConfig.DeploymentConfigExtensions = modelFactory.CreateFrom(appBasedDeployConfig.ApplicationConfig);
                appBasedDeployConfig.DeploymentConfig = modelFactory.CreateDefaultFrom(appBasedDeployConfig.ApplicationConfig, appBasedDeployConfig.DeploymentConfigExtensions);

                InitializeViewModels();
                InitializeStepMenu(false);
                Mediator.NotifyColleagues("ProcessDeployConfig", null, null);
                CheckStep(1);
            }
            else if (message == "ModeParameterChanged")
            {
                // The message source is passed on as the argument of "ProcessDeployConfig".
                Mediator.NotifyColleagues("ProcessDeployConfig", null, source);     
            }
            else if (message == "UpdateViewModel")
            {
                // Messages sent by this window are skipped. Otherwise the wizard becomes dirty
                // unless args is the string "Initialize", and the summary is redrawn from the
                // current config.
                if (Object.Equals(source, this))
                    return;
                IsDataDirty = (args != null && args as string == "Initialize") ? false : true;  // if argument is "Initialize" => initial load from file then IsDataDirty = false => Save Current = Disable
                SummaryUserControl.DisplayByPlan(instrument, appBasedDeployConfig, ad2cpConfiguration);
            }
        }

        /// <summary>
        /// Builds the title from the file name without folder or extension. For example,
        /// "C:\dep\plan.deploy" gives "plan - Deployment Wizard", and a null or empty name gives
        /// just "Deployment Wizard".
        /// </summary>
        private void UpdateTitle(string fileName)
        {
            string f = Path.GetFileNameWithoutExtension(fileName);
            WindowTitle = String.IsNullOrEmpty(f) ? windowName : f + " - " + windowName;
        }

        /// <summary>
        /// Loads a .deploy file, asking for one when fileName is null; a failed or cancelled load
        /// returns quietly. After the custom-command prompt, an online wizard rejects a file for
        /// another instrument, while an offline wizard switches to the matching predefined
        /// configuration. A file without validation limits is refused before Initialize runs, so
        /// the current config stays untouched.
        /// </summary>
        private void LoadFromFile(string fileName)
        {
            AppBasedDeployConfig newAppConfig;
            if (fileName == null)
            {
                if (!UIService.LoadAppDeployFromDiskDriver(out newAppConfig, out fileName)) return;
            }
            else if (!UIService.LoadAppDeployFromDiskDriver(out newAppConfig, fileName)) return;
            FileName = fileName;

            #region warning: overide fw ver by monitor
            if (IsOnline)
            {
                // Online, the file's firmware version is replaced with the connected instrument's
                // version before the ids are compared.
                newAppConfig.InstrumentId.FWVersion = new Version(instrument.Configuration.BBPInfo.Hardware.FWVersion,
                    instrument.Configuration.BBPInfo.Hardware.FWVersionMinor);  //if online always tests against connected instument's version [WP settings disabled]
            }
            #endregion

            #region ExtendedWarning
            if (newAppConfig.ExtDeploymentConfig != null && newAppConfig.ExtDeploymentConfig.Any())
            {
                string cmds = string.Join("\r\n", newAppConfig.ExtDeploymentConfig);
                // Custom commands in the file are listed to the user. Answering No removes them
                // from the loaded config only.
                if (System.Windows.MessageBox.Show(this, fileName + "\r\n\r\nPlease note that the deployment configuration file contains custom commands that may not be consistent with the deployment planning wizard settings.\r\n\r\n" + cmds + "\r\n\r\nDo you want to keep the custom commands?", "Load configuration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    newAppConfig.ExtDeploymentConfig = null;
                }
            }
            #endregion

            if (IsOnline)
            {
                if (newAppConfig.InstrumentId.Equals(appBasedDeployConfig.InstrumentId) == false)
                {
                    System.Windows.MessageBox.Show(this, ".deploy file is not compatable with the connected instrument.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
            }
            else
            {
                switch (newAppConfig.InstrumentId.InstrumentType)  // Online case handled separately
                {
                    case InstrumentType.Signature55:
                        ad2cpConfiguration = definedSig55Config;
                        break;
                    case InstrumentType.Signature100:
                        // Offline, the Signature100 configuration is chosen by firmware version:
                        // bottom-track firmware gets the bottom-track configuration.
                        if (IsBottomtrackFirmwareVersion(newAppConfig.InstrumentId.FWVersion))
                        {
                            ad2cpConfiguration = definedSig100BTConfig;
                        }
                        else
                        {
                            ad2cpConfiguration = definedSig100Config;  // Hardware version not set!
                        }
                        break;
                    case InstrumentType.Signature250:
                        ad2cpConfiguration = definedSig250Config;
                        break;
                    case InstrumentType.Signature500:
                        ad2cpConfiguration = definedSig500Config;
                        break;
                    case InstrumentType.Signature1000:
                        ad2cpConfiguration = definedSig1000Config;
                        break;
                    default:
                        throw new NotSupportedException();
                }
                IsDataDirty = false;
            }

            // The factory is built from the file's own instrument id, and HasLimits checks the
            // loaded deployment config against it.
            modelFactory = new ModelFactory(newAppConfig.InstrumentId, ruleManager);

            if (modelFactory.HasLimits(newAppConfig.DeploymentConfig) == false)
            {
                System.Windows.MessageBox.Show(this, "Validation limits not available for this instrument.\r\nConfiguration not loaded.", "", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            UpdateTitle(FileName);
            Initialize(newAppConfig);
            // Every step button is checked and made opaque to show that all steps are reached.
            // Within one radio group each check unchecks the previous button, so the last one ends
            // up checked.
            SetAllStepsChecked();
            // The last child is the Deployment step, which shows the summary.
            var lastOne = StackPanelDynamicStepMenus.Children[StackPanelDynamicStepMenus.Children.Count - 1] as RadioButton;  //only display summary page
            if (lastOne != null)
            {
                lastOne.IsChecked = true;
            }
            CheckStep(1);
            recentFileList.InsertFile(FileName);
        }

        private void ButtonBase_Open_OnClick(object sender, RoutedEventArgs e)
        {
            LoadFromFile(null);
        }

        /// <summary>
        /// Returns true only when the file was written. The steps run in order: a prompt when the
        /// summary reports errors, a prompt about custom commands, a save dialog when no file name
        /// is given, an overwrite question when required, then the write. Every refusal returns
        /// false without writing.
        /// </summary>
        private bool SaveToFile(string fileName, bool customize)
        {
            if (SummaryUserControl.GetItemErrors().Length > 0)
            {
                if (System.Windows.MessageBox.Show(String.Format("The configuration has settings\r\nthat do not meet your requirements.\r\n\r\nAre you sure you want to save\r\nthe deployment configuration?"), "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return false;
                }
            }

            #region warning
            if (appBasedDeployConfig.ExtDeploymentConfig != null && appBasedDeployConfig.ExtDeploymentConfig.Any())
            {
                string cmds = string.Join("\r\n", appBasedDeployConfig.ExtDeploymentConfig);
                // Answering No removes the custom commands from the config itself, even if the
                // save is cancelled later.
                if (System.Windows.MessageBox.Show(String.Format("Please note that the configuration contains\r\ncustom commands that may not be consistent with\r\nthe deployment planning wizard settings.\r\n\r\n" + cmds + "\r\n\r\nDo you want to keep the custom commands?"), "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    appBasedDeployConfig.ExtDeploymentConfig = null;
                }
            }
            #endregion

            if (string.IsNullOrEmpty(fileName))
            {
                // The suggested name is the default prefix for the instrument, an underscore and
                // the deployment name. The starting folder is the last used deployment folder, or
                // the configured deploy path when none has been stored yet.
                var save = new Microsoft.Win32.SaveFileDialog();
                save.FileName = deployFileService.GetDefaultFileName(ad2cpConfiguration) + "_" + appBasedDeployConfig.DeploymentName;
                save.DefaultExt = ".deploy";
                save.Filter = "AD2CP Deployment Files (.deploy)|*.deploy";
                save.InitialDirectory = Properties.Settings.Default.LastOpenedDeploymentFolder == "" ? App.CoreContext.DeployConfigPath : Properties.Settings.Default.LastOpenedDeploymentFolder;

                // ShowDialog returns false when the user cancels. The wizard stays dirty so
                // closing it will still ask to save.
                if (save.ShowDialog() == false)
                {
                    IsDataDirty = true;
                    return false;  // Operator abort
                }
                FileName = save.FileName;
                // SaveFileDialog asks its own overwrite question when a file is picked, so the
                // extra question below is skipped for a name chosen here.
                confirmOverwriteOnSave = false;
                Properties.Settings.Default.LastOpenedDeploymentFolder = System.IO.Path.GetDirectoryName(FileName);  //update for both open and save as
            }

            #region bug fix
            // Asks before overwriting only when an instrument change renamed the file and a file
            // with that name exists. Answering No keeps the wizard dirty and writes nothing.
            if (confirmOverwriteOnSave && File.Exists(FileName) && System.Windows.MessageBox.Show(this, "A configuration file with name \"" + FileName + "\" already exists.\r\n\r\nDo you want to overwrite it?", "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
            {
                IsDataDirty = true;
                return false;
            }
            #endregion

            // Each saved file records the product name and version as its source.
            appBasedDeployConfig.Source = AssemblyInfo.ProductName + "-v" + AssemblyInfo.Version.ToString();
            deployFileService.SaveToFile(appBasedDeployConfig, FileName, customize);
            confirmOverwriteOnSave = false;
            UpdateTitle(FileName);
            recentFileList.InsertFile(FileName);

            IsDataDirty = false;
            // A customized save opens the written file in Notepad for manual editing.
            if (customize)
            {
                Process.Start("notepad.exe", FileName);
            }

            return true;
        }

        private void ButtonBase_Save_OnClick(object sender, RoutedEventArgs e)
        {
            // With no current file name this goes through the save dialog, just like Save As.
            SaveToFile(FileName, false);
        }

        private void ButtonBase_SaveAs_OnClick(object sender, RoutedEventArgs e)
        {
            SaveToFile(null, false);
        }

        private void ButtonBase_Customize_OnClick(object sender, RoutedEventArgs e)
        {
            // Customize always asks for a file name. A successful save closes the window, and
            // since it has just cleared IsDataDirty, Window_Closing does not ask to save again.
            if (SaveToFile(null, true))
            {
                // Send Close message
                this.Close();
            }
        }

        private void ButtonBase_Deploy_OnClick(object sender, RoutedEventArgs e)
        {
            // Saves to the current name, or through the dialog when there is none, then closes the
            // window on success. onExitDeploy is assigned after the Close call returns.
            if (SaveToFile(FileName, false))
            {
                // Send Close message
                this.Close();
            }

            onExitDeploy = true;
        }

        private void ButtonBase_Start_OnClick(object sender, RoutedEventArgs e)
        {
            if (SaveToFile(FileName, false))
            {
                // Send Close message
                this.Close();
            }

            onExitStart = true;
        }

        /// <summary>
        /// Public fields set by the Start and Deploy buttons.
        /// </summary>
        public bool onExitStart = false;
        public bool onExitDeploy = false;

        private void SetAllStepsChecked()
        {
            // Checking each button of the radio group in turn runs each step's Checked handler in
            // order, so ContentViewModel passes through every step and ends on the last.
            foreach (RadioButton child in this.StackPanelDynamicStepMenus.Children)
            {
                child.IsChecked = true;
                child.Opacity = 1;
            }
        }

        /// <summary>
        /// Recomputes the navigation flags from a step index: 0 is first, and the last child index
        /// is last.
        /// </summary>
        private void CheckStep(int i)
        {
            IsFirstStep = IsLastStep = false;
            if (i == 0) IsFirstStep = true;
            if (i == StackPanelDynamicStepMenus.Children.Count - 1) IsLastStep = true;
        }

        private void ButtonBase_Previous_OnClick(object sender, RoutedEventArgs e)
        {
            bool isFound = false;
            // Scans backwards until it meets the checked button, then checks the nearest enabled
            // button before it. When the first step is checked, nothing changes. Unlike Next, it
            // leaves opacity as it is.
            for (int i = StackPanelDynamicStepMenus.Children.Count - 1; i >= 0; i--)
            {
                var child = StackPanelDynamicStepMenus.Children[i] as RadioButton;
                if (isFound)
                {
                    if (child.IsEnabled)
                    {
                        child.IsChecked = true;
                        CheckStep(i);
                        return;
                    }
                }
                else
                {
                    if (child.IsChecked.Value)
                    {
                        isFound = true;
                    }

                }
            }
        }

        private void ButtonBase_Next_OnClick(object sender, RoutedEventArgs e)
        {
            bool isFound = false;
            // Scans forwards until it meets the checked button, then checks the next enabled
            // button and makes it opaque so the step shows as reached. When the last step is
            // checked, nothing changes.
            for (int i = 0; i < StackPanelDynamicStepMenus.Children.Count; i++)
            {
                var child = StackPanelDynamicStepMenus.Children[i] as RadioButton;
                if (isFound)
                {
                    if (child.IsEnabled)
                    {
                        child.IsChecked = true;
                        child.Opacity = 1;   // Changes state right away
                        CheckStep(i);
                        return;
                    }
                }
                else
                {
                    if (child.IsChecked.Value)
                    {
                        isFound = true;
                    }

                }
            }
        }

        private int GetStep()
        {
            // Returns the index of the first button that is enabled and checked, or 0 when there
            // is none.
            for (int i = 0; i < StackPanelDynamicStepMenus.Children.Count; i++)
            {
                var child = StackPanelDynamicStepMenus.Children[i] as RadioButton;
                if (child != null && child.IsEnabled && child.IsChecked == true)
                {
                    return i;
                }
            }
            return 0;
        }

        private bool isFirstStep;

        public bool IsFirstStep
        {
            get
            {
                return isFirstStep;
            }
            set
            {
                isFirstStep = value;
                OnPropertyChanged("IsFirstStep");
            }
        }

        private bool isLastStep;

        public bool IsLastStep
        {
            get
            {
                return isLastStep;
            }
            set
            {
                isLastStep = value;
                OnPropertyChanged("IsLastStep");
            }
        }

        /// <summary>
        /// Starts true, so a wizard closed before any save is offered a save.
        /// </summary>
        private bool isDataDirty = true;
        public bool IsDataDirty
        {
            get
            {
                return isDataDirty;
            }
            set
            {
                isDataDirty = value;
                OnPropertyChanged("IsDataDirty");
            }
        }      

        public BatteryItem SelectedInternalBattery
        {
            // Reads and writes the battery stored in appBasedDeployConfig rather than a field. A
            // null value is ignored so the stored battery combo is never cleared, and each
            // accepted value broadcasts "PerformanceParameterChanged" with "BatteryItem".
            get => appBasedDeployConfig.BatteryCombo.InternalBattery;
            set
            {
                if (value != null)
                {
                    appBasedDeployConfig.BatteryCombo.InternalBattery = value;
                    OnPropertyChanged("SelectedInternalBattery");
                    Mediator.NotifyColleagues("PerformanceParameterChanged", "BatteryItem", this);
                }
            }
        }

        public BatteryItem SelectedExternalBattery
        {
            get => appBasedDeployConfig.BatteryCombo.ExternalBattery;
            set
            {
                if (value != null)
                {
                    appBasedDeployConfig.BatteryCombo.ExternalBattery = value;
                    OnPropertyChanged("SelectedExternalBattery");
                    Mediator.NotifyColleagues("PerformanceParameterChanged", "BatteryItem", this);
                }
            }
        }

        public int DeploymentDays
        {
            get
            {
                // Stored in appBasedDeployConfig. The setter does not compare with the old value,
                // so every assignment broadcasts "PerformanceParameterChanged" with
                // "DeploymentDays".
                return appBasedDeployConfig.DeploymentDays;
            }
            set
            {
                appBasedDeployConfig.DeploymentDays = value;
                OnPropertyChanged("DeploymentDays");
                Mediator.NotifyColleagues("PerformanceParameterChanged", "DeploymentDays", this);
            }
        }

        private bool SaveChanges()
        {
            // Returns true when closing should be cancelled. Only a dirty wizard asks: Cancel
            // keeps the window open, Yes runs Save As through the dialog, and No closes without
            // saving.
            if (IsDataDirty)
            {
                MessageBoxResult mbResult = System.Windows.MessageBox.Show(String.Format("Do you want to save the configuration?"), "Deployment planning", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (mbResult == MessageBoxResult.Cancel)
                {
                    return true;
                }
                if (mbResult == MessageBoxResult.Yes)
                {
                    ButtonBase_SaveAs_OnClick(null, null);
                }
            }
            return false;
        }

        private void ButtonBase_Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void ButtonBase_Help_OnClick(object sender, RoutedEventArgs e)
        {
            HelpProvider.ShowHelpTopic(windowName);
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            // Once the instrument control has loaded, an online wizard hides the instruments other
            // than the selected one.
            if (sender is WizardContentControl.InstrumentControl instrumentControl)
            {
                if (IsOnline)
                {
                    instrumentControl.HideUnselectedInstrument();
                }
            }
        }

        /// <summary>
        /// Force close
        /// </summary>
        public void ForceClose()
        {
            // Detaches the closing prompt so the window closes without asking to save.
            this.Closing -= Window_Closing;
            Close();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // SaveChanges returns true only when the user picks Cancel, which keeps the window
            // open.
            e.Cancel = SaveChanges();  // Any time user canceled set cancel property
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // Runs after the window is shown, so dialogs from LoadFromFile appear over a visible
            // window. The title starts as "Untitled - Deployment Wizard", and a file name given to
            // a constructor is loaded here.
            UpdateTitle(@"Untitled");

            if (this.FileName != null)
            {
                LoadFromFile(FileName);
            }
        }
    }

}
