/*
 * Shows and edits the network settings of one instrument, selected by its MAC address. After the
 * window renders, it reads the instrument's configuration through the network driver, turns the
 * address, netmask and gateway into dotted strings for the bound properties, and reports the first
 * active IPv4 address of this PC. The window is its own DataContext, so each property setter
 * raises PropertyChanged for the bindings. OK writes the edited values back on a background
 * worker, reads the configuration back with retries, and closes the dialog when that work
 * completes.
 */
namespace Calsatra.SeaConfig.ViewControls
{
    using System;
    using System.Linq;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Calsatra.Driver.AD2CP.SECLocator;

    /// <summary>
    /// Interaction logic for NetworkConfigWindow.xaml
    /// </summary>
    public partial class NetworkConfigWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Set by the caller. When false, the window adds a note that the instrument is in another
        /// subnet.
        /// </summary>
        private bool inLocalSubnet;
        private readonly ISECNetworkDriver driver;
        /// <summary>
        /// Selects the instrument for every driver get and set call in this window.
        /// </summary>
        private byte[] instrumentMacAddress;
        /// <summary>
        /// Filled by the read on render. OK changes four fields of this same object and sends it
        /// back whole, so fields not shown in the window are written back as they were read.
        /// </summary>
        private NetworkConfiguration networkConfig;

        private bool isBusy;
        private bool enableDHCP;
        private string ipAddress;
        private string netmask;
        private string gateway;
        private string localIpAddress;
        private string localAdapter;

        #endregion

        public NetworkConfigWindow(byte[] instrumentMacAddress, bool inLocalSubnet = true)
        {
            this.InitializeComponent();

            this.inLocalSubnet = inLocalSubnet;

            // The window binds to its own properties, which is why each setter raises
            // PropertyChanged.
            this.DataContext = this;
            this.instrumentMacAddress = instrumentMacAddress;
            this.driver = new SECNetworkDriver();
        }

        #region event handlers

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        #endregion

        #region Public properties

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            // The event is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = this.PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }

            set
            {
                this.isBusy = value;
                this.OnPropertyChanged(nameof(this.IsBusy));
            }
        }

        public bool EnableDHCP
        {
            get
            {
                return this.enableDHCP;
            }

            set
            {
                this.enableDHCP = value;
                this.OnPropertyChanged(nameof(this.EnableDHCP));
            }
        }

        public string IpAddress
        {
            get
            {
                return this.ipAddress;
            }

            set
            {
                this.ipAddress = value;
                this.OnPropertyChanged(nameof(this.IpAddress));
            }
        }
        public string Netmask
        {
            get
            {
                return this.netmask;
            }

            set
            {
                this.netmask = value;
                this.OnPropertyChanged(nameof(this.Netmask));
            }
        }
        public string Gateway
        {
            get
            {
                return this.gateway;
            }

            set
            {
                this.gateway = value;
                this.OnPropertyChanged(nameof(this.Gateway));
            }
        }

        public string LocalIpAddress
        {
            get
            {
                return this.localIpAddress;
            }

            set
            {
                this.localIpAddress = value;
                this.OnPropertyChanged(nameof(this.LocalIpAddress));
            }
        }
        
        public string LocalAdapter
        {
            get
            {
                return this.localAdapter;
            }

            set
            {
                this.localAdapter = value;
                this.OnPropertyChanged(nameof(this.LocalAdapter));
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Runs after the content has rendered, so the wait cursor is visible while the blocking
        /// driver read runs.
        /// </summary>
        private void NetworkConfigWindow_OnContentRendered(object sender, EventArgs e)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                this.networkConfig = this.driver.GetNetworkConfiguration(this.instrumentMacAddress);
                // This line resets the cursor only on success; the timeout catch resets it
                // separately.
                Mouse.OverrideCursor = null;

                this.textBlock_Name.Text = this.networkConfig.HostName;
                this.textBlock_Description.Text = "";

                if (!this.inLocalSubnet)
                {
                    this.textBlock_Description.Text += "The instrument is in a different subnet. Enable DHCP or change the IP address.";
                }
            
                // IPAddress(long) treats the stored value as network byte order, so the bytes of
                // Addr come out as the dotted octets. Button_Ok_OnClick converts back the same
                // way.
                this.IpAddress = new IPAddress(this.networkConfig.Addr).ToString();
                this.Netmask = new IPAddress(this.networkConfig.Netmask).ToString();
                this.Gateway = new IPAddress(this.networkConfig.Gateway).ToString();

                // Dhcp is a byte flag, and only the value 1 counts as enabled.
                this.EnableDHCP = this.networkConfig.Dhcp == 1;

                var nics = NetworkInterface.GetAllNetworkInterfaces();
                var hostEntry = Dns.GetHostEntry(Dns.GetHostName());

                var found = false;

                // Picks the first adapter that is up and has an IPv4 unicast address, and shows
                // that address and adapter. IPv6 addresses and adapters that are down are skipped.
                // The inner break stops at the first match, and found ends the outer loop.
                foreach (var network in nics)
                {
                    var properties = network.GetIPProperties();

                    foreach (UnicastIPAddressInformation adr in properties.UnicastAddresses)
                    {
                        if (network.OperationalStatus == OperationalStatus.Up && adr.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            this.LocalIpAddress = adr.Address.ToString();
                            this.LocalAdapter = network.Description;
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        break;
                    }
                }
            }
            catch (TimeoutException)
            {
                // On a timeout the fields stay empty and networkConfig stays unassigned. The pause
                // keeps the wait cursor visible for one second before it is cleared.
                Thread.Sleep(1000);
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// The driver calls run on a BackgroundWorker so they do not block the UI thread. IsBusy is
        /// set before the worker starts and cleared in RunWorkerCompleted.
        /// </summary>
        private void Button_Ok_OnClick(object sender, RoutedEventArgs e)
        {
            var bw = new System.ComponentModel.BackgroundWorker();

            bw.DoWork += (o, ea) =>
            {
                var start = DateTime.Now;

                try
                {
                    this.networkConfig.Dhcp = (byte)(this.EnableDHCP ? 1 : 0);
                    this.networkConfig.Addr = (uint)BitConverter.ToInt32(IPAddress.Parse(this.IpAddress).GetAddressBytes(), 0);
                    this.networkConfig.Netmask = (uint)BitConverter.ToInt32(IPAddress.Parse(this.Netmask).GetAddressBytes(), 0);
                    this.networkConfig.Gateway = (uint)BitConverter.ToInt32(IPAddress.Parse(this.Gateway).GetAddressBytes(), 0);

                    // If this write times out, the exception is swallowed and the loop below still
                    // tries to read the configuration back.
                    this.driver.SetNetworkConfiguration(this.instrumentMacAddress, this.networkConfig);
                }
                catch (TimeoutException)
                {
                    // continue
                }

                // Repeats the read until one succeeds or more than 10 seconds have passed since
                // start. Each timed-out read is followed by a one-second pause. The elapsed check
                // is reached only after a timeout, because a successful read breaks out first.
                while (true)
                {

                    try
                    {
                        this.networkConfig = this.driver.GetNetworkConfiguration(this.instrumentMacAddress);

                        if (this.networkConfig.Dhcp == 1)
                        {
                            // We should now get the IP address that was assigned to the instrument by DHCP.
                            var locator = new SECLocator();
                            // Blocks the worker thread with .Result until the locator returns its
                            // tokens.
                            var tokens = locator.LocateAsync(3).Result;
                            foreach (var tok in tokens)
                            {
                                if (tok.Config.MacAddress.SequenceEqual(this.instrumentMacAddress) &&
                                    tok.IpAddress.ToString() != "0.0.0.0")
                                {
                                    this.IpAddress = tok.IpAddress.ToString();
                                    break;
                                }
                            }
                        }

                        break;
                    }
                    catch (TimeoutException)
                    {
                        Thread.Sleep(1000);
                    }

                    var elapsedTime = DateTime.Now - start;
                    if (elapsedTime.TotalSeconds > 10)
                    {
                        MessageBox.Show("Connection failed due to timeout.\r\nPlease try again later or check the\r\ninstrument network address configuration.");
                        // Ends the retries without throwing, so ea.Error stays null in the
                        // completion handler.
                        break;
                    }
                }
            };

            bw.RunWorkerCompleted += (o, ea) =>
            {
                this.IsBusy = false;
                if (ea.Error != null)
                {
                    MessageBox.Show(ea.Error.Message);
                }

                // True only when the worker finished without an unhandled exception; the message
                // of any such exception is shown first.
                this.DialogResult = ea.Error == null;
                this.Close();
            };

            this.IsBusy = true;
            bw.RunWorkerAsync();
        }

        private void Button_Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        #endregion
    }
}
