/*
 * Hosts the main window: it connects an instrument chosen in a discovery dialog, registers that
 * instrument and its configurations in a Unity container, and routes the menu commands to dialogs
 * or driver calls on the current instrument. InitWithInstrument is the hub after a connect, a
 * terminal session or a firmware upgrade. It runs RegisterServices, then UpdateLimitFile, which
 * resolves the limit service just registered, then subscribes to the instrument's status channel
 * on a Retlang fiber and marshals each status onto the UI thread. MyInstrumentState and
 * IsOnlineMode gate the CanExecute handlers, so instrument commands stay off until init succeeds
 * and many stay off while online measuring runs. Persistent options live in application settings,
 * which are saved on close or before a Store install, and software and firmware update checks run
 * either quietly in the background or on demand with dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Windows.Services.Store;
using Common.Logging;
using DesktopBridge;
using Calsatra.SeaConfig.Core.ViewModel;
using Calsatra.SeaConfig.Core.Model;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.StndApp.Properties;
using Retlang.Fibers;
using Calsatra.SeaConfig.Core.Service;
using Calsatra.SeaConfig.ViewControls;
using Unity;
using MessageBox = System.Windows.MessageBox;
using ProgressBar = System.Windows.Controls.ProgressBar;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Validator;
using Calsatra.Driver.AD2CP.SEC;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core;
using Calsatra.Windows.Common;
using Calsatra.Core.Common;
using System.Windows.Media;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using Key = System.Windows.Input.Key;
using Calsatra.SeaConfig.Core.VirtualModel;

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Connection state read by the CanExecute handlers. None is the enum default and is also set
    /// at the start of InitWithInstrument. Connected is set when init finishes or a status event
    /// reports a live link. Disconnected comes from disconnect status events, from the Disconnect
    /// menu and from a firmware upgrade after which the driver is no longer connected.
    /// </summary>
    public enum MyInstrumentState
    {
        None,
        Connected,
        Disconnected
    }

    //Interaction logic for MainWindow.xaml
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// The instrument currently in use. RegisterServices assigns it, and the Disconnect menu, a
        /// confirmed deployment and the Connect menu (before a new init) set it back to null. Many
        /// handlers use it without a null check, and their CanExecute handlers require
        /// MyInstrumentState to be Connected before they can run.
        /// </summary>
        private Calsatra.Driver.AD2CP.Instrument.IInstrument instrument = null;

        /// <summary>
        /// Single logger for the window; update checks, init, downloads and support-file failures
        /// all write here, so the log is the main trace of what went wrong when a dialog only shows
        /// a short message.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// Thread fiber started in the constructor and disposed in MainWindow_OnClosing.
        /// Status-channel callbacks run on its thread, which is why the subscription in
        /// InitWithInstrument hops to the Dispatcher before it touches view models or shows
        /// dialogs.
        /// </summary>
        private IFiber fiber = new ThreadFiber();
        /// <summary>
        /// Holds the per-instrument services. The constructor makes it the backing store of the
        /// global service locator, so UpdateLimitFile can resolve the IDeployLimitService that
        /// RegisterServices placed here; registering again replaces the earlier instance for that
        /// type.
        /// </summary>
        IUnityContainer container = new UnityContainer();

        /// <summary>
        /// Built fresh by RegisterServices for each new instrument and null until then.
        /// InitWithInstrument clones its deployment config for the online view, OpenPlanningWindow
        /// passes its Ad2cpConfiguration to the wizard, and the Licenses menu writes the instrument
        /// licences back into it.
        /// </summary>
        private IConfigurations _configurations = null;
        /// <summary>
        /// Created and filled from the limits file in mainWindow_Loaded. It is handed to the limit
        /// service in RegisterServices and to the planning wizard, so both see the same rule set;
        /// before Loaded has run it is still null.
        /// </summary>
        private Calsatra.Driver.AD2CP.Validator.RuleManager ruleManager = null;

        /// <summary>
        /// Exposed to bindings through DeployementConfigurationViewModels; replacing the whole
        /// collection through that property raises a change notification, while adding or removing
        /// items relies on the collection's own notifications.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<BaseViewModel> deployementConfigurationViewModels =
              new System.Collections.ObjectModel.ObservableCollection<BaseViewModel>();

        private MyInstrumentState myInstrumentState;
        /// <summary>
        /// Each assignment raises PropertyChanged, even when the value is unchanged, so bound UI
        /// refreshes every time a status event or menu action sets the state again.
        /// </summary>
        public MyInstrumentState MyInstrumentState
        {
            get { return myInstrumentState; }
            set
            {
                myInstrumentState = value;
                OnPropertyChanged("MyInstrumentState");
            }
        }

        private bool isVirtualInstrument = false;
        /// <summary>
        /// True when the connected instrument is a VirtualInstrument; InitWithInstrument sets it
        /// after the limits update succeeds, so a failed init leaves the value from the previous
        /// instrument.
        /// </summary>
        public bool IsVirtualInstrument
        {
            get { return isVirtualInstrument; }
            set
            {
                isVirtualInstrument = value;
                OnPropertyChanged("IsVirtualInstrument");
            }
        }

        private bool onlineMode = false;

        /// <summary>
        /// Set true only at the very end of a successful StartOnline, and cleared by Stop online
        /// and on close. Many CanExecute handlers refuse instrument commands while it is true, and
        /// closing the window asks for confirmation first.
        /// </summary>
        public bool IsOnlineMode
        {
            get { return onlineMode; }
            set
            {
                onlineMode = value;
                OnPropertyChanged("IsOnlineMode");
            }
        }

        /// <summary>
        /// Subscription to the instrument status channel. InitWithInstrument disposes the previous
        /// one before subscribing again, so events from an earlier instrument or an earlier init
        /// stop arriving and only one handler updates the view model.
        /// </summary>
        private IDisposable instrumentStatusSubscriber = null;
        private InstrumentInfoViewModel instrumentInfoViewModel = null;

        /// <summary>
        /// Replaced with a new InstrumentInfoViewModel after each operation that changes instrument
        /// details (init, format, erase, nickname, pressure offset). Replacing the object rather
        /// than updating it is how the displayed details refresh through the change notification.
        /// </summary>
        public InstrumentInfoViewModel InstrumentInfoViewModel
        {
            get { return instrumentInfoViewModel; }
            set
            {
                instrumentInfoViewModel = value;
                OnPropertyChanged("InstrumentInfoViewModel");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<
            Calsatra.SeaConfig.Core.ViewModel.BaseViewModel> DeployementConfigurationViewModels
        {
            get { return deployementConfigurationViewModels; }
            set
            {
                deployementConfigurationViewModels = value;
                OnPropertyChanged("DeployementConfigurationViewModels");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name. The string must match the bound property name
        /// exactly, since nothing checks it; a typo silently stops that binding from updating.
        /// </summary>
        protected void OnPropertyChanged( string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private bool isBusy;
        /// <summary>
        /// Bound busy flag: true while the limits rule file loads in mainWindow_Loaded, and reset
        /// either by that load's continuation or by its failure path.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }
        
        /// Public Members
        public string StoreStatus
        {
            // Backed by application settings rather than a field, so the value survives restarts
            // once Settings.Default.Save runs. The setter logs only real changes but always raises
            // PropertyChanged; CheckStoreForUpdates writes "updateAvailable" or "upToDate" here.
            get => Calsatra.SeaConfig.StndApp.Properties.Settings.Default.StoreStatus;
            set
            {
                if (Calsatra.SeaConfig.StndApp.Properties.Settings.Default.StoreStatus != value)
                {
                    log.Info("Set StoreStatus from " + Properties.Settings.Default.StoreStatus + " to " + value);
                }
                Calsatra.SeaConfig.StndApp.Properties.Settings.Default.StoreStatus = value;
                OnPropertyChanged("StoreStatus");
            }
        }

        /// <summary>
        /// Settings-backed flag that is true while a silent Store download runs; while it is set,
        /// MenuItem_AppOnStore_OnClick shows a message instead of opening the Store page.
        /// </summary>
        public bool IsDownloading
        {
            get => Calsatra.SeaConfig.StndApp.Properties.Settings.Default.IsDownloading;
            set
            {
                Calsatra.SeaConfig.StndApp.Properties.Settings.Default.IsDownloading = value;
                OnPropertyChanged("IsDownloading");
            }
        }

        /// <summary>
        /// Read-only setting that decides in CheckForUpdatesSWAsync whether software updates come
        /// from the update-file server or from the Store.
        /// </summary>
        public bool IsStandAloneInstallation
        {
            get => Calsatra.SeaConfig.StndApp.Properties.Settings.Default.IsStandAloneInstallation;
        }

        /// <summary>
        /// Settings-backed. When true, the constructor schedules a background software check, the
        /// auto menu item triggers one, and MenuItem_Connect_OnClick runs a background firmware
        /// check after each connect.
        /// </summary>
        public bool AutoCheckForUpdates
        {
            get => Calsatra.SeaConfig.StndApp.Properties.Settings.Default.CheckForUpdates;
            set
            {
                Calsatra.SeaConfig.StndApp.Properties.Settings.Default.CheckForUpdates = value;
                OnPropertyChanged("AutoCheckForUpdates");
            }
        }

        /// <summary>
        /// Settings-backed. It is copied into App.CoreContext at init and at online start, and when
        /// true CheckRecordDataOption gives each plan a generated file name and appends matching
        /// SETPLAN commands.
        /// </summary>
        public bool RecordData
        {
            get => Calsatra.SeaConfig.StndApp.Properties.Settings.Default.RecordData;
            set
            {
                Calsatra.SeaConfig.StndApp.Properties.Settings.Default.RecordData = value;
                OnPropertyChanged("RecordData");
            }
        }

        /// <summary>
        /// Besides storing the setting, this keeps the FileRecording label of the info view model
        /// in step ("ON" or "OFF"). Before any instrument is initialized the view model is null and
        /// only the setting changes; InitWithInstrument sets the label itself.
        /// </summary>
        public bool RecordOnlineData
        {
            get => Calsatra.SeaConfig.StndApp.Properties.Settings.Default.RecordOnlineData;
            set
            {
                Calsatra.SeaConfig.StndApp.Properties.Settings.Default.RecordOnlineData = value;
                OnPropertyChanged("RecordOnlineData");
                if (InstrumentInfoViewModel != null)
                {
                    InstrumentInfoViewModel.FileRecording = RecordOnlineData ? "ON" : "OFF";
                }
            }
        }

        /// <summary>
        /// Turning this on also forces RecordData on, which is why the RecordData menu is disabled
        /// while it is set. Turning it off leaves RecordData as it was, so recording stays on after
        /// a calibration run until the user clears it.
        /// </summary>
        public bool EchoSounderCalibrationData
        {
            get => Calsatra.SeaConfig.StndApp.Properties.Settings.Default.EchoSounderCalibrationData;
            set
            {
                Calsatra.SeaConfig.StndApp.Properties.Settings.Default.EchoSounderCalibrationData = value;
                if (value)
                {
                    RecordData = true;
                    OnPropertyChanged("RecordData");
                }

                OnPropertyChanged("EchoSounderCalibrationData");
            }
        }

        public bool FactoryMode
        {
            // Read straight from the core context with no setter; it changes only when the core
            // context does, for example after preferences rebuild it.
            get => App.CoreContext.FactoryMode;
        }

        /// Theme
        private void ChangeMetroTheme(Xceed.Wpf.Themes.Metro.MetroThemeResourceDictionaryBase metroThemeResourceDictionary)
        {
            // Sets the accent to royal blue, copies the toolkit licence key into the theme only
            // when one is set, and merges the theme into this window's resources. A null theme
            // leaves the resources untouched, and each call adds another merged dictionary rather
            // than replacing an earlier one.
            if (metroThemeResourceDictionary != null)
            {
                metroThemeResourceDictionary.AccentBrush = Brushes.RoyalBlue;

                if (metroThemeResourceDictionary != null)
                {
                    if (!string.IsNullOrEmpty(Xceed.Wpf.Toolkit.Licenser.LicenseKey))
                    {
                        metroThemeResourceDictionary.LicenseKey = Xceed.Wpf.Toolkit.Licenser.LicenseKey;
                    }

                    Resources.MergedDictionaries.Add(metroThemeResourceDictionary);
                }
            }
        }

        /// <summary>
        /// Same as ChangeMetroTheme without the accent change: the theme gets the toolkit licence
        /// key when one is set and is appended to the window's merged dictionaries, so later themes
        /// take precedence over earlier ones for the same keys.
        /// </summary>
        private void ChangeTheme(Xceed.Wpf.Themes.ThemeResourceDictionary theme)
        {
            if (theme != null)
            {
                if (!string.IsNullOrEmpty(Xceed.Wpf.Toolkit.Licenser.LicenseKey))
                {
                    theme.LicenseKey = Xceed.Wpf.Toolkit.Licenser.LicenseKey;
                }

                Resources.MergedDictionaries.Add(theme);
            }
        }
        #region File menu

        /// <summary>
        /// Entry point for software update checks. runInBackground true, the default used at
        /// startup and by the auto menu item, stays quiet unless something new is found; false
        /// comes from the menu item and reports each outcome. Stand-alone installs ask the
        /// update-file server, other installs ask the Store.
        /// </summary>
        private async Task CheckForUpdatesSWAsync(bool runInBackground = true) 
        {
            log.Info($"CHECKING FOR NEW SOFTWARE (runInBackground is {runInBackground}, IsStandAloneInstallation is {Properties.Settings.Default.IsStandAloneInstallation})");
            if (Calsatra.SeaConfig.StndApp.Properties.Settings.Default.IsStandAloneInstallation)
            {
                CheckCalsatraForUpdates(runInBackground);
            }
            else
            {
                await CheckStoreForUpdates(runInBackground);
            }
        }

        /// <summary>
        /// Synchronous check against the update-file server using this assembly's version. A null
        /// updateInfo ends silently. A null URL means nothing newer to fetch: silent in background
        /// mode, but on demand updateInfo is still shown and OK does nothing further. With a URL,
        /// OK downloads into SoftwarePath through Download.
        /// </summary>
        private void CheckCalsatraForUpdates(bool runInBackground = true)
        {
            try
            {
                var updateChecker = new UpdateChecker("https://www.vendor.example/lib/update-1/update-file");
                string version = AssemblyInfo.Version.ToString();
                var updateInfo = updateChecker.CheckForUpdates(version, "Deployment", "Signature Deployment");
                if (updateInfo != null)
                {
                    string url = updateChecker.GetUrl();
                    if(url == null && runInBackground)
                    {
                        return; // User has requested to be notified in background but theres no newer version
                    }
                    if (url != null)
                    {
                        updateInfo += "\r\n\r\nPress OK to download.";
                        updateInfo += "\r\n\r\nThe file will be stored in\r\n" + App.CoreContext.SoftwarePath;
                    }

                    if (MessageBox.Show(updateInfo, "Check for updates", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                    {
                        if (url != null)
                        {
                            // The server link ends in "/at_download/file"; removing it lets
                            // GetFileName take the real file name, so a link ending in
                            // "/tool.zip/at_download/file" is saved as tool.zip inside
                            // SoftwarePath.
                            string lastChrs = url.Replace("/at_download/file", "");
                            string filename = System.IO.Path.GetFileName(lastChrs);
                            string filepath = System.IO.Path.Combine(App.CoreContext.SoftwarePath, filename);
                            Download(url, filepath, "Software download");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, whether network, parsing or the download start, is logged with the
                // full exception; only a user-started check also shows a message box.
                log.Error($"Unable to check for updates: {ex}");
                if (!runInBackground)
                {
                    MessageBox.Show("Something unexpected happend when checking for updates.\r\nThe error has been logged.\r\n\r\nIt might be that our network just has a bad day and it goes better if you try again later.\r\n\r\n" + ex.Message, " ", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }

        }

        /// <summary>
        /// Store update path. It returns before touching StoreContext unless the process runs as a
        /// packaged app, and all later failures are caught below, logged and shown only when the
        /// user asked for the check.
        /// </summary>
        private async Task CheckStoreForUpdates(bool runInBackground = true)
        {
            if (!new DesktopBridge.Helpers().IsRunningAsUwp())
            {
                log.Info("App is not UWP. Skipping update check.");
                return; //Only check for updates if the app is installed as uwp-app (e.g. from store)
            }

            StoreContext context = null;

            try
            {
                context = StoreContext.GetDefault();

                // A desktop app must give StoreContext an owner window through the
                // IInitializeWithWindow COM interface before calls that can show Store UI; the
                // handle is the current process's main window.
                IInitializeWithWindow initializeWithWindow = (IInitializeWithWindow)(object)context;
                IntPtr windowHandle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                initializeWithWindow.Initialize(windowHandle);
                
                IReadOnlyList<StorePackageUpdate> updates;
                // Background mode only queries. On demand the query runs under a wait cursor and
                // the user is told at once whether an update exists, before the shared download
                // logic below runs.
                if (runInBackground)
                {
                    updates = await context.GetAppAndOptionalStorePackageUpdatesAsync();
                }
                else
                {
                    using (var _ = new WaitCursor())
                    {
                        updates = await context.GetAppAndOptionalStorePackageUpdatesAsync();
                        if (updates.Count > 0)
                        {
                            MessageBox.Show("New Signature Deployment is available!\r\nDownload will continue in the background.", " ", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            MessageBox.Show("You're up to date!", "Check for updates", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }
                }

                log.Info($"{updates.Count} update(s) found in MS Store:");
                // With updates found, the status is recorded and, if the Store allows silent
                // downloads, the packages download with IsDownloading true for the duration. Only
                // Completed leads to the install prompt; the listed blocking states show a generic
                // message, and any other state is only logged.
                if (updates.Count > 0)
                {
                    StoreStatus = "updateAvailable";
                    if (context.CanSilentlyDownloadStorePackageUpdates)
                    {
                        IsDownloading = true;
                        var result = await context.TrySilentDownloadStorePackageUpdatesAsync(updates);
                        IsDownloading = false;
                        log.Info($"Download result: {result.OverallState}");
                        switch (result.OverallState)
                        {
                            case StorePackageUpdateState.Completed:
                                // DefaultDesktopOnly shows the prompt on the default desktop even
                                // if this window is not in front. OK goes to InstallUpdate, whose
                                // install can end the process; Cancel is only logged and the
                                // downloaded update is left for later.
                                if (MessageBox.Show("New Signature Deployment is available!\r\nIs now a good time to install?\r\n\r\nThe program will close when the update is completed and must then be restarted.", " ", MessageBoxButton.OKCancel, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.OK)
                                {
                                    await InstallUpdate(updates, context);
                                }
                                else
                                {
                                    log.Info("User declined update.");
                                }
                                break;
                            case StorePackageUpdateState.ErrorLowBattery:
                            case StorePackageUpdateState.ErrorWiFiRecommended:
                            case StorePackageUpdateState.ErrorWiFiRequired:
                            case StorePackageUpdateState.Pending:
                            case StorePackageUpdateState.Canceled:
                                MessageBox.Show("Something prevented the download. Please try again later or go to Microsoft Store and update manually.", " ", MessageBoxButton.OK, MessageBoxImage.Information);
                                break;
                        }
                    }
                    else
                    {
                        // Reached when the Store refuses silent downloads; nothing is shown to the
                        // user, and StoreStatus stays "updateAvailable" from above.
                        log.Info($"Can't download update: CanSilentlyDownloadStorePackageUpdates is ${context.CanSilentlyDownloadStorePackageUpdates}");
                    }
                }
                else
                {
                    StoreStatus = "upToDate";
                }
            }
            catch (Exception ex)
            {
                log.Error($"Unable to check for updates: {ex}");
                if (!runInBackground)
                {
                    MessageBox.Show("Something unexpected happend when checking for updates.\r\nThe error has been logged.\r\n\r\nIt might be that Microsoft Store just has a bad day and it goes better if you try again later.\r\n\r\n" + ex.Message, " ", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            finally
            {
                context = null;
            }
        }

        /// <summary>
        /// COM view of the StoreContext used to attach an owner window handle; CheckStoreForUpdates
        /// casts the context object to it.
        /// </summary>
        [ComImport]
        [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IInitializeWithWindow
        {
            void Initialize(IntPtr hwnd);
        }

        /// <summary>
        /// Saves settings and writes the serialized copy to WpfSettingsFilePath before installing,
        /// because a completed install can end the process. Canceled, OtherError and low-battery
        /// results show a message; any other state, including success if the process survives, is
        /// only logged.
        /// </summary>
        private async Task InstallUpdate(IReadOnlyList<StorePackageUpdate> updates, StoreContext context)
        {
            Settings.Default.Save(); //StoreContext wants to close the app, so save settings first
            SerializedSettings.GetFromWpfSettings(App.CoreContext.WpfSettingsFilePath);

            var result = await context.TrySilentDownloadAndInstallStorePackageUpdatesAsync(updates);
            log.Info($"Install result: {result.OverallState}");
            switch (result.OverallState)
            {
                case StorePackageUpdateState.Canceled:
                case StorePackageUpdateState.OtherError:
                case StorePackageUpdateState.ErrorLowBattery:
                    MessageBox.Show("Something prevented the update. Please try again later or go to Microsoft Store and update manually.", " ", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Firmware check for the connected instrument: it sends the instrument type, the board
        /// firmware version and the hardware firmware major and minor numbers to the update server.
        /// auto true suppresses the dialog when no URL comes back, which is how the post-connect
        /// check stays quiet.
        /// </summary>
        private void CheckForUpdatesFW(bool auto=false)
        {
            var updateChecker = new UpdateChecker("https://www.vendor.example/lib/update-1/update-file");

            // Returns before any server call when no instrument is set; the menu's CanExecute also
            // requires one, but this guards direct calls.
            if (instrument == null)
                return;

            //Check for new firmware
            InstrumentType instrumentType = InstrumentId.GetType(instrument.Configuration.BBPInfo.Id.InstrumentName);
            var updateInfo = updateChecker.CheckForUpdates(
                instrumentType.ToString(),
                instrument.Configuration.BoardInfo.FwVersion,
                instrument.Configuration.BBPInfo.Hardware.FWVersion.ToString(),
                instrument.Configuration.BBPInfo.Hardware.FWVersionMinor.ToString());

            if (updateInfo != null)
            {
                string url = updateChecker.GetUrl();
                if (url == null && auto)
                    return; // User has requested to be notified in background but theres no newer version
                if (url != null)
                {
                    // A mailto URL means the firmware is obtained by request: the driver's
                    // hardware string is escaped and appended to the URL, and OK opens the default
                    // mail client with it instead of downloading.
                    if (url.Contains("mailto:"))
                    {
                        string hwStr = instrument.GetBaseDriver<IBBPDriver>().Cmd.GetHwStr();
                        url += Uri.EscapeDataString("\r\n" + hwStr);
                        updateInfo += "\r\n\r\nPress OK to email a request.";
                    }
                    else
                    {
                        updateInfo += "\r\n\r\nPress OK to download.";
                    }
                }

                if (MessageBox.Show(updateInfo, "Check for updates", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    if (url != null)
                    {
                        if (url.Contains("mailto:"))
                        {
                            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                        }
                        else
                        {
                            // Same suffix stripping as the software download plus a forced .ad2
                            // extension: a link ending in "/fw123/at_download/file" is saved as
                            // fw123.ad2, while "fw123.ad2" keeps its name.
                            string lastChrs = url.Replace("/at_download/file", "");
                            string filename = System.IO.Path.GetFileName(lastChrs);
                            if (!filename.EndsWith(".ad2"))
                                filename += ".ad2";
                            string filepath = App.CoreContext.FirmwarePath + "\\" + filename;
                            Download(url, filepath, "Firmware download");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Downloads url to pathName while a modal ProgressWindow is shown. WebClient raises its
        /// events through the UI thread's synchronization context, so the handlers may touch the
        /// window directly; the completion handler closes it, which ends ShowDialog. Cancelled or
        /// failed downloads delete the partial file, and success opens the containing folder.
        /// </summary>
        private void Download(string url, string pathName, string progressTitle)
        {
            var progressWnd = new ProgressWindow
            {
                Owner = this,
                Title = progressTitle
            };

            // ServicePointManager is process-wide, so this TLS choice also applies to later
            // WebClient and HttpWebRequest calls elsewhere in the app, not just this download.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            WebClient myWebClient = new WebClient();
            myWebClient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler((sender, e) =>
            {
                if (e.Cancelled)
                {
                    System.Windows.MessageBox.Show("Download cancelled!", progressTitle);
                    System.IO.File.Delete(pathName);
                }
                else if (e.Error != null)
                {
                    log.Error($"Download failed: {e.Error}");
                    System.Windows.MessageBox.Show("Download failed!" + "\r\n\r\n" + e.Error.Message, progressTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    if (System.IO.File.Exists(pathName))
                        System.IO.File.Delete(pathName);
                }
                else
                {
                    System.Windows.MessageBox.Show("Download completed!", progressTitle);
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(System.IO.Path.GetDirectoryName(pathName)) { UseShellExecute = true });
                }
                progressWnd.Close();
            });

            // The wait cursor set below stays until the first progress event clears it, so it
            // covers only the connect phase before bytes arrive.
            myWebClient.DownloadProgressChanged += (sender, e) =>
            {
                System.Windows.Input.Mouse.OverrideCursor = null;
                progressWnd.Update(
                    e.ProgressPercentage,
                    "Downloading...");

            };
            System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            // The transfer starts before the dialog opens; ShowDialog then blocks this method
            // until the completion handler closes the window.
            myWebClient.DownloadFileAsync(new Uri(url), pathName);

            progressWnd.SetDescription(LocalizationHelper.GetValue("ConnectingPleaseWaitMayTakeSeveralMinutes"));
            progressWnd.ShowDialog();
        }

        /// <summary>
        /// Firmware download for a chosen instrument name without needing a connection. Fixed
        /// version strings are sent in place of an instrument's own, and any returned URL is
        /// offered for download into FirmwarePath with the same naming as CheckForUpdatesFW.
        /// </summary>
        private void DownloadFW(string instrumentName)
        {
            var updateChecker = new UpdateChecker("https://www.vendor.example/lib/update-1/update-file");

            //Check for new firmware
            var updateInfo = updateChecker.CheckForUpdates(
                instrumentName,
                "0.0.0",
                "2.0",
                "0");

            if (updateInfo != null)
            {
                string url = updateChecker.GetUrl();
                // No URL means nothing to download; unlike the other checks, updateInfo is not
                // shown to the user in this case.
                if (url == null)
                {
                    return;
                }

                string lastChrs = url.Replace("/at_download/file", "");
                string filename = System.IO.Path.GetFileName(lastChrs);
                if (!filename.EndsWith(".ad2"))
                    filename += ".ad2";
                string filepath = App.CoreContext.FirmwarePath + "\\" + filename;

                if (MessageBox.Show("The most recent firmware for " + instrumentName + " is:" + "\r\n" + filename + "\r\n" + "\r\n" + "Press OK to download." +
                    "\r\n\r\nThe file will be stored in\r\n" + App.CoreContext.FirmwarePath, "Firmware download", MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.OK)
                {
                    Download(url, filepath, "Firmware download");
                }
            }
        }
        #endregion

        #region Status bar

        /// <summary>
        /// Keeps the custom title bar in step with the window state: maximized gets an 8-unit
        /// border and shows Restore, any other state has no border and shows Maximize.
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

        #region CommandBindings

        /// <summary>
        /// Always true, so the caption commands bound to it are never disabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Minimize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_Executed_Maximize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_Executed_Restore(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }
        #endregion
        /// <summary>
        /// Order matters here: the service locator must point at the container and the deploy file
        /// service must be registered before any dialog resolves them, and the fiber must be
        /// running before InitWithInstrument subscribes to status events. DataContext is the window
        /// itself, so bindings read the properties above.
        /// </summary>
        public MainWindow()
        {
            MultiplatformDllLoader.Enable = false;
            InitializeComponent();
            StateChanged += new EventHandler(MainWindowStateChangeRaised);

            SetValue(ToolTipBehavior.ToolTipEnabledProperty, App.CoreContext.EnableTooltips);
            DataContext = this;
            fiber.Start();
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => new Unity.ServiceLocation.UnityServiceLocator(container));
            container.RegisterInstance<IDeployFileService>(new DeployFileService(App.CoreContext));
            // Recent-file menus pass the chosen path to planning, deployment and online start,
            // unlike the menu items that pass null and let the loader prompt for a file.
            RecentFileListPlanning.MenuClick += (s, e) =>
            {
                OpenPlanningWindow(e.Filepath);
            };
            RecentFileListDeployment.MenuClick += (s, e) =>
            {
                StartDeployment(e.Filepath);
            };
            RecentFileListOnline.MenuClick += (s, e) =>
            {
                StartOnline(e.Filepath);
            };

            CheckForUpdates();
        }

        /// <summary>
        /// Defers the background software check to ContextIdle priority, so it runs after pending
        /// layout, render and load work; with AutoCheckForUpdates off nothing is queued.
        /// </summary>
        private void CheckForUpdates()
        {
            if(AutoCheckForUpdates)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(async () =>
                {
                    await CheckForUpdatesSWAsync();
                }));
        }

        /// <summary>
        /// Refreshes the limits file through IDeployLimitService and returns false if that fails;
        /// instruments on internal test firmware skip it and count as success. The method blocks in
        /// a modal ProgressWindow until the task's continuation closes it, and success is written
        /// before that close, so the value returned after ShowDialog is final.
        /// </summary>
        private bool UpdateLimitFile()
        {
            if (instrument.HasInternalTestFirmware())
            {
                return true;
            }

            bool success = true;

            var progressWnd = new ProgressWindow
            {
                Owner = this,
                Title = "Signature Deployment"
            };

            // Resolved from the container, so RegisterServices must have run for this instrument
            // first. Progress values are rounded to two decimals, e.g. 37.4567 is shown as 37.46.
            CommonServiceLocator.ServiceLocator.Current
                .GetInstance<IDeployLimitService>()
                .UpdateLimitsFileAsync(CancellationToken.None, 
                                            new Progress<double>
                                                (
                                                    v => 
                                                            progressWnd.Update(Math.Round(v, 2),
                                                                                "Updating limits file")
                                                ))            
                .ContinueWith(t => {
                    // Runs on a pool thread. An InstrumentArgumentException naming SETDEFAULT,ALL
                    // or SETDEFAULT,CONFIG gets a Yes/No offer to reset and save the instrument's
                    // CONFIG settings; other faults just show the inner message. Either way the
                    // init fails, so the reset only helps on a later reconnect.
                    if(t.IsFaulted) {
                        var title = "Unable to retrieve information from the instrument to update the limits file.";
                        if(t.Exception.InnerException is InstrumentArgumentException && (t.Exception.InnerException.Message.Contains("SETDEFAULT,ALL") || t.Exception.InnerException.Message.Contains("SETDEFAULT,CONFIG"))) {
                            var result = MessageBox.Show(title + Environment.NewLine + t.Exception.InnerException.Message + Environment.NewLine + "Do you want set default configuration and try reconnecting?" + Environment.NewLine,
                                                                                                                "Signature Deployment", 
                                                                                                                    MessageBoxButton.YesNo, 
                                                                                                                        MessageBoxImage.Exclamation);
                            if(result == MessageBoxResult.Yes) {
                                if(this.instrument != null) {
                                    this.instrument.GetBaseDriver<IBBPDriver>().Cmd.SetDefault(SettingType.CONFIG);
                                    this.instrument.GetBaseDriver<IBBPDriver>().Cmd.Save(SettingType.CONFIG);
                                }
                            }
                        } else {
                            MessageBox.Show(title + Environment.NewLine + t.Exception.InnerException.Message,
                                "Signature Deployment",
                                    MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);
                        }
                        success = false;
                    }

                // Outside the fault check, so the dialog closes on success too; Invoke waits until
                // the UI thread, pumping messages inside ShowDialog, runs the close.
                this.Dispatcher.Invoke(()=> { 
                    progressWnd.Close();
                });
            });

            progressWnd.ShowDialog();

            return success;
        }

        /// <summary>
        /// Brings a newly connected instrument into use. Steps in order: optional recorder format,
        /// RegisterServices, SetContextBy, UpdateLimitFile, copying recording options into the core
        /// context, a fresh info view model, the online view init and the status subscription. A
        /// failing step disconnects the instrument and returns false, and this.instrument may still
        /// point at it.
        /// </summary>
        private bool InitWithInstrument(IInstrument instrument)
        {
            // After a firmware change that needs it, the user must agree to format; declining
            // disconnects and aborts before anything is registered. Format and SaveDefaults run
            // synchronously on the UI thread behind a wait cursor.
            if (instrument.FormatRequired())
            {
                if (MessageBox.Show(this, "The instrument firmware has been upgraded.\r\n\r\nThis requires the SD card to be formatted.\r\n\r\nThe format process may take a few minutes\r\ndepending on the size of the recorder\r\n\r\nClick OK to start formatting.",
                    "Format recorder",
                    MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) != MessageBoxResult.OK)
                {
                    instrument.Disconnect();
                    // user do not want do init with instrument, so we done
                    return false;
                }

                Mouse.OverrideCursor = Cursors.Wait;
                instrument.FormatRecorder(true);                
                instrument.SaveDefaults();                
                Mouse.OverrideCursor = null;

                InstrumentInfoViewModel = new InstrumentInfoViewModel(instrument);

                MessageBox.Show("Recorder format completed.", "Format recorder", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
            }

            try
            {
                RegisterServices(instrument);
            }
            catch( ArgumentException )
            {
                MessageBox.Show("The instrument type is not supported.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                instrument.Disconnect();
                return false;
            }
            catch (Exception ex)
            {
                var error = $"{ex.Message}\r\n{instrument.GetBaseDriver<IBBPDriver>().Cmd.GetError()}";
                log.Error(error);
                MessageBox.Show(error,
                    "Signature Deployment",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                instrument.Disconnect();
                return false;
            }

            MyInstrumentState = MyInstrumentState.None;

            App.CoreContext.SetContextBy(instrument);

            if (!UpdateLimitFile())
            {
                instrument.Disconnect();

                return false;
            }

            IsVirtualInstrument = instrument is Calsatra.SeaConfig.Core.VirtualModel.VirtualInstrument;

            // Copies the user's recording choices into the core context that the online view
            // receives a few lines below.
            App.CoreContext.RecordData = RecordData;
            App.CoreContext.RecordOnlineData = RecordOnlineData;
            App.CoreContext.EchoSounderCalibrationData = EchoSounderCalibrationData;

            InstrumentInfoViewModel = new InstrumentInfoViewModel(instrument);

            // The online view works on the result of Clone rather than the registered config
            // object, and needs _configurations, which RegisterServices has just built.
            onlineDataMainView.Init(instrument, _configurations.AdvancedDeployConfig.DeploymentConfig.Clone(), App.CoreContext);
            InstrumentInfoViewModel.FileRecording = RecordOnlineData ? "ON" : "OFF";

            // Used to track changes of the instrument state: measuring, idle, 
            //                                                not connected, unable to connect, etc
            if (instrumentStatusSubscriber != null)
            {
                instrumentStatusSubscriber.Dispose();
                instrumentStatusSubscriber = null;
            }
            // Status events arrive on the fiber thread and are marshalled with Dispatcher.Invoke.
            // The Sender check drops events from any instrument other than the one captured here.
            // Flags are tested in order, so a status carrying both Disconnected and Measuring
            // counts as disconnected; only that first case shows a message box.
            instrumentStatusSubscriber = instrument.StatusChannel.Subscribe(fiber, (StatusEventArgs statusArgs) =>
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    if (statusArgs.Sender == instrument)
                    {
                        if (statusArgs.Status.HasFlag(InstrumentStatus.Disconnected))
                        {
                            instrumentInfoViewModel.Connected = false;
                            instrumentInfoViewModel.State = "Disconnected";

                            MyInstrumentState = MyInstrumentState.Disconnected;
                            MessageBox.Show(
                                "Instrument is disconnected.",
                                "Signature Deployment",
                                MessageBoxButton.OK,
                                MessageBoxImage.Exclamation);
                        }
                        else if (statusArgs.Status.HasFlag(InstrumentStatus.Measuring))
                        {
                            // Online mode is on
                            instrumentInfoViewModel.State = "Online measuring";
                            instrumentInfoViewModel.Connected = true;
                        }
                        else if (statusArgs.Status.HasFlag(InstrumentStatus.DisconnectedByServer) ||
                            statusArgs.Status == InstrumentStatus.Reset)
                        {
                            // Offline mode or connection is down.
                            instrumentInfoViewModel.State = "Disconnected";
                            instrumentInfoViewModel.Connected = false;
                            MyInstrumentState = MyInstrumentState.Disconnected;
                        }
                        else
                        {
                            // Is connected
                            instrumentInfoViewModel.State = "Connected";
                            instrumentInfoViewModel.Connected = true;
                            MyInstrumentState = MyInstrumentState.Connected;
                        }
                    }
                }));
            });
            // Status callbacks need the UI thread, which is busy here, so any status that arrived
            // during init is applied after this assignment and can override it.
            MyInstrumentState = MyInstrumentState.Connected;

            log.Debug("Instrument init done.");

            return true;
        }

        /// <summary>
        /// Makes instrument the current one and registers it and its derived services in the
        /// container. Registering the same instrument again returns at once and keeps the existing
        /// configurations and services; a different previous instrument is disconnected first.
        /// GetDefaultConfig is called separately for each consumer.
        /// </summary>
        private void RegisterServices(IInstrument instrument)
        {
            if (this.instrument != null)
            {
                if (this.instrument == instrument)
                    return;                                    

                this.instrument.Disconnect();
                this.instrument = null;
            }
            this.instrument = instrument;

            container.RegisterInstance(typeof(IInstrument), instrument);
            _configurations = new Configurations
            {
                Ad2cpConfiguration = instrument.Configuration,
                DefaultDeployConfig = instrument.GetDefaultConfig()
            };
            var deploymenConfigExtension = new DeploymenConfigExtension();
            InstrumentType instrumentType = InstrumentId.GetType(instrument.Configuration.BBPInfo.Id.InstrumentName);

            deploymenConfigExtension.Init(
                instrument.GetDefaultConfig(),
                instrumentType);
            _configurations.AdvancedDeployConfig = new Calsatra.SeaConfig.Core.AdvancedDeployModel.AdvancedDeployConfig();
            _configurations.AdvancedDeployConfig.DeploymentConfig = instrument.GetDefaultConfig();
            _configurations.AdvancedDeployConfig.DeploymenConfigExtension = deploymenConfigExtension;

            container.RegisterInstance(typeof(IConfigurations), _configurations);
          
            // Both services take App.CoreContext and the instrument; the limit service also gets
            // ruleManager, so it carries whatever rules mainWindow_Loaded loaded.
            container.RegisterInstance(typeof(IDeployLimitService), new DeployLimitService(
                 App.CoreContext, instrument, ruleManager));
            container.RegisterInstance(typeof(IDeployParamConfigService), new DeployParamConfigService(
                App.CoreContext, instrument));
        }

        /// <summary>
        /// Test helper: connects the first discovered virtual instrument with Frequency 500 (First
        /// throws if there is none), sets the first plan's profile interval and the first profile's
        /// averaging interval to 1, makes that the virtual default config and runs the normal init.
        /// </summary>
        private void UseVirtualInstrumentForQuickTest()
        {
            var deviceStats = new VirtualInstrumentDiscovery(App.CoreContext.VirtualConfigFolderPath).Discover();
            IInstrument instrument = deviceStats.First(x=>x.Frequency == 500).Connect();

            DeploymentConfig deploymentConfig = instrument.GetDefaultConfig();
            deploymentConfig.PlanConfig[0].ProfileInterval = 1;
            deploymentConfig.ProfileConfig[0].AverageInterval = 1;
            (instrument as VirtualInstrument).SetDefaultDeployConfiguration(deploymentConfig);
            
            InitWithInstrument(instrument);
        }

        #region File menu

        /// <summary>
        /// Closing while online asks first, and No cancels the close and leaves measurement
        /// running. Otherwise measurement stops, the instrument disconnects, the fiber is disposed,
        /// and the UI culture and all settings are saved and copied to the serialized settings
        /// file.
        /// </summary>
        private void MainWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsOnlineMode)
            {
                if (MessageBox.Show(
                    "The instrument is measuring.\r\n\r\nAre you sure you want to stop?",
                    "Stop measurement",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                onlineDataMainView.Stop();
            }
            IsOnlineMode = false;
            if (instrument != null)
            {
                instrument.Disconnect();
            }
            fiber.Dispose();
            Settings.Default.CultureInfo = WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture.Name;
            Settings.Default.Save();
            SerializedSettings.GetFromWpfSettings(App.CoreContext.WpfSettingsFilePath);
        }

        #endregion

        #region Preferences

        #region Open document folder
        private void MenuItem_OpenDocumentFolder_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(App.CoreContext.UserDataFolderPath) { UseShellExecute = true });
        }

        private void MenuItem_OpenDeploymentDataFolder_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(App.CoreContext.DownloadDataPath) { UseShellExecute = true });
        }

        private void MenuItem_OpenOnlineDataFolder_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(App.CoreContext.OnlineDataPath) { UseShellExecute = true });
        }

        private void MenuItem_OpenDocumentFolder_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Preferences
        /// <summary>
        /// OK in preferences rebuilds the core context with the chosen user data folder and tooltip
        /// flag, then reapplies the tooltip setting to this window; Cancel changes nothing.
        /// </summary>
        private void MenuItem_Preferences_OnClick(object sender, RoutedEventArgs e)
        {
            var preferencesWindow = new PreferencesWindow(App.CoreContext.UserDataFolderPath, App.CoreContext.EnableTooltips)
            {
                Owner = this
            };
            if (preferencesWindow.ShowDialog().GetValueOrDefault())
            {
                App.Current.SetCoreContext(preferencesWindow.UserDataFolder, preferencesWindow.EnableTooltips);
                SetValue(ToolTipBehavior.ToolTipEnabledProperty, App.CoreContext.EnableTooltips);
            }
        }

        private void MenuItem_Preferences_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Exit
        private void MenuItem_Exit_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MenuItem_Exit_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #endregion

        #region Communication

        #region Connect
        /// <summary>
        /// The discovery dialog is modal and leaves its connected instrument, or null. The old
        /// instrument is disconnected and cleared before InitWithInstrument, so RegisterServices
        /// always treats this as a new instrument. Serial settings are stored in App and settings,
        /// and a quiet firmware check runs when auto-check is on.
        /// </summary>
        private void MenuItem_Connect_OnClick(object sender, RoutedEventArgs e)
        {
            var instrumentDiscoveryWindow = new DiscoverInstrumentWindow(App.CoreContext)
            {
                Owner = this
            };
            instrumentDiscoveryWindow.ShowDialog();
            // The terminal font chosen in the discovery dialog is kept even when no instrument was
            // connected.
            Settings.Default.TerminalFont = instrumentDiscoveryWindow.TerminalFont;

            var instrument = instrumentDiscoveryWindow.ConnectedInstrument;

            if (instrument != null)
            {
                using (new WaitCursor())
                {
                    if (this.instrument != null)
                    {
                        this.instrument.Disconnect();
                        this.instrument = null;
                    }
                    InitWithInstrument(instrument);

                    RecentFileListPlanning.IsEnabled = true;
                    RecentFileListDeployment.IsEnabled = true;
                    RecentFileListOnline.IsEnabled = true;

                    // this.instrument is set by RegisterServices inside init, so this block also
                    // runs when a later init step returned false.
                    if (this.instrument != null && this.instrument.IsSerialPort)
                    {
                        App.Current.SerialPort = instrumentDiscoveryWindow.SerialPort;
                        App.Current.BaudRate = instrumentDiscoveryWindow.BaudRate;
                        Settings.Default.SerialPort = instrumentDiscoveryWindow.SerialPort;
                        Settings.Default.BaudRate = instrumentDiscoveryWindow.BaudRate;
                    }

                    if (AutoCheckForUpdates)
                    {
                        CheckForUpdatesFW(true);    
                    }
                }
            }
        }

        private void MenuItem_Connect_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Connect is allowed before any connection and after a disconnect, but not while
            // online measurement runs.
            e.CanExecute = (MyInstrumentState == MyInstrumentState.None ||
                            MyInstrumentState == MyInstrumentState.Disconnected) && !IsOnlineMode;
        }
        #endregion

        #region Disconnect
        /// <summary>
        /// Marks the state Disconnected before disconnecting; the recent-file lists are re-enabled
        /// so planning stays available without an instrument.
        /// </summary>
        private void MenuItem_Disconnect_OnClick(object sender, RoutedEventArgs e)
        {
            MyInstrumentState = MyInstrumentState.Disconnected;
            instrument.Disconnect();
            instrument = null;

            RecentFileListPlanning.IsEnabled = true;
            RecentFileListDeployment.IsEnabled = true;
            RecentFileListOnline.IsEnabled = true;
        }

        private void MenuItem_Disconnect_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MyInstrumentState == MyInstrumentState.Connected && !IsOnlineMode;
        }
        #endregion

        #region Terminal
        /// <summary>
        /// The terminal opens its own connection, so the driver disconnects first. After the
        /// terminal closes, the driver reconnects and a full init runs only when the instrument
        /// reports command mode. Any exception, including from the reconnect, shows a
        /// connection-failed message.
        /// </summary>
        private void MenuItem_Terminal_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                TerminalWindow terminalWindow;
                using (new WaitCursor())
                {
                    instrument.Disconnect();

                    terminalWindow = new TerminalWindow(App.CoreContext)
                    {
                        Owner = this
                    };
                    // Serial instruments reuse their port and baud rate; network instruments
                    // connect by IP on a fixed TCP port, and both use the stored credentials.
                    if (instrument.IsSerialPort)
                    {
                        terminalWindow.Init(
                            instrument.SerialPort,
                            instrument.BaudRate,
                            instrument.Username,
                            instrument.Password);
                    }
                    else
                    {
                        terminalWindow.Init(
                            instrument.IP,
                            9001,
                            instrument.Username,
                            instrument.Password);
                    }
                }

                terminalWindow.ShowDialog();
                Settings.Default.TerminalFont = terminalWindow.TerminalFont;

                using (new WaitCursor())
                {
                    instrument.Connect(false, true);

                    if (instrument.BbpStateEx.Mode == BBPMode.CommandMode)
                    {
                        InitWithInstrument(instrument);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Instrument connection failed.\r\n\r\nDetails: " + ex.Message,
                    "Terminal",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void MenuItem_Terminal_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MyInstrumentState == MyInstrumentState.Connected;
        }
        #endregion

        #region Web browser
        private void MenuItem_WebBrowser_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("http://" + instrument.IP?.ToString()) { UseShellExecute = true });
        }

        private void MenuItem_WebBrowser_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = MyInstrumentState == MyInstrumentState.Connected;
        }
        #endregion

        #endregion

        #region Deployment

        #region Deployment planning

        private void MenuItem_NewDeployment_OnClick(object sender, RoutedEventArgs e)
        {
            OpenPlanningWindow(null);
        }

        private void MenuItem_OpenDeployment_OnClick(object sender, RoutedEventArgs e)
        {
            // Starts in the last folder used, or in the deploy config folder when the stored
            // setting is empty; the chosen folder is remembered for next time.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Multiselect = false,
                Filter = "AD2CP Deployment Files (.deploy)|*.deploy",
                InitialDirectory = Calsatra.SeaConfig.StndApp.Properties.Settings.Default.LastOpenedDeploymentFolder == "" ? App.CoreContext.DeployConfigPath : Calsatra.SeaConfig.StndApp.Properties.Settings.Default.LastOpenedDeploymentFolder,
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Calsatra.SeaConfig.StndApp.Properties.Settings.Default.LastOpenedDeploymentFolder = Path.GetDirectoryName(openFileDialog.FileName);
                OpenPlanningWindow(openFileDialog.FileName);
            }
        }
        private void MenuItem_DeploymentPlanning_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Start deployment
        /// <summary>
        /// Loads a deployment file, prompting when fileName is null, refreshes the instrument's
        /// state and shows the deployment summary. A true dialog result disconnects and drops the
        /// instrument; MyInstrumentState is not changed here.
        /// </summary>
        private void StartDeployment(string fileName)
        {
            try
            {
                AppBasedDeployConfig appDeployConfig = null;

                if (fileName == null)
                {
                    if (!UIService.LoadAppDeployFromDiskDriver(out appDeployConfig, out _))
                    {
                        return;
                    }
                }
                else
                {
                    if (!UIService.LoadAppDeployFromDiskDriver(out appDeployConfig, fileName))
                    {
                        return;
                    }
                }

                   
                instrument.UpdateAdState();
                
                var deploymentWindow = new DeploymentWindow(instrument, App.CoreContext)
                {
                    Owner = this,
                    Title = Path.GetFileNameWithoutExtension(fileName) + " - Deployment Summary"
                };

                deploymentWindow.SetSummary(appDeployConfig);
                var result = deploymentWindow.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    instrument.Disconnect();
                    instrument = null;
                }
            }
            catch (Exception ex)
            {
                // Clears any wait cursor a failing step may have left before reporting the error.
                Mouse.OverrideCursor = null;
                log.Error(ex.Message);
                MessageBox.Show(
                    "Failed to start deployment.\r\n\r\nDetails: " + ex.Message,
                    "Start deployment",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void MenuItem_StartDeployment_OnClick(object sender, RoutedEventArgs e)
        {
            StartDeployment(null);
        }

        private void MenuItem_StartDeployment_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode;
        }
        #endregion

        #region Tell tale signs
        private void MenuItem_TellTale_OnClick(object sender, RoutedEventArgs e)
        {
            var wnd = new TellTaleWindow
            {
                Owner = this
            };
            wnd.ShowDialog();
        }

        private void MenuItem_TellTale_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Data retrieval
        private void MenuItem_DataRetrieval_OnClick(object sender, RoutedEventArgs e)
        {
            var wnd = new DataRetrivalWindow();
            // Init decides whether the window can be shown for this instrument; if it returns
            // false nothing opens.
            if (wnd.Init(instrument))
            {
                wnd.Owner = this;
                wnd.ShowDialog();
            }
        }

        private void MenuItem_DataRetrieval_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Needs a live network connection: serial instruments, online mode and a disconnected
            // driver all disable it. Stop online and the firmware upgrade call the click handler
            // directly and so do not pass through this check.
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode &&
                instrument != null &&
                instrument.Connected &&
                !instrument.IsSerialPort;
        }
        #endregion

        #region Data conversion
        private void MenuItem_DataConversion_OnClick(object sender, RoutedEventArgs e)
        {
            var wnd = new DataConversionWindow
            {
                Owner = this
            };
            wnd.ShowDialog();
        }

        private void MenuItem_DataConversion_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region File repair
        private void MenuItem_FileRepair_OnClick(object sender, RoutedEventArgs e)
        {
            // Holding Shift and A while choosing the item opens the repair window with its
            // estimate correction option.
            var showEstimateCorrection = Keyboard.IsKeyDown(Key.A) && (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift));

            var wnd = new FileRepairWindow(showEstimateCorrection)
            {
                Owner = this
            };
            wnd.ShowDialog();
        }

        private void MenuItem_FileRepair_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Start online
        /// <summary>
        /// Online start pipeline: load the deploy file, reject ice setups without ice firmware,
        /// apply calibration settings, add generated file names when recording, push recording
        /// options to the core context, init the online view, warn about custom commands, then
        /// start. Every early return leaves IsOnlineMode false; only a successful Start reaches the
        /// final assignment.
        /// </summary>
        private void StartOnline(string fileName)
        {
            try
            {
                using (new WaitCursor())
                {
                    AppBasedDeployConfig appDeployConfig = null;

                    if (fileName == null)
                    {
                        if (!UIService.LoadAppDeployFromDiskDriver(out appDeployConfig, out _))
                        {
                            return;
                        }
                    }
                    else
                    {
                        if (!UIService.LoadAppDeployFromDiskDriver(out appDeployConfig, fileName))
                        {
                            return;
                        }
                    }

                    if (!CheckIceFirmware(appDeployConfig))
                    {
                        return;
                    }

                    if (!CheckEchoSounderCalibrationOption(appDeployConfig))
                    {
                        return;
                    }

                    if (!CheckRecordDataOption(appDeployConfig))
                    {
                        return;
                    }

                    App.CoreContext.RecordData = RecordData;
                    App.CoreContext.RecordOnlineData = RecordOnlineData;
                    App.CoreContext.EchoSounderCalibrationData = EchoSounderCalibrationData;

                    // The online view gets a clone of the adjusted config, and the custom
                    // commands, including any SETPLAN lines appended above, are handed over
                    // separately.
                    onlineDataMainView.Init(instrument, appDeployConfig.DeploymentConfig.Clone(), App.CoreContext);
                    onlineDataMainView.ExtDeploymentConfig = appDeployConfig.ExtDeploymentConfig;

                    // The custom-command warning appears only when recording is off; with
                    // RecordData on, CheckRecordDataOption has just added SETPLAN commands to this
                    // list.
                    if (appDeployConfig.ExtDeploymentConfig != null &&
                        appDeployConfig.ExtDeploymentConfig.Any() &&
                        !RecordData)
                    {                                 
                        string cmd = string.Join("\r\n",appDeployConfig.ExtDeploymentConfig);

                        if (MessageBox.Show
                            (string.Format("Please note that the configuration contains\r\ncustom commands that may not be consistent with\r\nthe deployment planning wizard settings.\r\n\r\n" + cmd + "\r\n\r\nAre you sure you want to start?"),
                                "Start data collection",
                                MessageBoxButton.YesNo,
                                MessageBoxImage.Warning) == MessageBoxResult.No)
                        {
                            return;
                        }
                    }

                    // Start returning false aborts quietly with IsOnlineMode left false.
                    if (!onlineDataMainView.Start())
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.Message, ex);
                MessageBox.Show(
                    ex.Message,
                    "Start data collection",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            IsOnlineMode = true;
        }

        /// <summary>
        /// Blocks online start when any profile enables ice tracking or any plan with a burst uses
        /// the burst ice thickness application, unless the instrument already has ice firmware. The
        /// user may request the firmware by mail, but the method returns false either way.
        /// </summary>
        private bool CheckIceFirmware(AppBasedDeployConfig appDeployConfig)
        {
            if (instrument.HasIceFirmware())
            {
                return true;
            }

            bool iceEnabled = false;
            if (appDeployConfig.DeploymentConfig.ProfileConfig != null)
            {
                for (int i = 0; i < appDeployConfig.DeploymentConfig.ProfileConfig.Length; i++)
                {
                    if (appDeployConfig.DeploymentConfig.ProfileConfig[i].IceTrack)
                    {
                        iceEnabled = true;
                    }

                    if (appDeployConfig.DeploymentConfig.BurstConfig?[i] != null && appDeployConfig.ApplicationConfig[i].Application.HasFlag(Calsatra.SeaConfig.Core.DeployWizardModel.Application.BurstIceThickness))
                    {
                        iceEnabled = true;
                    }
                }
            }

            if (iceEnabled)
            {
                // The update query is sent so the same checker holds a URL for GetUrl; the mail
                // client opens only if that URL, with the hardware string appended, is a mailto
                // link.
                var updateChecker = new UpdateChecker("https://www.vendor.example/lib/update-1/update-file");

                //Check for ice firmware
                var updateInfo = updateChecker.CheckForUpdates(
                    InstrumentId.GetName(appDeployConfig.InstrumentId),
                    "0.0.0",
                    "7.0",
                    "0");

                if (MessageBox.Show(
                        "Ice measurements mode requires a special firmware version.\r\n\r\nPress OK to email a request.",
                        "Check for updates",
                        MessageBoxButton.OKCancel,
                        MessageBoxImage.Error) == MessageBoxResult.OK)
                {
                    string url = updateChecker.GetUrl();
                    string hwStr = instrument.GetBaseDriver<IBBPDriver>().Cmd.GetHwStr();
                    url += Uri.EscapeDataString("\r\n" + hwStr);
                    if (url.Contains("mailto:"))
                    {
                        Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
                    }
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Only when recording: each non-null plan gets a file name built from the deployment name,
        /// the deployment count and the serial number, and a matching SETPLAN command is appended
        /// to the custom commands. In calibration mode, plans with a burst first get the name
        /// shortened and suffixed with "_cal".
        /// </summary>
        private bool CheckRecordDataOption(AppBasedDeployConfig appDeployConfig)
        {
            if (!RecordData)
            {
                return true;
            }

            // Custom filenames
            // We first need to estimate the serial number of the instrument so that we may generate custom filenames
            // The remaining file name parameters are typically not available to the user, but may be of interest
            // since they are written to file and may impact frequency analysis 
            // Format is: NNNNNNNN_#####_DDDDDDDD_TTTTTT_plan#_burst_avg_echo_txxxx_[bt/ice/wave/pt]_DNNN_SNNNN_CHN_VBN_HBN__PWR_YYYY_MM_DD_hh_mm_ss_[U]
            //Set unique fileNames, often a timestamp is used, but json just passes ""
            if (appDeployConfig.DeploymentConfig.PlanConfig != null)
            {
                for (int planIndex = 0; planIndex < appDeployConfig.DeploymentConfig.PlanConfig.Length; ++planIndex)
                {

                    PlanConfig planConfig = appDeployConfig.DeploymentConfig.PlanConfig?[planIndex];
                    if (planConfig != null)
                    {
                        //Vi trenger et feilsikkert navn, slik at fila selv sier hva slags data som er i den, med intern informasjon. Brukeren får bare velge deployment nume
                        if (EchoSounderCalibrationData)
                        {
                            if (appDeployConfig.DeploymentConfig.BurstConfig?[planIndex] != null)
                            {
                                // N.B. ADS(AD2CP Deployment Studio) will host the newly generated files using a wide array of classes and will
                                // do so asynchronously; we therefore cannot simply poll which files have been downloaded. 
                                // Here we therefore set the 'lowest' file name we expect classes to encounter.
                                // We do this by taking the MAXREADLENGTH (30), subtracting the base with which we are certain to encounter (4),
                                // that is .a1x, .a2l, .a3r, .a4i, .aahs, .aahk, and subtract the length of the largest piece of data we may wish
                                // to user specifiy (deplymentname + _call in this case)
                                int maxUserSpecifiedNameLength = 30 - FileNameHelper.LengthWithoutUserSpecifiedPart - 4;
                                string newDeploymentName = string.Concat(appDeployConfig.DeploymentName.Substring(0, Math.Min(maxUserSpecifiedNameLength, appDeployConfig.DeploymentName.Length)),
                                    "_cal");
                                appDeployConfig.DeploymentName = newDeploymentName;
                            }
                        }

                        // Count and serial number are read from the live instrument each time, and
                        // false is passed as given to the name generator.
                        var deploymentCount = instrument.DeploymentCount;
                        var serialNumber = (int)instrument.Configuration.BBPInfo.Id.SerialNumber;
                        planConfig.Filename = FileNameHelper.GenerateDeploymentFileName(appDeployConfig.DeploymentName, deploymentCount, serialNumber, false);
                        
                        // Plan index 0 uses SETPLAN and every later index SETPLAN1; e.g. file name
                        // X at index 1 appends SETPLAN1,FN="X" to the custom commands.
                        string setPlanFilenameCmd = string.Format((planIndex > 0 ? "SETPLAN1" : "SETPLAN") + ",FN=\"" + planConfig.Filename + "\"");
                        List<string> extDeploy = appDeployConfig.ExtDeploymentConfig.ToList().Append(setPlanFilenameCmd).ToList();
                        appDeployConfig.ExtDeploymentConfig = extDeploy.ToArray();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only in calibration mode: for each plan whose burst has the echo sounder on, raw
        /// recording is switched on for all three frequencies and NCells is recomputed to span a
        /// fixed range beyond the blanking distance. The config is changed in place before the
        /// online view receives its clone.
        /// </summary>
        private bool CheckEchoSounderCalibrationOption(AppBasedDeployConfig appDeployConfig)
        {
            if (!EchoSounderCalibrationData)
            {
                return true;
            }

            // EchoSounderCalibrationData = true
            if (appDeployConfig.DeploymentConfig.BurstConfig != null)
            {
                for (int planIndex = 0; planIndex < appDeployConfig.DeploymentConfig.BurstConfig.Length; ++planIndex)
                {
                    // Plan and echo sounder entries are indexed with the burst index, so the
                    // arrays line up per plan; a null plan, burst or echo sounder entry skips that
                    // index.
                    PlanConfig planConfig = appDeployConfig.DeploymentConfig.PlanConfig?[planIndex];
                    BurstConfig burstConfig = appDeployConfig.DeploymentConfig.BurstConfig?[planIndex];
                    if (planConfig != null && burstConfig != null && burstConfig.EchoSounder &&
                        appDeployConfig.DeploymentConfig.EchoSounderConfig != null)
                    {
                        EchoSounderConfig echoSounderConfig = appDeployConfig.DeploymentConfig.EchoSounderConfig?[planIndex];
                        if (echoSounderConfig != null)
                        {
                            echoSounderConfig.RawRecordingFreq1 = 1;
                            echoSounderConfig.RawRecordingFreq2 = 1;
                            echoSounderConfig.RawRecordingFreq3 = 1;

                            // 10 is commonly used for sea bottom surveys
                            int acquisitionRange = 5; // 5m for HR Profiler
                            if (appDeployConfig.InstrumentId.InstrumentType == InstrumentType.Signature500)
                            {
                                acquisitionRange = 10;
                            }
                            else if (appDeployConfig.InstrumentId.InstrumentType == InstrumentType.RANGER)
                            {
                                planConfig.BurstInterval = 1;
                                acquisitionRange = 50;
                            }

                            // Cells = floor((range - blanking) / cell size); e.g. range 5,
                            // blanking 1 and cell size 0.5 give floor(4 / 0.5) = 8 cells.
                            echoSounderConfig.NCells =
                                (ushort)Math.Floor((acquisitionRange - echoSounderConfig.BlankingDistance) / echoSounderConfig.CellSize);
                        }
                    }
                }
            }

            return true;
        }

        private void MenuItem_StartOnline_OnClick(object sender, RoutedEventArgs e)
        {
            StartOnline(null);
        }

        private void MenuItem_StartOnline_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode;
        }
        #endregion

        #region Stop online
        private void MenuItem_StopOnline_OnClick(object sender, RoutedEventArgs e)
        {
            // The calibration flag is read before the stop clears it, so a calibration run ends by
            // opening data retrieval directly, bypassing its CanExecute check.
            bool wasEchoSounderCalibrationData = EchoSounderCalibrationData;
            using (new WaitCursor())
            {
                onlineDataMainView.Stop();

                IsOnlineMode = false;
                EchoSounderCalibrationData = false;
            }

            MessageBox.Show(
                "Online measurement has stopped.",
                "Signature Deployment",
                MessageBoxButton.OK,
                MessageBoxImage.Information);

            if (wasEchoSounderCalibrationData)
            {
                MenuItem_DataRetrieval_OnClick(sender, e);
            }
        }

        private void MenuItem_StopOnline_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = IsOnlineMode;
        }
        #endregion

        #region Record data
        private void MenuItem_RecordData_OnClick(object sender, RoutedEventArgs e)
        {
            // The clicked item's IsChecked is copied into the setting; a sender that is not a
            // MenuItem is ignored.
            var item = sender as MenuItem;
            if (item != null)
            {
                RecordData = item.IsChecked;
            }
        }

        private void MenuItem_RecordData_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Disabled during calibration because the EchoSounderCalibrationData setter forces
            // RecordData on.
            e.CanExecute = !IsOnlineMode && !EchoSounderCalibrationData;
        }
        #endregion

        #region Record online data
        private void MenuItem_RecordOnlineData_OnClick(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null)
            {
                RecordOnlineData = item.IsChecked;
            }
        }

        private void MenuItem_RecordOnlineData_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !IsOnlineMode;
        }
        #endregion

        #region Echo sounder calibration data
        private void MenuItem_EchoSounderCalibrationData_OnClick(object sender, RoutedEventArgs e)
        {
            var item = sender as MenuItem;
            if (item != null)
            {
                EchoSounderCalibrationData = item.IsChecked;
            }
        }

        private void MenuItem_EchoSounderCalibrationData_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Calibration is offered only when the connected instrument's licences include the
            // echo sounder; without an instrument or that licence, the persisted flag is forced
            // off here each time WPF re-queries the command.
            bool instrumentSupportsEchoSounderData = instrument != null ? LicenseChecker.Include(instrument.Licenses, License.EchoSounder) : false;
            if (!instrumentSupportsEchoSounderData)
            {
                EchoSounderCalibrationData = false; //disable if not supported
            }
            e.CanExecute = (MyInstrumentState == MyInstrumentState.Connected &&
                            !IsOnlineMode) && instrumentSupportsEchoSounderData;
        }
        #endregion

        #region Set nickame
        private void MenuItem_SetNickname_OnClick(object sender, RoutedEventArgs e)
        {
            // The nickname is written to the instrument synchronously behind a wait cursor, then
            // the info view model is rebuilt to show it.
            var window = new NickNameWindow(instrument.GetNickName())
            {
                Owner = this
            };
            if (window.ShowDialog().GetValueOrDefault())
            {
                Mouse.OverrideCursor = Cursors.Wait;
                instrument.SetNickName(window.NickName);
                InstrumentInfoViewModel = new InstrumentInfoViewModel(instrument);
                Mouse.OverrideCursor = null;
            }
        }

        private void MenuItem_SetNickname_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode &&
                !instrument.IsSerialPort;
        }
        #endregion

        #region Compass calibration
        private void MenuItem_CompassCalibration_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The 3D view is always requested; any exception from Init or the dialog is shown
                // as a calibration failure.
                bool show3DWindow = true;
                var wnd = new CalibrationWindow
                {
                    Show3D = show3DWindow,
                    Owner = this
                };
                wnd.Init(instrument, App.CoreContext);
                wnd.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Compass calibration failed.\r\n\r\nDetails: " + ex.Message,
                    "Compass calibration",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void MenuItem_CompassCalibration_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                !IsOnlineMode;
        }
        #endregion

        #region Upload file
        /// <summary>
        /// Uploads a zip to the instrument with progress in a modal window. The continuation runs
        /// off the UI thread, unwraps nested AggregateExceptions to the innermost cause, reports
        /// the result, and closes the progress window through its dispatcher, which ends
        /// ShowDialog.
        /// </summary>
        private void MenuItem_UploadFile_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Multiselect = false,
                InitialDirectory = App.CoreContext.FirmwarePath,
                Filter = "Apps & Docs file (*.zip)|*.zip"
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var progressWnd = new ProgressWindow
                {
                    Owner = this,
                    Title = "Upload Files"
                };

                instrument.UploadFileAsync(
                    openFileDialog.FileName,
                    CancellationToken.None,
                    new Progress<UpgradeProgress>(upgradeProgress => progressWnd.Update(
                                                                        Math.Round(upgradeProgress.ProgressInPercent, 2),
                                                                        upgradeProgress.UpgradeStateType.ToString()))
                                                                        )
                .ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            Exception ex = t.Exception;
                            // E.g. an AggregateException wrapping another AggregateException
                            // around an IOException yields the IOException message.
                            while (ex is AggregateException && ex.InnerException != null)
                                ex = ex.InnerException;
                            MessageBox.Show("File upload failed." + Environment.NewLine + Environment.NewLine + ex.Message,
                                "Upload Files",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                        else
                        {
                            MessageBox.Show("File upload completed.",
                                "Upload Files",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information,
                                MessageBoxResult.OK,
                                MessageBoxOptions.DefaultDesktopOnly);
                        }
                        progressWnd.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => progressWnd.Close()));
                    });

                progressWnd.SetDescription(LocalizationHelper.GetValue("ConnectingPleaseWait"));
                progressWnd.ShowDialog();
            }
        }

        private void MenuItem_UploadFile_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode &&
                !instrument.IsSerialPort;
        }
        #endregion

        #region Firmware upgrade
        private void MenuItem_FirmwareUpgrade_OnClick(object sender, RoutedEventArgs e)
        {
            // Warns that upgrading erases data: Yes opens data retrieval and stops here, so the
            // upgrade has to be started again afterwards; Cancel aborts; No continues.
            var result = MessageBox.Show(this,
                "Please be aware that this will delete\r\nall data stored in the instrument.\r\n\r\nDo you want to download data first?",
                "Firmware upgrade", MessageBoxButton.YesNoCancel, MessageBoxImage.Exclamation);

            if(result == MessageBoxResult.Yes)
            {
                MenuItem_DataRetrieval_OnClick(sender, e);
                return;
            } 
            else if(result == MessageBoxResult.Cancel)
            {
                return;
            }


            // Firmware version captured before the upgrade, so FixCompassIssues can compare
            // against it after the reconnect.
            var bbph = instrument.Configuration.BBPInfo.Hardware;
            Version FWVersion = new Version(bbph.FWVersion,bbph.FWVersionMinor);

            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Multiselect = false,
                InitialDirectory = App.CoreContext.FirmwarePath,
                Filter = "AD2CP Firmware (*.ad2)|*.ad2"
            };
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // webserver update file limit is 6 MB = 6291456 bytes
                if (int.TryParse(instrument.GetBaseDriver<ISECDriver>().GetBoardInfo().FwRepoVersion, out int fwRepoVersion))
                {
                    // Older firmware repositories cannot take large files this way: with
                    // FwRepoVersion below 4343 and a file over 6 × 1024 × 1024 = 6291456 bytes,
                    // the user is sent to the web interface instead. A non-numeric repo version
                    // skips this size check.
                    long fileSize = new System.IO.FileInfo(openFileDialog.FileName).Length;
                    if (fwRepoVersion < 4343 && fileSize > 6 * 1024 * 1024)
                    {
                        if (MessageBox.Show(
                                "This firmware must be upgraded using the web interface.\r\n\r\nClick Yes to open the web interface now\r\nor select 'Open in web browser' in the 'Communication' menu.", "Firmware upgrade", MessageBoxButton.YesNo, MessageBoxImage.Error)
                            == MessageBoxResult.Yes)
                        {
                            Process.Start(new ProcessStartInfo("http://" + instrument.IP?.ToString()) { UseShellExecute = true });
                        }

                        return;
                    }
                }

                var progressWnd = new ProgressWindow
                {
                    Owner = this,
                    Title = "Firmware upgrade"
                };

                instrument.UpgradeFirmwareAsync(
                    openFileDialog.FileName,
                    CancellationToken.None,
                    new Progress<UpgradeProgress>(upgradeProgress => progressWnd.Update(
                        Math.Round(upgradeProgress.ProgressInPercent, 2),
                        upgradeProgress.UpgradeStateType.ToString())),
                        false,
                        true)
                    .ContinueWith(t =>
                    {
                        // A "format required" failure is not reported here; when the instrument is
                        // still connected, the re-init below goes through InitWithInstrument,
                        // whose FormatRequired check prompts for the format.
                        if (t.IsFaulted)
                        {
                            Exception ex = t.Exception;
                            while (ex is AggregateException && ex.InnerException != null)
                                ex = ex.InnerException;
                            
                            // Check if formatting the recorder is needed
                            if (ex.Message.ToLower().Contains("format required"))
                            {
                                // Do nothing. Formatting recorder is handled elsewhere.
                            }
                            else
                            {
                                MessageBox.Show("Firmware upgrade failed." + Environment.NewLine + 
                                    Environment.NewLine + ex.Message,
                                    "Firmware upgrade",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            // On success the defaults are saved before the completion message is
                            // shown.
                            instrument.SaveDefaults();
                            MessageBox.Show("Firmware upgrade completed.",
                                "Firmware upgrade",
                                MessageBoxButton.OK,
                                MessageBoxImage.Information,
                                MessageBoxResult.OK,
                                MessageBoxOptions.DefaultDesktopOnly);
                        }

                        // Back on the UI thread: close the progress window, then re-init if the
                        // driver is still connected, or mark Disconnected. FixCompassIssues gets
                        // the pre-upgrade version, and false from it disconnects the instrument.
                        Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                        {
                            progressWnd.Close();
                            if (instrument.Connected)
                            {
                                InitWithInstrument(instrument);
                                // After firmware upgrade from 6.3.d to 6.3.224 can not change hard/soft iron status
                                if (!InstrumentHelper.FixCompassIssues(instrument, FWVersion))
                                {
                                    instrument.Disconnect();
                                    return;
                                }
                            }
                            else
                            {
                                MyInstrumentState = MyInstrumentState.Disconnected;
                            }
                        }));
                    });

                progressWnd.SetDescription(LocalizationHelper.GetValue("ConnectingPleaseWait"));
                progressWnd.ShowDialog();
            }
        }

        private void MenuItem_FirmwareUpgrade_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode &&
                !instrument.IsSerialPort;
        }
        #endregion

        #region Erase recorder
        private void MenuItem_EraseRecorder_OnClick(object sender, RoutedEventArgs e)
        {
            // Erase runs synchronously on the UI thread behind a wait cursor, then the info view
            // model is rebuilt so the recorder figures refresh.
            if (MessageBox.Show(this,
                    "Please be aware that this will delete\r\nall data stored in the instrument.\r\n\r\nAre you sure you want to erase the recorder?",
                "Erase recorder",
                MessageBoxButton.YesNo,
                MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            instrument.EraseRecorder();
            Mouse.OverrideCursor = null;

            InstrumentInfoViewModel = new InstrumentInfoViewModel(instrument);

            MessageBox.Show(this,
                "Recorder erased.",
                "Erase recorder",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void MenuItem_EraseRecorder_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode;
        }
        #endregion

        #region Format recorder
        private void MenuItem_FormatRecorder_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the format inside InitWithInstrument, no SaveDefaults follows this format.
            if (MessageBox.Show(this,
                    "Please be aware that this will delete\r\nall data stored in the instrument.\r\n\r\nThe format process may take a few minutes\r\ndepending on the size of the recorder\r\n\r\nAre you sure you want to format the recorder?",
                "Format recorder",
                MessageBoxButton.YesNo, MessageBoxImage.Exclamation) != MessageBoxResult.Yes)
            {
                return;
            }

            Mouse.OverrideCursor = Cursors.Wait;
            instrument.FormatRecorder(true);
            Mouse.OverrideCursor = null;

            InstrumentInfoViewModel = new InstrumentInfoViewModel(instrument);

            MessageBox.Show("Recorder format completed.", "Format recorder", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }

        private void MenuItem_FormatRecorder_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode;
        }
        #endregion

        #region Set pressure offset
        /// <summary>
        /// Depending on the dialog, SetZeroPressure or SetPressureOffset is called. Errors naming
        /// SETDEFAULT,ALL or SETDEFAULT,CONFIG offer a CONFIG reset and save, after which the user
        /// can try again; other errors just show the message.
        /// </summary>
        private void MenuItem_SetPressureOffset_OnClick(object sender, RoutedEventArgs e)
        {
            string err = "Unable to set pressure offset.";
            
            try
            {
                var window = new PressureOffsetWindow(instrument.GetPressureOffset())
                {
                    Owner = this
                };
                if (window.ShowDialog().GetValueOrDefault())
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (window.SetZeroPressure)
                    {
                        instrument.SetZeroPressure();
                    }
                    else
                    {
                        instrument.SetPressureOffset(window.PressureOffset);
                    }
                    InstrumentInfoViewModel = new InstrumentInfoViewModel(instrument);
                    Mouse.OverrideCursor = null;

                    MessageBox.Show(
                        "Pressure offset set.",
                        "Signature Deployment",
                        MessageBoxButton.OK,
                        MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                if (ex.Message.Contains("SETDEFAULT,ALL") || ex.Message.Contains("SETDEFAULT,CONFIG"))
                {
                    if (MessageBox.Show(err + Environment.NewLine + ex.Message + Environment.NewLine + "Do you want set default configuration and try again?" + Environment.NewLine,
                            "Signature Deployment",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
                    {
                        if (this.instrument != null)
                        {
                            this.instrument.GetBaseDriver<IBBPDriver>().Cmd.SetDefault(SettingType.CONFIG);
                            this.instrument.GetBaseDriver<IBBPDriver>().Cmd.Save(SettingType.CONFIG);
                        }
                    }
                }
                else
                {
                    MessageBox.Show(err + Environment.NewLine + ex.Message,
                        "Signature Deployment",
                        MessageBoxButton.OK,
                        MessageBoxImage.Exclamation);
                }
            }
        }

        private void MenuItem_SetPressureOffset_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                (MyInstrumentState == MyInstrumentState.Connected && !IsOnlineMode);
        }

        #endregion

        #region Licenses
        private void MenuItem_Licenses_OnClick(object sender, RoutedEventArgs e)
        {
            var window = new LicenseWindow
            {
                Owner = this
            };
            window.Init(instrument, App.CoreContext);
            window.ShowDialog();

            // Copies the instrument's licences into the registered configurations after the
            // dialog; this needs _configurations, which RegisterServices sets.
            _configurations.Ad2cpConfiguration.Licenses = instrument.Licenses;
        }

        private void MenuItem_Licenses_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode;
        }
        #endregion

        #region Log
        private void MenuItem_ShowLog_OnClick(object sender, RoutedEventArgs e)
        {
            var window = new LogWindow
            {
                Owner = this
            };

            window.Init(instrument, true);
            window.ShowDialog();
        }

        private void MenuItem_ShowLog_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode &&
                !instrument.IsSerialPort;
        }
        #endregion

        #region Get support file
        /// <summary>
        /// Downloads a support file and three logs on a pool thread while a marquee progress window
        /// is shown. Status text reaches the window through BeginInvoke, and the message boxes are
        /// shown from the pool thread. A failed support file still lets the logs run, but a failed
        /// log stops the remaining logs. The continuation closes the window whatever happened.
        /// </summary>
        private void MenuItem_GetSupportFile_OnClick(object sender, RoutedEventArgs e)
        {
            var pr = new ProgressWindow
            {
                Owner = this,
                Title = "Get Support & Log Files"
            };

            Task.Run(() =>
            {
                try
                {
                    Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => { pr.SetMarqueeStyle("Downloading support file. Please wait..."); }));
                    MessageBox.Show(instrument.GetSupportFile(App.CoreContext.DownloadDataPath) + "\r\nsaved in\r\n" + App.CoreContext.DownloadDataPath, "Get Support file", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    log.Warn(ex);
                    MessageBox.Show("Unable to download support file.", "Get Support file", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                Thread.Sleep(1000);

                try
                {
                    Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        pr.SetMarqueeStyle("Downloading system log file. Please wait...");
                    }));
                    // Logs come in the order system, deployment, instrument; each path is built
                    // from the download folder, the log type name and the instrument nickname.
                    instrument.DownloadLog(LogType.System,
                        FileNameHelper.GenerateLogFilePath(App.CoreContext.DownloadDataPath, LogType.System.ToString(), instrument.GetNickName()));

                    Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        pr.SetMarqueeStyle("Downloading deployment log file. Please wait...");
                    }));
                    instrument.DownloadLog(LogType.Deployment,
                        FileNameHelper.GenerateLogFilePath(App.CoreContext.DownloadDataPath, LogType.Deployment.ToString(), instrument.GetNickName()));

                    Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() =>
                    {
                        pr.SetMarqueeStyle("Downloading instrument log file. Please wait...");
                    }));
                    instrument.DownloadLog(LogType.Instrument,
                        FileNameHelper.GenerateLogFilePath(App.CoreContext.DownloadDataPath, LogType.Instrument.ToString(), instrument.GetNickName()));

                    MessageBox.Show("Log files saved in" + "\r\n" + App.CoreContext.DownloadDataPath, "Get Support file", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    log.Warn(ex);
                    MessageBox.Show("Unable to download support file.", "Get Support file", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }).ContinueWith(t =>
            {
                Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(pr.Close));
            });

            pr.ShowDialog();
        }

        private void MenuItem_GetSupportFile_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute =
                MyInstrumentState == MyInstrumentState.Connected &&
                !IsOnlineMode &&
                !instrument.IsSerialPort;
        }
        #endregion

        #endregion

        #region Help

        #region Contents
        private void MenuItem_Help_OnClick(object sender, RoutedEventArgs e)
        {
            HelpProvider.ShowHelpTableOfContents();
        }

        private void MenuItem_Help_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Manual
        private void MenuItem_Manual55kHz_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the PDF by shell association; any failure, not only a missing file, shows
                // the not-found message.
                string pdf_file = App.CoreContext.HelpFolderPath + "\\Help\\SignatureOperations55100_0922.pdf";
                var uri = new Uri(pdf_file, UriKind.Absolute);
                Process.Start(new ProcessStartInfo(uri.LocalPath) { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("The file was not found.", "Open PDF manual", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void MenuItem_Manual2505001000kHz_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string pdf_file = App.CoreContext.HelpFolderPath + "\\Help\\SignatureOperations2505001000_0922.pdf";
                var uri = new Uri(pdf_file, UriKind.Absolute);
                Process.Start(new ProcessStartInfo(uri.LocalPath) { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("The file was not found.", "Open PDF manual", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void MenuItem_Manual_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Release notes
        private void MenuItem_ReleaseNotes_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                string txt_file = App.CoreContext.HelpFolderPath + "\\Help\\ReleaseNotes.txt";
                var uri = new Uri(txt_file, UriKind.Absolute);
                Process.Start(new ProcessStartInfo(uri.LocalPath) { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("The file was not found.", "Open Release notes", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void MenuItem_ReleaseNotes_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Firmware release notes
        private void MenuItem_FirmwareReleaseNotes_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("http://www.vendor.example/lib/firmware/signature/release-notes") { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("Unable to open Calsatra site.", "Calsatra on the web", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void MenuItem_FirmwareReleaseNotes_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Update software
        private void MenuItem_AppOnStore_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // While a Store download is in progress the Store page is not opened; the user is
                // told the download continues in the background.
                if (!IsDownloading)
                    Process.Start(new ProcessStartInfo("ms-windows-store://pdp/?productid=STORE_PRODUCT_ID") { UseShellExecute = true });
                else
                    MessageBox.Show("New Signature Deployment is available!\r\nDownload proceeding in the background.", " ", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch
            {
                MessageBox.Show("Unable to open Microsoft Store.", " ", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void MenuItem_AppOnStore_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Calsatra
        private void MenuItem_CalsatraWebSite_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("http://www.vendor.example") { UseShellExecute = true });
            }
            catch
            {
                MessageBox.Show("Unable to open Calsatra site.", "Calsatra on the web", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private void MenuItem_CalsatraWebSite_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MenuItem_CheckForUpdatesSW_OnClick(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(async () =>
            {
                await CheckForUpdatesSWAsync(false);    
            }));
        }

        private void MenuItem_CheckForUpdatesSW_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MenuItem_CheckForUpdatesFW_OnClick(object sender, RoutedEventArgs e)
        {
            CheckForUpdatesFW(false);
        }

        private void MenuItem_CheckForUpdatesAuto_OnClick(object sender, RoutedEventArgs e)
        {
            // Runs the quiet background check only if the auto-check setting is on when the click
            // is handled.
            if(AutoCheckForUpdates)
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(async () =>
                {
                    await CheckForUpdatesSWAsync();
                }));
        }

        private void MenuItem_CheckForUpdatesFW_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            // Leaves CanExecute at its false default while no instrument is set.
            if (instrument != null)
            {
                e.CanExecute = true;
            }
        }
        #endregion

        #region Download firmware
        private void MenuItem_Firmware55kHz_OnClick(object sender, RoutedEventArgs e)
        {
            // Each firmware item passes its own instrument name to DownloadFW, which works without
            // a connected instrument.
            DownloadFW("Signature55");
        }

        private void MenuItem_Firmware100kHz_OnClick(object sender, RoutedEventArgs e)
        {
            DownloadFW("Signature100");
        }

        private void MenuItem_Firmware250kHz_OnClick(object sender, RoutedEventArgs e)
        {
            DownloadFW("Signature250");
        }

        private void MenuItem_Firmware500kHz_OnClick(object sender, RoutedEventArgs e)
        {
            DownloadFW("Signature500");
        }

        private void MenuItem_Firmware1000kHz_OnClick(object sender, RoutedEventArgs e)
        {
            DownloadFW("Signature1000");
        }

        private void MenuItem_Firmware_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region Support files
        private void MenuItem_SupportFiles_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(App.CoreContext.AppLogFolderPath) { UseShellExecute = true });
        }

        private void MenuItem_SupportFiles_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region About
        private void MenuItem_About_OnClick(object sender, RoutedEventArgs e)
        {
            var window = new AboutWindow
            {
                Owner = this
            };
            window.ShowDialog();
        }

        private void MenuItem_About_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #endregion

        #region Functions
        /// <summary>
        /// A given path must exist, otherwise a message is shown and nothing opens; null opens a
        /// new plan. Without an instrument the wizard starts for a fixed instrument type, with one
        /// it uses the registered configuration. After the wizard closes, its flags chain into
        /// StartDeployment or StartOnline with the saved file.
        /// </summary>
        private void OpenPlanningWindow(string fileName)
        {
            if (fileName != null && !File.Exists(fileName))
            {
                MessageBox.Show(String.Format("Could not find file\r\n{0}", fileName),
                    "Deployment planning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);

                return;
            }

            DeploymentWizardWindow wnd = null;
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                if (instrument == null)
                {
                    wnd = new DeploymentWizardWindow(App.CoreContext, ruleManager, InstrumentType.AQUADOPPHR, RecentFileListPlanning, fileName);
                }
                else
                {
                    wnd = new DeploymentWizardWindow(App.CoreContext, ruleManager, _configurations.Ad2cpConfiguration, RecentFileListPlanning, fileName, instrument);
                }

                Mouse.OverrideCursor = null;
                wnd.Owner = this;
                wnd.ShowDialog();

                if (wnd.onExitDeploy)
                {
                    StartDeployment(wnd.FileName);
                }
                else if (wnd.onExitStart)
                {
                    StartOnline(wnd.FileName);
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                log.Error(ex.Message, ex);
                MessageBox.Show(
                    ex.Message,
                    "Deployment planning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // Whe might need to close not fully initialized window
                wnd?.ForceClose();
            }
        }

        /// <summary>
        /// The recent deployment and online lists are not commands, so their enabled state is
        /// refreshed when the pointer enters the menu, using the same rule as Start deployment.
        /// </summary>
        private void MenuItem_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            RecentFileListDeployment.IsMenuEnabled = MyInstrumentState == MyInstrumentState.Connected && !IsOnlineMode;
            RecentFileListOnline.IsMenuEnabled = MyInstrumentState == MyInstrumentState.Connected && !IsOnlineMode;
        }

        private void MenuItem_MouseEnter_Planning(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }
        #endregion

        /// <summary>
        /// Loads validation rules from LimitsFilePath. OpenOrCreate creates an empty file when none
        /// exists, and FileShare.None locks it during the read. IsBusy is cleared in the
        /// continuation whether the load succeeded or faulted; only a synchronous failure, such as
        /// opening the file, reaches the catch, which reports and rethrows.
        /// </summary>
        private void mainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                IsBusy = true;
                ruleManager = new RuleManager();
                ruleManager.LoadRuleAsync(new FileStream(App.CoreContext.LimitsFilePath, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
                .ContinueWith(t => {
                    this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => {
                        IsBusy = false;
                        Mouse.OverrideCursor = null;
                    }));
                });

            }
            catch(Exception error)
            {
                IsBusy = false;
                log.Error(error.Message);
                MessageBox.Show(
                      "Failed to open limits file.\r\n\r\nDetails: " + error.Message,
                    "Signature Deployment",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                throw error;
            }
        }
    }
}
