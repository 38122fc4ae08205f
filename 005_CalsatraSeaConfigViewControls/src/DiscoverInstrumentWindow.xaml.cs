/*
 * Finds instruments, lists them in a grid and connects to the one the user picks. A background
 * discovery pass collects network tokens and virtual-instrument tokens. It sorts them so
 * compatible units come first, and each grid row is coloured by the first problem found for it.
 * Connecting can go over a serial port or the network. On the way it may ask for credentials, a
 * firmware upgrade, a network reconfiguration or a recorder format, and it stops a running
 * deployment or FTP session. On success the instrument is stored in ConnectedInstrument and the
 * window closes. The typed address, the selected token, ConnectionEnabled and the connection
 * history stay in step through setters that raise PropertyChanged for the bindings. Menu and
 * keyboard commands reuse SelectedIP for short separate sessions: terminal, log view, support-file
 * download, Telnet toggling, reboot and virtual-instrument creation.
 */
using Common.Logging;
using Microsoft.Win32;
using Calsatra.Core.Common;
using Calsatra.Driver.AD2CP;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Instrument.impl;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.AD2CP.SEC;
using Calsatra.Driver.Link;
using Calsatra.SeaConfig.Core;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.Core.VirtualModel;
using Calsatra.Windows.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;

namespace Calsatra.SeaConfig.ViewControls 
{
    public partial class DiscoverInstrumentWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor replaces this with the context's own collection. Addresses added at
        /// connect time therefore go into the object the context holds, and other windows built
        /// from the same context see them.
        /// </summary>
        private StringCollection ConnectionHistory = new StringCollection();

        private readonly ILog log = LogManager.GetLogger(typeof(DiscoverInstrumentWindow));

        /// <summary>
        /// Matches by shape only: four dot-separated groups of one to three digits, found anywhere
        /// in the text because the pattern is not anchored. A URL that wraps a dotted quad
        /// therefore counts as an IP for IsValidIp.
        /// </summary>
        private Regex ipAddressRegex = new Regex(@"\b\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\b");

        private Regex validIpAddressRegex = new Regex(
        @"^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$"
        );

        /// <summary>
        /// Anchored pattern. It needs dot-separated labels of letters, digits and inner hyphens,
        /// and no label may start or end with a hyphen. "unit-a.local" matches; "-unit" and
        /// "unit_a" do not.
        /// </summary>
        private Regex validHostnameRegex = new Regex(
        @"^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\-]*[a-zA-Z0-9])\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\-]*[A-Za-z0-9])$"
        );

        /// <summary>
        /// Word boundaries on both sides: "COM3" and "COM12 (USB)" match. "XCOM3" does not, because
        /// there is no boundary between X and C.
        /// </summary>
        private Regex serialPortRegex = new Regex(@"\bCOM\d+\b");

        /// <summary>
        /// InitComboBoxes clears and refills this instance rather than replacing it, so the combo
        /// box keeps the collection it is bound to.
        /// </summary>
        private ObservableCollection<String> serialPorts = new ObservableCollection<String>();

        public ObservableCollection<String> SerialPorts
        {
            get
            {
                return serialPorts;
            }

            set
            {
                serialPorts = value;
                OnPropertyChanged("SerialPorts");
            }
        }

        /// <summary>
        /// The order matters: InitComboBoxes selects index 1 of this list when the saved rate is
        /// missing or sits at index 0.
        /// </summary>
        private ObservableCollection<String> baudRates = new ObservableCollection<String>() { "4800", "9600", "19200", "38400", "57600", "115200", "230400", "460800", "625000", "1250000" };

        public ObservableCollection<String> BaudRates
        {
            get
            {
                return baudRates;
            }

            set
            {
                baudRates = value;
                OnPropertyChanged("BaudRates");
            }
        }
        
        /// <summary>
        /// Exposed to the grid as InstrumentTokens. Each discovery refills it in one UI-thread
        /// pass, in this order: compatible tokens, then incompatible tokens, then virtual tokens.
        /// </summary>
        private ObservableCollection<IInstrumentToken> discoverdInstrumentTokens = new ObservableCollection<IInstrumentToken>();

        /// <summary>
        /// Holds the tokens from the last discovery that failed the frequency or firmware check.
        /// DataGrid_LoadingRow and button_Connect_OnClick look tokens up here with Contains to
        /// choose warnings and to block connecting.
        /// </summary>
        private List<IInstrumentToken> incompatibleInstrumentlist = new List<IInstrumentToken>();

        /// <summary>
        /// This flag is static, so after one discovery times out it stays set for the rest of the
        /// process, including in windows opened later. Every later discovery skips the network
        /// search, shows the adapter warning and lists only virtual instruments.
        /// </summary>
        private static bool HAS_INSTRUMENT_DISCOVERY_UNDERLYING_ERROR = false;

        private IInstrumentService instrumentService = new InstrumentService();

        /// <summary>
        /// Cursor into the connection history for the Up and Down keys. 0 means not browsing, 1 is
        /// the newest entry and ConnectionHistory.Count is the oldest. It is reset when the address
        /// box loses focus and after each connect.
        /// </summary>
        private int oldConnectionIndex = 0;

        /// <summary>
        /// Frequencies accepted both when sorting discovery results and when explaining why a token
        /// cannot be connected.
        /// </summary>
        private readonly List<int> SUPPORT_FREQUENCES;

        /// <summary>
        /// Reads tokens for the configurations stored in the virtual folder; discovery appends them
        /// after the real instruments.
        /// </summary>
        private IInstrumentDiscovery vInstrumentDiscovery;

        private bool isBusy;

        /// <summary>
        /// IPv4 addresses with their masks for this host, taken at the start of each network
        /// discovery and read by InLocalSubnet. It is only filled once a network discovery pass has
        /// run in this window.
        /// </summary>
        private UnicastIPAddressInformation[] localIPInformation;

        private IInstrumentToken selectedToken;

        private string selectedIP;

        private CoreContext coreContext;

        /// <summary>
        /// Set only after a successful connect, just before the window closes. The opener reads it
        /// through ConnectedInstrument; null means the window closed without a connection.
        /// </summary>
        private IInstrument connectedInstrument;
        private Assembly callingAssembly;

        public IInstrument ConnectedInstrument
        {
            get
            {
                return connectedInstrument;
            }
        }

        /// <summary>
        /// Credentials applied to every Instrument created here. The constructor and GetLogin set
        /// the defaults, and the login dialog replaces them.
        /// </summary>
        private string Username
        {
            get;
            set;
        }

        private string Password
        {
            get;
            set;
        }

        /// <summary>
        /// Receives the shared context; DataContext is set last, after the combo boxes are filled,
        /// so the bindings see the loaded lists.
        /// </summary>
        public DiscoverInstrumentWindow(CoreContext coreContext) {
            InitializeComponent();
            this.SetValue(ToolTipBehavior.ToolTipEnabledProperty, coreContext.EnableTooltips);

            // GetCallingAssembly returns the assembly whose code called this constructor, so the
            // title shows that caller's version.
            callingAssembly = Assembly.GetCallingAssembly();
            
            this.coreContext = coreContext;
            
            // The history field is now the same object as the context's history.
            ConnectionHistory = coreContext.ConnectionHistory;

            // Leaving the address box ends history browsing, so the next Up key starts again at
            // the newest entry.
            IPaddressTextBox.LostFocus += (d, e) => {
                oldConnectionIndex = 0;                
            };
                
            // Uses the same folder that CreateVirtualInstrument copies configurations into.
            vInstrumentDiscovery = new VirtualInstrumentDiscovery(coreContext.VirtualConfigFolderPath);

            SUPPORT_FREQUENCES = new List<int>() { 55, 75, 100, 250, 500, 1000 };
            
            Version programVersion = callingAssembly.GetName().Version;
            this.Title += " - v" + programVersion;

            Username = "calsatra";
            Password = "";

            // Needs coreContext already assigned, because it reads the saved serial port and baud
            // rate from it.
            InitComboBoxes();
            DataContext = this;
        }

        /// <summary>
        /// The terminal uses the serial port only when the serial checkbox is checked and the port
        /// text looks like a COM name. Otherwise it opens over the network to SelectedIP.
        /// </summary>
        private void MenuItem_Terminal_OnClick(object sender, RoutedEventArgs e)
        {
            if (SerialPortCheckBox.IsChecked == true && IsValidSerialPort(SerialPort)) {
                ShowTerminalWindow(true);
            } else {
                ShowTerminalWindow(false);
            }
        }

        /// <summary>
        /// The CanExecute handlers here always allow their command. Each action handles its own
        /// failures in a catch and reports them in a message box.
        /// </summary>
        void MenuItem_Terminal_CanExecute(object sender, CanExecuteRoutedEventArgs e) {
            e.CanExecute = true;
        }

        private void MenuItem_WebBrowser_OnClick(object sender, RoutedEventArgs e)
        {
            OpenWebBrowser();
        }

        void MenuItem_WebBrowser_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MenuItem_ShowLog_OnClick(object sender, RoutedEventArgs e)
        {
            ShowLog();
        }

        void MenuItem_ShowLog_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MenuItem_GetSupportFile_OnClick(object sender, RoutedEventArgs e)
        {
            GetSupportFile();
        }

        void MenuItem_GetSupportFile_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void MenuItem_NetworkConfig_OnClick(object sender, RoutedEventArgs e)
        {
            OpenNetworkConfig();
        }

        void MenuItem_NetworkConfig_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {                
            e.CanExecute = true;
        }

        private void MenuItem_Reboot_OnClick(object sender, RoutedEventArgs e)
        {
            Reboot();
        }

        void MenuItem_Reboot_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// Rescans the serial ports and reselects the saved port and baud rate.
        /// </summary>
        private void InitComboBoxes() {

            // Sorts by the number after "COM", giving COM2, COM9, COM10 instead of the string
            // order COM10, COM2, COM9. A name whose number does not parse gets 0 from TryParse and
            // sorts first.
            string[] ports = System.IO.Ports.SerialPort.GetPortNames().OrderBy(port => {
                                                                    int portNumber;                                                                           
                                                                    int.TryParse(port.Replace("COM", ""), out portNumber); 
                                                                    return portNumber; }).ToArray();                                                                 
            serialPorts.Clear();

            foreach (string port in ports) {
                serialPorts.Add(port);
            }
           
            // IndexOf returns -1 when the saved port is gone; that case and a match at index 0
            // both select the first port.
            int serialPortIndex = serialPorts.IndexOf(coreContext.SerialPort);
            SerialPortComboBox.SelectedIndex = serialPortIndex > 0 ? serialPortIndex : 0;
            
            // Example: a saved "57600" sits at index 4 and is selected. An unknown rate (-1) or
            // the first entry "4800" (index 0) both fall back to index 1, "9600".
            int baudrateIndex = baudRates.IndexOf(coreContext.BaudRate);
            BaudRateComboBox.SelectedIndex = baudrateIndex > 0 ? baudrateIndex : 1;
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Selecting a grid row goes through here; clearing it (null) empties the address box.
        /// </summary>
        public IInstrumentToken SelectedToken
        {
            get { return selectedToken; }
            set
            {
                selectedToken = value;

                if (value != null)
                {
                    // The SelectedIP setter runs first and may set ConnectionEnabled itself. The
                    // assignments after it override that, so a selected token always enables
                    // Connect and a null token always disables it.
                    SelectedIP = value.IpAddress.ToString();
                    ConnectionEnabled = true;
                }
                else
                {
                    SelectedIP = string.Empty;
                    ConnectionEnabled = false;
                }
                OnPropertyChanged("SelectedToken");
            }
        }

        /// <summary>
        /// Holds either a typed address or the selected token's address, and decides whether
        /// Connect is enabled.
        /// </summary>
        public string SelectedIP
        {
            get { return selectedIP; }
            set
            {
                selectedIP = value;
                // Regex.Matches throws on null, so callers pass string.Empty rather than null.
                if (IsValidIp(selectedIP))
                {
                    ConnectionEnabled = true;
                } else {
                    string selectedIPText = selectedIP.Replace("http://", "");
                    selectedIPText = selectedIPText.Replace("/", "");
                             
                    if (IsValidHostname(selectedIPText))
                    {
                        selectedIP = selectedIPText;
                        ConnectionEnabled = true;
                    }
                    else
                    {
                        ConnectionEnabled = false;
                    }
                }


                // Raised after the possible rewrite, so the bound box shows the cleaned text.
                OnPropertyChanged("SelectedIP");
            }
        }

        private bool connectionEnabled;
        public bool ConnectionEnabled { 
            get { return connectionEnabled;  }
            set
            {
                connectionEnabled = value;
                OnPropertyChanged("ConnectionEnabled");
            }
        }

        /// <summary>
        /// Reads the combo box text directly, so a port name typed by hand and not in the list is
        /// used as it is.
        /// </summary>
        public String SerialPort {
            get { return SerialPortComboBox.Text; }
            set { SerialPortComboBox.Text = value; }
        }

        public string BaudRate {
            get { return BaudRateComboBox.Text; }
            set { BaudRateComboBox.Text = value; }
        }

        /// <summary>
        /// Stored in the shared application styles, so the font chosen in one terminal window is
        /// used by later ones.
        /// </summary>
        public System.Drawing.Font TerminalFont {
            get { return coreContext.AppStyles.TerminalFont; }
            set { coreContext.AppStyles.TerminalFont = value;  }
        }

        public ObservableCollection<IInstrumentToken> InstrumentTokens
        {
            get { return discoverdInstrumentTokens; }
        }

        /// <summary>
        /// Discovery runs in the background and returns at once. It first sets SelectedToken to
        /// null, which clears SelectedIP, and only then is the newest history entry written into
        /// the box, so that entry stays visible.
        /// </summary>
        private void DiscoverInstrumentWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            button_Discover_OnClick(null, null);

            if (ConnectionHistory !=null && ConnectionHistory.Count > 0) {
                SelectedIP = ConnectionHistory[ConnectionHistory.Count - 1];
            }
        }
        
        /// <summary>
        /// Only checking the box enables Connect. Unchecking leaves ConnectionEnabled as it was.
        /// </summary>
        private void SerialPortCheckBoxChanged(object sender, RoutedEventArgs e) {
            if (SerialPortCheckBox.IsChecked.HasValue) {
                if (SerialPortCheckBox.IsChecked.Value) {
                    ConnectionEnabled = true;
                }
            }
        }

        private void DiscoverTcpInstruments() 
        {
        }

        private void DiscoverBleInstruments() 
        {
        }

        void DiscoverBle() {
            
        }

        /// <summary>
        /// Refreshes the instrument list. Work runs on a BackgroundWorker, and only the final list
        /// update runs on the UI thread.
        /// </summary>
        void button_Discover_OnClick(object sender, RoutedEventArgs e)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (object o, DoWorkEventArgs ea) => {                              

                    // Stays empty when network discovery is skipped or times out, and then only
                    // virtual instruments are listed.
                    List<IInstrumentToken> tokens = new List<IInstrumentToken>();

                    if (!HAS_INSTRUMENT_DISCOVERY_UNDERLYING_ERROR) {
                        
                        ProgressControl.SetMarqueeStyle("Discovering instruments...\r\n\r\nIf your instrument is connected directly\r\nto the computer please allow 1-2 minutes \r\nfor AutoIP addresses to be assigned.\r\n");

                        // Cancelling from the progress control ends the delay below early. WhenAny
                        // then returns the delay task, and the cancellation branch runs.
                        CancellationToken cancellation = ProgressControl.GetCancellationToken();
                        
                        // Captured here so that later subnet checks compare against the adapters
                        // as they were during this discovery.
                        localIPInformation = GetLocalIPInformation();

                        // Discovery runs on the thread pool, while this worker thread blocks on
                        // WhenAny(...).Result until discovery or the delay finishes.
                        var discoverTask = Task<List<IInstrumentToken>>.Run(() => {
                            InstrumentDiscovery discovery = new InstrumentDiscovery();
                            return discovery.Discover();                           
                         });

                        // 300 sec = 5 min
                        if (Task.WhenAny(discoverTask, Task.Delay(300000, cancellation)).Result == discoverTask) {
                            // If discovery threw, Result rethrows here inside DoWork. The worker
                            // then completes with that error, and its completion handler only
                            // resets IsBusy.
                            tokens = discoverTask.Result;


                        }
                        else {
                            // On cancel the method returns before the UI list is touched, so the
                            // previous grid contents, virtual entries included, remain.
                            if (cancellation.IsCancellationRequested) {
                                MessageBox.Show("Instrument discover cancelled.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            else {
                                // Reached when the five-minute delay elapses first without a
                                // cancel request.
                                HAS_INSTRUMENT_DISCOVERY_UNDERLYING_ERROR = true;
                            }
                        }

                    }

                    // Shown both on the timeout that sets the flag and on every later discovery in
                    // the process.
                    if (HAS_INSTRUMENT_DISCOVERY_UNDERLYING_ERROR) {
                        MessageBox.Show("A possible problem with the underlying network adapters was detected.\r\nRestarting the program or the computer may fix this.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);                        
                    }

                    // The virtual instruments (the configurations in the virtual-instrument folder) close the list.
                    List<IInstrumentToken> virtualTokens = new List<IInstrumentToken>();
                    // A failure to list virtual instruments is only logged; the network results
                    // are still shown.
                    try {
                        virtualTokens = vInstrumentDiscovery.Discover();
                    } catch (Exception ex) {
                        log.Warn(ex);
                    }
                
                    // The bound collection is changed on the UI thread. Invoke waits for that, so
                    // the worker completes only after the grid has been refilled.
                    this.Dispatcher.Invoke((Action)(() => {

                        discoverdInstrumentTokens.Clear();
                        incompatibleInstrumentlist.Clear();

                        foreach (IInstrumentToken t in tokens) {
                        
                            // A token goes into the first block only if its frequency is in
                            // SUPPORT_FREQUENCES and IsCompatibleFirmwareVersion accepts it. All
                            // others are remembered as incompatible and appended after the whole
                            // compatible block.
                            if (SUPPORT_FREQUENCES.Contains(t.Frequency) && IsCompatibleFirmwareVersion(t)) {
                                discoverdInstrumentTokens.Add(t); 
                            } else {
                                incompatibleInstrumentlist.Add(t);
                            }                       
                        }

                        foreach (IInstrumentToken t in incompatibleInstrumentlist) {
                            discoverdInstrumentTokens.Add(t);
                        }

                        foreach (IInstrumentToken t in virtualTokens) {
                            discoverdInstrumentTokens.Add(t);
                        }

                    }));                
            };

            // Raised on the UI thread, because the worker was started from it. It also runs after
            // a cancel or an exception in DoWork.
            worker.RunWorkerCompleted += (object o, RunWorkerCompletedEventArgs ea) => {
                IsBusy = false;
            };

            // Set before the worker starts, so the busy state is visible while discovery runs.
            IsBusy = true;

            // Clearing the selection empties SelectedIP and disables Connect until the user picks
            // a row or types an address.
            SelectedToken = null;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the state summary shown in the stop prompts. Each line starts with "\n\r" and
        /// uses a tab between label and value.
        /// </summary>
        private string FormatStateInfo(BBPStateEx state) {

            // Local clock minus instrument clock, so positive seconds mean the instrument is
            // behind. Convert.ToInt32 rounds to the nearest whole second, for example 12.6 s shows
            // as 13.
            TimeSpan driftEp = DateTime.Now - state.CurrentTime;

            string stateInfo = "";

            stateInfo += "\n\rInstrument mode:\t" + state.Mode.GetDescription();
            stateInfo += "\n\rCurrent time:\t" + state.CurrentTime.ToString();
            stateInfo += "\n\rClock drift:\t" + Convert.ToInt32(driftEp.TotalSeconds).ToString() + " sec";

            if (state.Mode == BBPMode.ConfirmationDeploymentMode || state.Mode == BBPMode.DeploymentMode || state.Mode == BBPMode.ConfirmationPreDeploymentMode || state.Mode == BBPMode.PreDeploymentMode) {
                // The sign of DeploymentTime tells the direction: positive is seconds since start,
                // negative is seconds until start. Example: -5400 gives "Time to start: 01:30:00".
                // A value of 0 adds neither line.
                Int32 plannedDeploymentStartTimeEp = Math.Abs(state.DeploymentTime);
                if (state.DeploymentTime > 0) {
                    stateInfo += "\n\rTime since start:\t" + TimeSpan.FromSeconds(plannedDeploymentStartTimeEp).ToString();
                }
                if (state.DeploymentTime < 0) {
                    stateInfo += "\n\rTime to start:\t" + TimeSpan.FromSeconds(plannedDeploymentStartTimeEp).ToString();
                }
            }
            else if (state.Mode == BBPMode.ConfirmationMeasurementMode || state.Mode == BBPMode.MeasurementMode) {
                // Measurement time is only shown when positive.
                if (state.MeasurementTime > 0) {
                    stateInfo += "\n\rTime since start:\t" + TimeSpan.FromSeconds(state.MeasurementTime).ToString();
                }                
            }
            
            stateInfo += "\n\rWakeup reason:\t" + state.Wakeup.GetDescription();
            stateInfo += "\n\r";

            return stateInfo;
        }

        /// <summary>
        /// Asks the update service about the token's name. A non-null result text is shown, and the
        /// user may open the download location it returns. With auto set, a result that has no
        /// usable location is not shown at all.
        /// </summary>
        private void CheckForUpdatesFW(IInstrumentToken token, bool auto = false) {

            string url = "http://www.vendor-updates.example/lib/update-1/update-file";

            UpdateChecker updateChecker = new UpdateChecker(url);

            // A null token returns before any request is made.
            if (token == null) {
                return;
            }

            string result = updateChecker.CheckForUpdates(token.Name, "0.0.0", "2.0", "0");

            if (result != null) {
                string resultUrl = updateChecker.GetUrl();
                // Only absolute http or https locations are handed to the shell. Anything else is
                // logged and treated as having no download.
                if (resultUrl != null && !IsWebUrl(resultUrl)) {
                    log.Warn("Ignoring firmware download location that is not an http or https URL: " + resultUrl);
                    resultUrl = null;
                }
                // In interactive use a message without a download is still shown, and OK then only
                // closes it.
                if (resultUrl == null & auto) {
                    return;
                }

                if (resultUrl != null) {
                    result += "\r\n\r\nPress OK to download.";
                }
                MessageBoxResult dialogResult = MessageBox.Show(result, "Firmware download", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                if (dialogResult == MessageBoxResult.OK) {
                    if (resultUrl != null) {
                        // UseShellExecute opens the URL with the system's default handler for that
                        // scheme.
                        Process.Start(new ProcessStartInfo(resultUrl) { UseShellExecute = true });
                    }
                }
            }
        }

        private static bool IsWebUrl(string url) {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Serial counterpart of the network connect. It runs no firmware, FTP, DVL or license
        /// checks and saves no connection history.
        /// </summary>
        private void ConnectSerial() {

            // A non-numeric baud rate makes Convert.ToInt32 throw FormatException before any
            // connection attempt.
            IInstrument instrument = new Instrument(SerialPort, Convert.ToInt32(BaudRate), 10);
            instrument.SetCredentials(Username, Password);

            // Helper.FirmwareVersion is static state used when connecting. With no token on the
            // serial path, the bundled version for the 1000 model is assumed.
            Helper.FirmwareVersion = coreContext.BUNDLED_FIRMWARE_SIG1000;

            // Disposing WaitCursor at the end of the using restores the cursor, including on the
            // early returns inside it.
            using (new WaitCursor()) {

                Stopwatch connectTime = System.Diagnostics.Stopwatch.StartNew();
                connectTime.Start();

                try
                {
                    // The catch order maps failures to messages. IOException reports the
                    // instrument as in use, and SerialPortException shows the port and the driver
                    // message. Any other exception is logged as an error with the same text.
                    instrument.Connect(false, true);
                }
                catch (IOException e) {
                    log.Warn(e);
                    MessageBox.Show("Instrument is in use.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                catch (SerialPortException e) {
                    log.Warn(e);
                    MessageBox.Show(String.Format("Failed to connect to instrument on {0}." + Environment.NewLine + Environment.NewLine + "{1}", SerialPort.ToString(), e.Message), "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);                    
                    return;
                } catch (Exception e) {
                    log.Error(e);
                    MessageBox.Show(String.Format("Failed to connect to instrument on {0}." + Environment.NewLine + Environment.NewLine + "{1}", SerialPort.ToString(), e.Message), "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                BBPStateEx state = instrument.BbpStateEx;
                string stateInfo = FormatStateInfo(state);

                // If the instrument is deployed, Yes stops it and the connection goes on. No
                // disconnects and leaves this window open.
                if (instrument.Deployed) {
                    if (MessageBox.Show("The instrument is measuring.\r\n" + stateInfo + "\r\nAre you sure you want to stop?", "Signature Deployment", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                        instrument.Stop(true);                        
                    } else {
                        instrument.Disconnect();
                        return;
                    }
                }

                // Set before Close, so the opener can read it as soon as ShowDialog returns.
                connectedInstrument = instrument;
                
                this.Close();
                connectTime.Stop();
            }
        }

        /// <summary>
        /// Resets the credentials to the defaults before showing the dialog, so a cancelled dialog
        /// leaves the defaults in place. Returns true only when the dialog result is true. The
        /// message, for example a credential error text, is shown in the dialog.
        /// </summary>
        private bool GetLogin(string message = "") {
            Username = "calsatra";
            Password = "";
            LoginWindow loginWindow = new LoginWindow(Username, message) {
                Owner = this
            };
            if (loginWindow.ShowDialog().GetValueOrDefault()) {
                Username = loginWindow.Username;
                Password = loginWindow.Password;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Main connect path. It first builds an Instrument from the selected token or the typed
        /// address, or turns the user away with guidance. It then records history, connects with a
        /// credential retry loop, clears a running deployment or FTP session, and closes with the
        /// instrument stored.
        /// </summary>
        private void button_Connect_OnClick(object sender, RoutedEventArgs e)
        {
            // The login prompt comes before any serial or network attempt, and cancelling it
            // aborts.
            if (SelectedToken != null && SelectedToken.PasswordProtected) {
                if (!GetLogin()) {
                    return;
                }
            }

            // If the box is checked but the text is not a COM port name, the code falls through to
            // the network path below.
            if (SerialPortCheckBox.IsChecked == true) {
                if (IsValidSerialPort(SerialPort)) {
                    ConnectSerial();
                    return;
                }
            }

            IInstrument instrument = null;

            Stopwatch connectTime = System.Diagnostics.Stopwatch.StartNew();
            connectTime.Start();

            using (new WaitCursor()) {

                if (SelectedToken != null) {
                
                    // Virtual tokens skip the name, firmware and subnet checks.
                    if (SelectedToken is VirualInstrumentToken) {
                        try {
                            instrument = SelectedToken.GetInstrument();
                        } catch (Exception ex) {
                            log.Warn(ex);
                            MessageBox.Show("Failed to create virtual instrument.\r\n\r\n" + ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }

                    } else {
                        if (!InstrumentNameCompatible(SelectedToken)) {
                            MessageBox.Show("This is not recognized as a Signature instrument.\r" + "Expected name is Signature" + SelectedToken.Frequency.ToString() + ".", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        } else if (incompatibleInstrumentlist.Contains(SelectedToken)) {
                            if (SUPPORT_FREQUENCES.Contains(SelectedToken.Frequency)) {

                                if (IsCompatibleFirmwareVersion(selectedToken)) {
                                    MessageBox.Show("The Signature Deployment software supports this instrument.\r" + "Please contact Calsatra to get help.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                                }
                                else {
                                    // Bottom-track firmware is refused outright, before any
                                    // upgrade is offered.
                                    if (Helper.IsBottomtrackFirmwareVersion(selectedToken.FirmwareVersion)) {
                                        MessageBox.Show("The Signature Deployment software cannot be used with a Signature VM instrument.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
                                        return;
                                    }

                                    // Set once a firmware file is chosen; the download offer below
                                    // is then skipped.
                                    bool hasShownFileDialog = false;

                                    string promptMessage = "The instrument firmware version is incompatible or too old.\r\n\r\n";
                                    promptMessage += "Compatible firmware can be found here:\r\n" + coreContext.FirmwarePath + "\r\nor in your default Download folder if recently downloaded.\r\n\r\n";
                                    promptMessage += "Do you want to upgrade?\r\n\r\n";

                                    MessageBoxResult dialogResult = MessageBox.Show(promptMessage, "Firmware check", MessageBoxButton.YesNo, MessageBoxImage.Question);
                                    if (MessageBoxResult.Yes == dialogResult) {


                                        // A second confirmation. Answering No returns without
                                        // offering a download.
                                        if (MessageBox.Show(this, "Please be aware that this will delete\r\nall data stored in the instrument.\r\n\r\nDo you want to continue?", "Firmware upgrade", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No) {
                                            return;
                                        }


                                        System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                                        openFileDialog.Multiselect = false;
                                        openFileDialog.Filter = "AD2CP Firmware (*.ad2)|*.ad2";
                                        openFileDialog.InitialDirectory = coreContext.FirmwarePath;
                                        
                                        if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                            hasShownFileDialog = true;

                                            ProgressWindow progressWindow = new ProgressWindow();
                                            progressWindow.Owner = this;
                                            progressWindow.Title = "Firmware upgrade";

                                            // The upgrade runs asynchronously against the token's
                                            // IP. The Progress<T> is created here on the UI
                                            // thread, so its callbacks run on that thread and can
                                            // update the progress window.
                                            instrumentService.UpgradeFirmwareAsync(selectedToken.IpAddress, openFileDialog.FileName, CancellationToken.None,
                                            new Progress<UpgradeProgress>(upgradeProgress => {
                                                progressWindow.Update(Math.Round(upgradeProgress.ProgressInPercent, 2), upgradeProgress.UpgradeStateType.ToString());
                                            })).ContinueWith(t => {
                                                this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                                                    progressWindow.Close();
                                                    if (t.Status == TaskStatus.RanToCompletion && t.Result) {
                                                        MessageBox.Show("Firmware upgrade is completed.");
                                                    } else {
                                                        if (t.Exception != null) {
                                                            log.Error(t.Exception);
                                                        }
                                                        MessageBox.Show("Firmware upgrade failed.", "Firmware upgrade", MessageBoxButton.OK, MessageBoxImage.Hand);
                                                    }
                                                    button_Discover_OnClick(null, null);
                                                }));
                                            });

                                            // Modal, so this handler waits here until the
                                            // continuation closes the window.
                                            progressWindow.ShowDialog();
                                        }                                    
                                    }

                                    // Offered when the upgrade was declined or the file dialog was
                                    // cancelled.
                                    if (!hasShownFileDialog && MessageBoxResult.Yes == MessageBox.Show("Do you want to download the latest\r\nfirmware version from Calsatra?\r\n\r\nYour computer must be connected to the Internet\r\nin order to download the firmware.", "Firmware check", MessageBoxButton.YesNo, MessageBoxImage.Question)) {
                                        CheckForUpdatesFW(SelectedToken);
                                    }
                                }
                            } else {
                                MessageBox.Show("The Signature Deployment software does not support the instrument frequency.", "", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            }

                            return;
                        } else if (!InLocalSubnet(SelectedToken.IpAddress, SelectedToken.Netmask)) {
                            NetworkConfigWindow networkConfigWindow = new NetworkConfigWindow(SelectedToken.MacAddress, false);

                            if (networkConfigWindow.ShowDialog().GetValueOrDefault()) {
                                instrument = new Instrument(IPAddress.Parse(networkConfigWindow.IpAddress), 10);
                                instrument.SetCredentials(Username, Password);
                            } else {
                                return;
                            }
                        } else {
                            instrument = SelectedToken.GetInstrument();
                        }
                    }

                } else {
                    
                    // Typed-address path. Text that does not look like a dotted quad is resolved
                    // by DNS, and the first returned address replaces the field directly. This
                    // bypasses the setter, so nothing is notified and ConnectionEnabled is
                    // unchanged, but the getter and the history now give the resolved address.
                    if (!IsValidIp(selectedIP)) {
                        try {
                            IPHostEntry entry = Dns.GetHostEntry(selectedIP);
                            if (entry.AddressList.Length > 0) {       
                                selectedIP = entry.AddressList[0].ToString();
                            }                           
                        }
                        catch (Exception) {
                            // Any exception from DNS resolution ends in this message.
                            MessageBox.Show(String.Format("{0} is not a valid host name.", SelectedIP), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                    }

                    IPAddress iPAddress;
                    // Still needed because ipAddressRegex also passes text such as a URL
                    // containing an address. IPAddress.TryParse rejects that, and the invalid-IP
                    // message is shown.
                    if (IPAddress.TryParse(SelectedIP, out iPAddress)) {                        
                        instrument = new Instrument(iPAddress, 10);
                        instrument.SetCredentials(Username, Password);
                    } else {
                        MessageBox.Show(String.Format("{0} is not a valid IP address.", SelectedIP), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }

                // The driver needs a firmware version before Connect: the token's own version, or
                // the bundled 1000 version for a typed address.
                Helper.FirmwareVersion = (SelectedToken != null) ? SelectedToken.FirmwareVersion : coreContext.BUNDLED_FIRMWARE_SIG1000;
            }

            // Only one entry is removed when the count goes over 100. With 101 entries one is
            // dropped and one may be added, so the list settles at 101.
            if (ConnectionHistory.Count > 100) {
                ConnectionHistory.RemoveAt(0);
            }

            // Known addresses are not re-added, so their position is unchanged. Empty text is
            // never stored.
            if (!string.IsNullOrEmpty(SelectedIP) && !ConnectionHistory.Contains(SelectedIP)) {
                ConnectionHistory.Add(SelectedIP);
            }

            // The next Up key starts again at the newest entry.
            oldConnectionIndex = 0;

            {
                // Retry loop. A credential rejection loops after a successful new login, any other
                // exception returns, and success breaks out.
                while (true) {
                    try {
                        using (new WaitCursor()) {
                            // Applied on every pass, so credentials entered through GetLogin in
                            // the previous pass are used.
                            instrument.SetCredentials(Username, Password);
                            instrument.Connect(false, true);
                        }
                    } catch (IOException ex) {
                        log.Warn(ex);
                        MessageBox.Show("Instrument is in use.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    } catch (SocketException ex) {
                        log.Warn(ex);
                        MessageBox.Show(String.Format("Failed to connect to instrument with IP {0}." + Environment.NewLine + Environment.NewLine + "{1}", instrument.IP.ToString(), ex.Message), "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    } catch (InvalidCredentialException ex) {
                        log.Error(ex);
                        if (!GetLogin(ex.Message)) {
                            return;
                        }
                        continue;
                    }
                    catch (Exception ex) {
                        log.Error(ex);
                        // The format request is recognised from the exception message text. After
                        // the format, or a failed format, the instrument is disconnected and the
                        // method returns, so the user has to connect again.
                        if (ex.Message.ToLower().Contains("format required")) {
                            MessageBoxResult dialogResult2 = MessageBox.Show(this, "The instrument firmware has been upgraded.\r\n\r\nThis requires the SD card to be formatted.\r\n\r\nThe format process may take a few minutes\r\ndepending on the size of the recorder\r\n\r\nClick OK to start formatting.", "Format recorder", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                            if (MessageBoxResult.OK != dialogResult2) {
                                instrument.Disconnect();
                                return;
                            }
                            // The wait cursor is overridden for the long format and cleared in
                            // both outcomes before any message box is shown.
                            Mouse.OverrideCursor = Cursors.Wait;

                            try {
                                instrument.FormatRecorder(true);
                                instrument.SaveDefaults();
                                Mouse.OverrideCursor = null;
                                MessageBox.Show("Recorder format completed.", "Format recorder", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                            }
                            catch (Exception formatEx) {
                                log.Error(formatEx);

                                Mouse.OverrideCursor = null;
                                MessageBox.Show("Recorder format failed" + Environment.NewLine + Environment.NewLine + formatEx.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
                            }

                            instrument.Disconnect();
                        }
                        else {
                            MessageBox.Show(String.Format("Failed to connect to instrument with IP {0}." + Environment.NewLine + Environment.NewLine + "{1}", instrument.IP.ToString(), ex.Message), "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                        return;
                    }
                    break;
                }
            }
                

            using (new WaitCursor())
            { 
                BBPStateEx state = instrument.BbpStateEx;                
                string stateInfo = FormatStateInfo(state);

                // A deployed instrument is stopped only on Yes. A failed stop is reported and the
                // method returns; No disconnects and returns.
                if (instrument.Deployed) {
                    
                    if (MessageBox.Show("The instrument is measuring.\r\n" + stateInfo + "\r\nAre you sure you want to stop?", "Signature Deployment", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                        try {
                            instrument.Stop(true);
                        } catch (Exception ex) {
                            log.Error(ex);
                            MessageBox.Show(String.Format("Failed to stop instrument with IP {0}." + Environment.NewLine + Environment.NewLine + "{1}", instrument.IP.ToString(), ex.Message), "", MessageBoxButton.OK, MessageBoxImage.Hand);
                            return;
                        }
                    } else {
                        instrument.Disconnect();
                        return;
                    }
                }
                else if (instrument.BbpStateEx.Mode == BBPMode.NetworkFtpMode) {
                    if (MessageBox.Show("The instrument is in FTP mode.\r\n" + stateInfo + "\r\nDo you want to stop the FTP session?", "Signature Deployment", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                        instrument.StopFtpSession();
                    } else {
                        instrument.Disconnect();
                        return;
                    }
                }

                // DVL instruments are refused only after connecting, and are disconnected.
                if (instrument.IsAnyDvl()) {
                    MessageBox.Show("The Signature Deployment software does not support DVL instruments.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
                    instrument.Disconnect();
                    return;
                }

                // Only shows warnings; the connection goes on whatever it finds.
                CheckLicenses(instrument);

                connectedInstrument = instrument;
                
                this.Close();
                connectTime.Stop();
            }                     
        }

        /// <summary>
        /// Returns this host's IPv4 addresses that DNS lists for its own name, each with the
        /// interface data that carries its mask.
        /// </summary>
        private UnicastIPAddressInformation[] GetLocalIPInformation()
        {
            List<UnicastIPAddressInformation> result = new List<UnicastIPAddressInformation>();
            IPAddress[] localIps = Dns.GetHostEntry(Dns.GetHostName()).AddressList.Where(x => x.AddressFamily == AddressFamily.InterNetwork).ToArray();
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Each interface's IPv4 unicast entry is kept only when its address also appears
                // in the DNS list. That gives an address-plus-IPv4Mask pair for each one, for
                // subnet tests.
                foreach (UnicastIPAddressInformation addr in netInterface.GetIPProperties().UnicastAddresses.Where(addr => addr.Address.AddressFamily == AddressFamily.InterNetwork))
                {
                    if (localIps.Contains(addr.Address))
                    {
                        result.Add(addr);
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Decides whether a token may be listed as compatible. Firmware family is checked before
        /// name, so family wins. DVL and NLR firmware are always rejected. A name matching none of
        /// the four listed models, such as a 75 or 1000 unit, is judged against the 1000 minimum.
        /// Each test uses &gt;=, so a version equal to its minimum passes.
        /// </summary>
        private bool IsCompatibleFirmwareVersion(IInstrumentToken token)
        {
            // Bottom-track firmware is accepted only when the name contains the 100 model name and
            // the version meets its bottom-track minimum.
            if (Helper.IsBottomtrackFirmwareVersion(token.FirmwareVersion)) {
                if (token.Name.Contains("Signature100") && token.FirmwareVersion >= coreContext.MIN_FIRMWARE_SIG100_BT) {
                    return true;
                } else {
                    return false;
                }
            } else if (Helper.IsDvlFirmwareVersion(token.FirmwareVersion)) {
                return false;
            } else if (Helper.IsNlrFirmwareVersion(token.FirmwareVersion)) {
                return false;
            } else if (Helper.IsIceFirmwareVersion(token.FirmwareVersion)) {
                // Ice firmware below its minimum falls through to the final false.
                if (token.FirmwareVersion >= coreContext.MIN_FIRMWARE_ICE) {
                    return true;
                }
            } else if (token.Name == "Signature55") {
                if (token.FirmwareVersion >= coreContext.MIN_FIRMWARE_SIG55) {
                    return true;
                }
            } else if (token.Name == "Signature100") {
                if (token.FirmwareVersion >= coreContext.MIN_FIRMWARE_SIG100) {
                    return true;
                }
            } else if (token.Name == "Signature250") {
                if (token.FirmwareVersion >= coreContext.MIN_FIRMWARE_SIG250) {
                    return true;
                }
            } else if (token.Name == "Signature500") {
                if (token.FirmwareVersion >= coreContext.MIN_FIRMWARE_SIG500) {
                    return true;
                }
            } else if (token.FirmwareVersion >= coreContext.MIN_FIRMWARE_SIG1000) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same shape as IsCompatibleFirmwareVersion, but with strict &lt; against the bundled
        /// versions. Ice firmware is never reported as older, and a version equal to the bundled
        /// one is not older.
        /// </summary>
        private bool IsOlderThanBundledFirmwareVersion(IInstrumentToken token)
        {
            if (Helper.IsBottomtrackFirmwareVersion(token.FirmwareVersion)) {
                if (token.Name.Contains("Signature100") && token.FirmwareVersion < coreContext.BUNDLED_FIRMWARE_SIG100_BT) {
                    return true;
                }
                else {
                    return false;
                }
            } else if (Helper.IsIceFirmwareVersion(token.FirmwareVersion)) {
                return false;
            } else if (token.Name == "Signature55") {
                if (token.FirmwareVersion < coreContext.BUNDLED_FIRMWARE_SIG55) {
                    return true;
                }
            } else if (token.Name == "Signature100") {
                if (token.FirmwareVersion < coreContext.BUNDLED_FIRMWARE_SIG100) {
                    return true;
                }
            } else if (token.Name == "Signature250") {
                if (token.FirmwareVersion < coreContext.BUNDLED_FIRMWARE_SIG250) {
                    return true;
                }
            } else if (token.Name == "Signature500") {
                if (token.FirmwareVersion < coreContext.BUNDLED_FIRMWARE_SIG500) {
                    return true;
                }
            } else if (token.FirmwareVersion < coreContext.BUNDLED_FIRMWARE_SIG1000) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses one of three fixed threshold versions by firmware family, and reports true when
        /// the token's firmware is strictly below it.
        /// </summary>
        private bool IsOldLicenseSchemeFirmwareVersion(IInstrumentToken token) {

            Version licenseSchemeVersion;

            if (Helper.IsBottomtrackFirmwareVersion(token.FirmwareVersion)) {
                licenseSchemeVersion = new Version("3000.0");
            }
            else if (Helper.IsIceFirmwareVersion(token.FirmwareVersion)) {
                licenseSchemeVersion = new Version("7016.0");
            }
            else {
                licenseSchemeVersion = new Version("2202.3");
            }

            if (token.FirmwareVersion < licenseSchemeVersion) {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Runs only for firmware on the older license scheme. Burst5Beams without VerticalVelocity
        /// is flagged on 500 and 1000 units, and IceMeasurement without Altimeter on 100, 250 and
        /// 500 units. A missing partner license only logs and shows a warning, and the method
        /// returns true in every case.
        /// </summary>
        private bool CheckLicenses(IInstrument instrument) {


            if (IsOldLicenseSchemeFirmwareVersion(instrument.GetToken())) {
                if (instrument.Configuration.BBPInfo.Sensors.Frequency == 500 || instrument.Configuration.BBPInfo.Sensors.Frequency == 1000) {
                    if (LicenseChecker.HasLicense(instrument, Driver.AD2CP.Instrument.License.Burst5Beams)) {
                        if (!LicenseChecker.HasLicense(instrument, Driver.AD2CP.Instrument.License.VerticalVelocity)) {
                            String text = "Burst mode using 5 beams requires Vertical velocity license.\r\n\r\nPlease contact Calsatra for support.";
                            log.Warn(text);
                            MessageBox.Show(text, "License check", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
                if (instrument.Configuration.BBPInfo.Sensors.Frequency == 100 || instrument.Configuration.BBPInfo.Sensors.Frequency == 250 || instrument.Configuration.BBPInfo.Sensors.Frequency == 500) {
                    if (LicenseChecker.HasLicense(instrument, Driver.AD2CP.Instrument.License.IceMeasurement)) {
                        if (!LicenseChecker.HasLicense(instrument, Driver.AD2CP.Instrument.License.Altimeter)) {
                            String text = "Ice measurements mode requires Altimeter license.\r\n\r\nPlease contact Calsatra for support.";
                            log.Warn(text);
                            MessageBox.Show(text, "License check", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Gives the version text shown in the "new firmware available" tooltip. It chooses the
        /// constant by firmware family and then by exact name, in the same order as
        /// IsOlderThanBundledFirmwareVersion.
        /// </summary>
        private string GetBundledFirmwareVersion(IInstrumentToken token)
        {
            if (Helper.IsBottomtrackFirmwareVersion(token.FirmwareVersion)) {
                if (token.Name.Contains("Signature100")) {
                    return coreContext.BUNDLED_FIRMWARE_SIG100_BT.ToString_();
                }

                return coreContext.MIN_FIRMWARE_BT.ToString_();
            } else if (Helper.IsIceFirmwareVersion(token.FirmwareVersion)) {
                return coreContext.BUNDLED_FIRMWARE_ICE.ToString_();

            } else if (token.Name == "Signature55") {
                return coreContext.BUNDLED_FIRMWARE_SIG55.ToString_();
            } else if (token.Name == "Signature100") {
                return coreContext.BUNDLED_FIRMWARE_SIG100.ToString_();
            } else if (token.Name == "Signature250") {
                return coreContext.BUNDLED_FIRMWARE_SIG250.ToString_();
            } else if (token.Name == "Signature500") {
                return coreContext.BUNDLED_FIRMWARE_SIG500.ToString_();
            } else {
                return coreContext.BUNDLED_FIRMWARE_SIG1000.ToString_();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate to invoke.
        /// </summary>
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Colours a row and sets its tooltip. Grid rows can be reused for other items, so the
        /// defaults are reset on every call before the checks. The first matching rule wins, in
        /// this order: virtual, incompatible, other subnet, name mismatch, older firmware,
        /// password. A compatible local row keeps the defaults and gets no tooltip.
        /// </summary>
        private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e) {
            DataGridRow row = e.Row;

            IInstrumentToken token = row.DataContext as IInstrumentToken;

            row.Background = new SolidColorBrush(Color.FromRgb(97, 97, 97));
            row.Foreground = new SolidColorBrush(Color.FromRgb(251, 251, 251));
            row.ToolTip = null;


            if (token is VirualInstrumentToken) {
                row.Background = new SolidColorBrush(Color.FromRgb(40, 40, 39));
                row.Foreground = Brushes.Black;
                row.ToolTip = "Use the virtual instrument to test off-line configurations.\r";
            }
            else if (incompatibleInstrumentlist.Contains(token)) {
                row.Background = new SolidColorBrush(Color.FromRgb(255, 196, 0));
                row.Foreground = Brushes.Black;

                // An incompatible token with a supported frequency gets a firmware-specific
                // tooltip. One with an unsupported frequency gets a tooltip naming that frequency
                // in kHz.
                if (SUPPORT_FREQUENCES.Contains(token.Frequency)) {
                    if (Helper.IsBottomtrackFirmwareVersion(token.FirmwareVersion)) {
                        row.ToolTip = "The Signature Deployment software cannot be used with a Signature VM instrument.";
                    } else if (!IsCompatibleFirmwareVersion(token)) {
                        row.ToolTip = "The instrument firmware version is incompatible or too old.\r\nDouble-click to upgrade to the latest version.";
                    } else {
                        row.ToolTip = "This instrument is not supported.\r\nPlease contact Calsatra.";
                    }
                    
                } else {
                    row.ToolTip = token.Frequency.ToString() + " kHz is not supported. ";
                }
            }
            else if (!InLocalSubnet(token.IpAddress, token.Netmask)) {
                row.Background = Brushes.LightCoral;
                row.Foreground = Brushes.Black;
                row.ToolTip = "The instrument is in a different subnet.\r" + "Connect or right-click to set its network configuration.";
            } else if (!InstrumentNameCompatible(token)) {
                row.Background = Brushes.LightCoral;
                row.Foreground = Brushes.Black;
                row.ToolTip = "This is not recognized as a Signature instrument.\r" +  "Expected name is Signature" + token.Frequency.ToString() + ".";
            } else if (IsOlderThanBundledFirmwareVersion(token)) {
                row.Background = new SolidColorBrush(Color.FromRgb(255, 196, 0));
                row.Foreground = Brushes.Black;
                row.ToolTip = "A new instrument firmware version (v" + GetBundledFirmwareVersion(token) + ") is available.\r" + "Connect to the instrument and use the Firmware Upgrade\r" + "command in the Instrument menu to upgrade.";
            } else if (token.PasswordProtected) {
                row.Background = new SolidColorBrush(Color.FromRgb(255, 196, 0));
                row.Foreground = Brushes.Black;
                row.ToolTip = "The instrument is password protected.";
            } 
        }

        /// <summary>
        /// The comparisons are case-insensitive. Any name containing LADCP is refused first.
        /// Otherwise the name must contain the model prefix followed by the token's frequency, for
        /// example a frequency of 500 and a name that has the prefix then "500 #7".
        /// </summary>
        private bool InstrumentNameCompatible(IInstrumentToken token) {
            if (token.Name.ToUpper().Contains("LADCP", StringComparison.OrdinalIgnoreCase)) {
                return false;
            }

            return token.Name.ToLower().Contains("Signature" + token.Frequency.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    

        /// <summary>
        /// True as soon as any local address shares a subnet with the remote address and mask, as
        /// judged by NetworkExtension.IsInSameSubnet. An empty local list gives false.
        /// </summary>
        private bool InLocalSubnet(IPAddress remoteIP, IPAddress remoteNetmask)
        {
            foreach (UnicastIPAddressInformation localIpInfo in localIPInformation)
            {
                if (NetworkExtension.IsInSameSubnet(localIpInfo.Address, localIpInfo.IPv4Mask, remoteIP, remoteNetmask))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when the loose pattern matches anywhere in the text.
        /// </summary>
        private bool IsValidIp(string text)
        {
            MatchCollection matches = ipAddressRegex.Matches(text);
            return (matches.Count > 0);
        }

        private bool IsValidSerialPort(string text) {
            MatchCollection matches = serialPortRegex.Matches(text);
            return (matches.Count > 0);
        }

        private bool IsValidHostname(string text)
        {
            MatchCollection matches = validHostnameRegex.Matches(text);
            return (matches.Count > 0);
        }

        /// <summary>
        /// Enter connects only when Connect is enabled. Focusing the button first takes focus from
        /// the text box, which raises its LostFocus handler and resets the history cursor.
        /// </summary>
        private void textBox_IP_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && connectionEnabled)
            {
                ButtonConnect.Focus();
                button_Connect_OnClick(null, null);
            }
        }

        /// <summary>
        /// Up and Down walk through the history when it is not empty. Example with three entries,
        /// starting at 0: Up moves to 1 and shows the newest, Up shows the middle entry, and Up
        /// shows the oldest, where the cursor stays. Down from 0 goes to -1, is raised to 1 and
        /// shows the newest.
        /// </summary>
        private void textBox_IP_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (ConnectionHistory.Count == 0) {
                return;
            }

            if (e.Key == Key.Up)
            {

                oldConnectionIndex++;
                if (oldConnectionIndex <1) {
                    oldConnectionIndex = 1;
                }
                if (oldConnectionIndex >ConnectionHistory.Count) {
                    oldConnectionIndex = ConnectionHistory.Count;
                }

                SelectedIP = ConnectionHistory[ConnectionHistory.Count - oldConnectionIndex];
            } else if (e.Key == Key.Down) {
                oldConnectionIndex--;
                if (oldConnectionIndex < 1) {
                    oldConnectionIndex = 1;
                }
                if (oldConnectionIndex > ConnectionHistory.Count) {
                    oldConnectionIndex = ConnectionHistory.Count;
                }

                SelectedIP = ConnectionHistory[ConnectionHistory.Count - oldConnectionIndex];
            }
        }

        private void textBox_SerialPort_OnKeyDown(object sender, KeyEventArgs e) {
            // Enter connects only when the typed text looks like a COM port name.
            if (e.Key == Key.Return && IsValidSerialPort(SerialPort)) {
                button_Connect_OnClick(null, null);
            }
        }

        /// <summary>
        /// Sets the field directly, so nothing is notified and SelectedIP and ConnectionEnabled
        /// keep their values. Connect then takes the typed-address path because SelectedToken is
        /// null.
        /// </summary>
        private void ipInput_OnGotMouseCapture(object sender, MouseEventArgs e) {
            selectedToken = null;
        }

        /// <summary>
        /// A double-click runs the same connect path as the button, using the current selection.
        /// </summary>
        private void dataGridCell_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            button_Connect_OnClick(null, null);
        }

        /// <summary>
        /// Opens a modal terminal over the serial port or to SelectedIP. IPAddress.Parse throws for
        /// a host name, and that error is caught and shown. The font chosen in the terminal is
        /// saved back after the window closes.
        /// </summary>
        private void ShowTerminalWindow(bool useSerialPort = false)
        {
            try
            {
                TerminalWindow terminalWindow = new TerminalWindow(coreContext);

                if (useSerialPort) {
                    terminalWindow.Init(SerialPort, Convert.ToInt32(BaudRate), "calsatra", "");
                } else {
                    terminalWindow.Init(IPAddress.Parse(SelectedIP), 9001, "calsatra", "");
                }

                terminalWindow.ShowDialog();

                TerminalFont = terminalWindow.TerminalFont;
            }
            catch (Exception e)
            {
                log.Warn(e);
                MessageBox.Show("Failed to open terminal window.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        public bool SaveFileFromUrl(string url, string path, string destinationFile, int timeoutInSeconds)
        {
            string response = string.Empty;

            string FileName = path;
            var client = new TcpClient();
            client.ReceiveTimeout = 5 * 1000;

            client.Connect("10.10.3.77", 80);
            var stream = client.GetStream();
            var writer = new StreamWriter(stream);
            writer.WriteLine(string.Format("GET {0} HTTP/1.1", FileName));
            writer.Flush();

            string line = string.Empty;

            var reader = new StreamReader(stream);
            do
            {
                line = reader.ReadLine();
                response += line;
            } while (line != null);

            client.Close();

            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://"+url+path);
            request.Method = WebRequestMethods.Ftp.DownloadFile;

            FtpWebResponse ftpResponse = (FtpWebResponse)request.GetResponse();
            Stream responseStream = ftpResponse.GetResponseStream();

            ftpResponse.Close();
            return true;
        }

        

        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        private void Completed(object sender, AsyncCompletedEventArgs e)
        {            
            MessageBox.Show("Download completed!");
        }

        /// <summary>
        /// Prefixes SelectedIP with the http scheme; a host name works as well as an address.
        /// </summary>
        private void OpenWebBrowser()
        {
            try
            {
                Process.Start(new ProcessStartInfo("http://" + SelectedIP) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                log.Warn(e);
                MessageBox.Show("Failed to open web browser.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        private void test(IDisposable instrument) { 
            
        }

        /// <summary>
        /// Opens its own short session to SelectedIP just for the log window, and disconnects after
        /// that window closes.
        /// </summary>
        private void ShowLog()
        {
            try {
                Instrument instrument = new Instrument(IPAddress.Parse(SelectedIP), 10);
                instrument.SetCredentials(Username, Password);

                Helper.FirmwareVersion = (SelectedToken != null) ? SelectedToken.FirmwareVersion : coreContext.BUNDLED_FIRMWARE_SIG1000;

                using (new WaitCursor()) {
                    instrument.Connect(false, true);
                }

                LogWindow logWindow = new LogWindow();
                logWindow.Owner = this;
                logWindow.Init(instrument, true);
                logWindow.ShowDialog();

                instrument.Disconnect();
            }
            catch (Exception e) {
                log.Warn(e);
                MessageBox.Show("Failed to show log files.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Downloads the support file and three log files from SelectedIP on a pool thread. A modal
        /// progress window stays up on the UI thread until the continuation closes it.
        /// </summary>
        private void GetSupportFile()
        {
            ProgressWindow progressWindow = new ProgressWindow() {
                Owner = this, Title = "Get Support & Log Files"
            };

            Task.Run(() => {

                try {
                    // Progress text is posted with BeginInvoke, because this code runs off the UI
                    // thread.
                    this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                        progressWindow.SetMarqueeStyle("Connecting. Please wait...");
                    }));

                    Instrument instrument = new Instrument(IPAddress.Parse(SelectedIP), 10);
                    instrument.SetCredentials(Username, Password);

                    Helper.FirmwareVersion = (SelectedToken != null) ? SelectedToken.FirmwareVersion : coreContext.BUNDLED_FIRMWARE_SIG1000;

                    instrument.Connect(false, true);

                    this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                        progressWindow.SetMarqueeStyle("Downloading support file. Please wait...");
                    }));

                    // Returns the name of the saved file, which is shown in the final message.
                    string supportFileName = instrument.GetSupportFile(coreContext.DownloadDataPath);

                    Thread.Sleep(1000);

                    // Log downloads are optional. A failure is logged, with the driver's error
                    // text added when the message contains "ERROR", and the support file is still
                    // reported as saved.
                    try {
                        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                            progressWindow.SetMarqueeStyle("Downloading system log file. Please wait...");
                        }));

                        instrument.DownloadLog(LogType.System, FileNameHelper.GenerateLogFilePath(coreContext.DownloadDataPath, LogType.System.ToString(), instrument.GetNickName()));

                        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                            progressWindow.SetMarqueeStyle("Downloading deployment log file. Please wait...");
                        }));

                        instrument.DownloadLog(LogType.Deployment, FileNameHelper.GenerateLogFilePath(coreContext.DownloadDataPath, LogType.Deployment.ToString(), instrument.GetNickName()));

                        this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(() => {
                            progressWindow.SetMarqueeStyle("Downloading instrument log file. Please wait...");
                        }));

                        instrument.DownloadLog(LogType.Instrument, FileNameHelper.GenerateLogFilePath(coreContext.DownloadDataPath, LogType.Instrument.ToString(), instrument.GetNickName()));

                    } catch (Exception e)
                    {
                        string info = e.Message;
                        // Only messages that mention an error trigger an extra query of the
                        // driver's last error.
                        if (e.Message.ToUpper().Contains("ERROR"))
                        {
                            string error = instrument.GetBaseDriver<IBBPDriver>().Cmd.GetError();
                            info = info + "\r\n" + error;
                        }
                        log.Error(info, e);
                    }

                    instrument.Disconnect();

                    MessageBox.Show(supportFileName + "\r\nsaved in\r\n" + coreContext.DownloadDataPath, "Get Support file", MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }
                catch (Exception e) {
                    log.Warn(e);

                    MessageBox.Show("Unable to download support file.", "Get Support file", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                }

            }).ContinueWith((t) => {
                // Runs whatever the task's outcome, so the progress window always closes.
                this.Dispatcher.BeginInvoke(new System.Windows.Forms.MethodInvoker(progressWindow.Close));
            });

            // Modal, so the method returns only after the background work has finished and closed
            // this window.
            progressWindow.ShowDialog();
        }

        /// <summary>
        /// Needs the instrument's MAC. It is taken from the selected token along with a subnet
        /// check; otherwise it is read by connecting to SelectedIP, and the subnet is assumed
        /// local. After OK in the dialog, discovery reruns to find the instrument again.
        /// </summary>
        private void OpenNetworkConfig()
        {
            try
            {
                byte[] macAddress = null;
                bool inLocalSubnet = true;

                if (SelectedToken != null) {
                    macAddress = SelectedToken.MacAddress;
                    inLocalSubnet = InLocalSubnet(SelectedToken.IpAddress, SelectedToken.Netmask);
                } else {
                    Instrument instrument = new Instrument(IPAddress.Parse(SelectedIP), 10);
                    instrument.SetCredentials(Username, Password);

                    Helper.FirmwareVersion = (SelectedToken != null) ? SelectedToken.FirmwareVersion : coreContext.BUNDLED_FIRMWARE_SIG1000;

                    instrument.Connect(false, true);
                    macAddress = instrument.Configuration.BoardInfo.MacAddr;
                    instrument.Disconnect();
                }

                if (macAddress != null) {
                    NetworkConfigWindow networkConfigWindow = new NetworkConfigWindow(macAddress, inLocalSubnet);

                    if (networkConfigWindow.ShowDialog().GetValueOrDefault())
                    {
                        ButtonDiscover.Focus();
                        button_Discover_OnClick(null, null);
                    }
                }
            }
            catch (Exception e)
            {
                log.Warn(e);
                MessageBox.Show("Failed to open network configuration.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Read-modify-write of the network configuration through a separate driver link to
        /// SelectedIP. The using disposes the link after the update.
        /// </summary>
        private void EnableTelnet()
        {
            try
            {
                using (SECDriver secDriver = new SECDriver(new TcpLink(new IPEndPoint(IPAddress.Parse(SelectedIP), 9003), SessionManagementType.NoNesting), 10))
                {
                    SECConfiguration secConfiguration = secDriver.GetNetworkConfig();
                    secConfiguration.EnableTelnet = 1;
                    secDriver.SetNetworkConfig(secConfiguration);
                    MessageBox.Show("Telnet is enabled.");
                }
            }
            catch (Exception e)
            {
                log.Warn(e);
                MessageBox.Show("Failed to enable Telnet.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Same sequence as EnableTelnet, but writes 0 to turn Telnet off.
        /// </summary>
        private void DisableTelnet()
        {
            try
            {
                using (SECDriver secDriver = new SECDriver(new TcpLink(new IPEndPoint(IPAddress.Parse(SelectedIP), 9003), SessionManagementType.NoNesting), 10))
                {
                    SECConfiguration secConfiguration = secDriver.GetNetworkConfig();
                    secConfiguration.EnableTelnet = 0;
                    secDriver.SetNetworkConfig(secConfiguration);
                    MessageBox.Show("Telnet is disabled.");
                }
            }
            catch (Exception e)
            {
                log.Warn(e);
                MessageBox.Show("Failed to disable Telnet.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The link is opened before the confirmation is shown and disposed whether or not the user
        /// confirms. A connection failure is reported with the same message as a failed reboot.
        /// </summary>
        private void Reboot()
        {
            try
            {
                using (SECDriver secDriver = new SECDriver(new TcpLink(new IPEndPoint(IPAddress.Parse(SelectedIP), 9003), SessionManagementType.NoNesting), 10)) {

                    if (MessageBox.Show(this, "Are you sure you want to reboot the instrument?\r\n\r\nReboot takes about 30 seconds. After that,\r\nclick Discover to re-locate the instrument.\r\n\r\nIP address may have changed during reboot.", 
                                       "Reboot instrument", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes) {
                        secDriver.Reboot();                        
                    }
                }                
            }
            catch (Exception e)
            {
                log.Warn(e);
                MessageBox.Show("Failed to reboot the instrument.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Connects to SelectedIP and copies its configuration into the virtual folder.
        /// vInstrumentDiscovery reads that folder, so the copy appears in the list at the next
        /// discovery.
        /// </summary>
        private void CreateVirtualInstrument()
        {
            try
            {
                using (new WaitCursor())
                {
                    Instrument instrument = new Instrument(IPAddress.Parse(SelectedIP), 10);
                    instrument.SetCredentials(Username, Password);

                    Helper.FirmwareVersion = (SelectedToken != null) ? SelectedToken.FirmwareVersion : coreContext.BUNDLED_FIRMWARE_SIG1000;

                    instrument.Connect(false, true);
                    VirtualModelHelper.CopyConfigToVInstrument(instrument, coreContext.VirtualConfigFolderPath);
                    instrument.Disconnect();
                    MessageBox.Show("The configuration was copied successfully.", "Virtual instrument", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception e)
            {
                log.Warn(e);
                MessageBox.Show("Failed to create virtual instrument.\r\n\r\n" + e.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// The Ctrl shortcuts work only while Connect is enabled. The modifier test is exact, so
        /// Ctrl+Shift+E does not count and goes to the base handler. Ctrl with any other key is not
        /// passed on.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {            
            if (ConnectionEnabled)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    if (e.Key == Key.E)
                    {
                        EnableTelnet();
                    }
                    else if (e.Key == Key.D)
                    {
                        DisableTelnet();
                    }
                    else if (e.Key == Key.V)
                    {
                        CreateVirtualInstrument();
                    }
                }
                else 
                {
                    base.OnKeyDown(e);
                }
            }
            else
            {
                base.OnKeyDown(e);
            }
        }
        /// <summary>
        /// Rescans the ports each time the list opens. InitComboBoxes then reselects the port saved
        /// in the context, which replaces the current pick unless the two are the same.
        /// </summary>
        private void SerialPortComboBox_DropDownOpened(object sender, EventArgs e) {
            InitComboBoxes();
        }
    }
}
