/*
 * Shows a deployment summary for a connected instrument. On Deploy, it runs a chain of checks and
 * then writes the configuration and starts recording. The owner creates the window with an
 * instrument and a core context, then must call SetSummary so that appDeployConfig, config and
 * batteryCombo are filled, because the deploy handler and most checks read them. The deploy
 * handler calls the checks in a fixed order, and each one can return false to stop. After the
 * checks pass, it applies the LED and baud settings and saves the configuration through
 * DeployFileService behind a modal progress window. It then starts the deployment and reports when
 * recording begins.
 */
using Calsatra.Core.Common;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.Driver;
using Calsatra.SeaConfig.Core;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.Core.Model;
using Calsatra.SeaConfig.Core.Service;
using Calsatra.Windows.Common;
using Retlang.Fibers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;
using Application = Calsatra.SeaConfig.Core.DeployWizardModel.Application;
using MessageBox = System.Windows.MessageBox;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for DeploymentWindow.xaml
    /// </summary>
    public partial class DeploymentWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// The connected instrument supplied by the constructor; every check and the deployment
        /// itself talk to it.
        /// </summary>
        private IInstrument instrument;

        /// <summary>
        /// Deployment settings taken from the summary passed to SetSummary; this stays null until
        /// then, so the deploy handler depends on that call.
        /// </summary>
        private DeploymentConfig config;
        private BatteryCombo batteryCombo;

        /// <summary>
        /// Deployment count and serial number, read once in the constructor; they feed the
        /// generated file name and the static fields of DeploymentNameRule.
        /// </summary>
        private int deployCount;
        private int serialNumber;
        /// <summary>
        /// Core context from the constructor; it supplies the tooltip setting and stored baud rate
        /// and is handed to DeployFileService.
        /// </summary>
        CoreContext coreContext;


        /// <summary>
        /// Requested start time, initialised to the current time, passed to season adjustment and
        /// to StartDeployment.
        /// </summary>
        private DateTime deployTime;
        private bool isTelemetry = false;

        /// <summary>
        /// Full application-based configuration from SetSummary; the checks read its application
        /// list, AHRS flag and custom command lines from it.
        /// </summary>
        private AppBasedDeployConfig appDeployConfig;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the bindings, which see this window because the constructor
        /// sets DataContext to the window itself.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Start time bound to the view; the deploy handler reads the backing field directly.
        /// </summary>
        public DateTime DeployTime
        {
            get => this.deployTime;
            set
            {
                this.deployTime = value;
                this.OnPropertyChanged(nameof(DeployTime));
            }
        }

        private readonly Common.Logging.ILog log = Common.Logging.LogManager.GetLogger(typeof(DeploymentWindow));

        /// <summary>
        /// LED mode written to the instrument setup on deploy; the constructor sets ON24H and the
        /// spinner cycles it.
        /// </summary>
        private LEDStatus ledStatus = LEDStatus.ON;
        private string deployName = "unset";

        /// <summary>
        /// Name used to build the deployment file name; it holds the placeholder until SetSummary
        /// copies the name from the configuration.
        /// </summary>
        public string DeployName
        {
            get { return deployName; }
            set
            {
                this.deployName = value;
                OnPropertyChanged(nameof(DeployName));
            }
        }

        /// <summary>
        /// Read by the deploy handler: when true, the instrument clock is set to the PC's current
        /// time before the setup is written.
        /// </summary>
        private bool syncInstrumentClock = true;
        public bool SyncInstrumentClock
        {
            get { return syncInstrumentClock; }
            set
            {
                syncInstrumentClock = value;
                OnPropertyChanged(nameof(SyncInstrumentClock));
            }
        }

        public bool IsTelemetry
        {
            get { return isTelemetry; }
            set
            {
                isTelemetry = value;
                OnPropertyChanged(nameof(IsTelemetry));
            }
        }

        /// <summary>
        /// True when the instrument is not connected through a serial port.
        /// </summary>
        public bool IsTcpLink
        {
            get { return !instrument.IsSerialPort; }
        }

        /// <summary>
        /// Choices offered in the baud-rate combo box; the constructor looks up the stored rate in
        /// this list by exact string match.
        /// </summary>
        private ObservableCollection<string> baudRates = new ObservableCollection<string>
            {
                "4800",
                "9600",
                "19200",
                "38400",
                "57600",
                "115200",
                "230400",
                "460800",
                "625000",
                "1250000"
            };
        /// <summary>
        /// Reads and writes the combo box text directly rather than a field. The deploy handler
        /// converts it with Convert.ToInt32, so non-numeric text throws inside its try block and is
        /// reported as an error there.
        /// </summary>
        public string BaudRate
        {
            get { return this.BaudRateComboBox.Text; }
            set { this.BaudRateComboBox.Text = value; }
        }
        public ObservableCollection<string> BaudRates
        {
            get { return baudRates; }
            set
            {
                this.baudRates = value;
                this.OnPropertyChanged(nameof(BaudRates));
            }
        }

        /// <summary>
        /// Needs an instrument whose Configuration and BBPInfo are already available, since the
        /// serial number is read from them here.
        /// </summary>
        public DeploymentWindow(IInstrument instrument, CoreContext coreContext)
        {
            InitializeComponent();

            this.StateChanged += MainWindowStateChangeRaised;

            this.DataContext = this;

            this.instrument = instrument;
            this.SetValue(ToolTipBehavior.ToolTipEnabledProperty, coreContext.EnableTooltips);
            this.coreContext = coreContext;

            this.deployCount = instrument.DeploymentCount;
            this.serialNumber = (int)instrument.Configuration.BBPInfo.Id.SerialNumber;
            // Writes the count and serial number into static fields of DeploymentNameRule, which
            // are shared by all instances, so opening another window overwrites them.
            DeploymentNameRule.deployCount = this.deployCount;
            DeploymentNameRule.serialNumber = this.serialNumber;
            this.DeployTime = DateTime.Now;

            // The LED mode defaults to ON24H; the spinner's Tag carries the current LEDStatus so
            // Spinner_OnSpin can read it back.
            this.checkBoxSyncClock.IsChecked = true;
            ledStatus = LEDStatus.ON24H;
            this.spinnerLED.Tag = ledStatus;
            this.spinnerLED.Content = LocalizationHelper.GetValue(ledStatus.ToString());

            // An index of 0 and a missing rate (-1) both fall back to index 1; for example, a
            // stored rate of "4800" selects "9600".
            int idx = this.baudRates.IndexOf(this.coreContext.BaudRate);
            this.BaudRateComboBox.SelectedIndex = idx > 0 ? idx : 1;
        }

        /// <summary>
        /// All of the window's caption commands are always enabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }

        private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.MaximizeWindow(this);
        }

        private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.RestoreWindow(this);
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            SystemCommands.CloseWindow(this);
        }

        /// <summary>
        /// Keeps the caption buttons in step with the window state: maximized shows Restore and an
        /// 8-pixel border, and any other state shows Maximize with no border.
        /// </summary>
        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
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


        /// <summary>
        /// Must be called before the user deploys. It stores the configuration parts that the
        /// checks and the deploy handler read, fills the summary control, and sets IsTelemetry from
        /// the instrument's view of this configuration.
        /// </summary>
        public void SetSummary(AppBasedDeployConfig appDeployConfig)
        {
            this.appDeployConfig = appDeployConfig;
            this.batteryCombo = appDeployConfig.BatteryCombo;
            this.config = appDeployConfig.DeploymentConfig;
            this.DeployName = appDeployConfig.DeploymentName;

            this.SummaryUserControl.DisplayByDeployment(this.instrument, appDeployConfig, this.instrument.Configuration);
            this.IsTelemetry = this.instrument.IsTelemetryEnabled(this.config);
        }

        /// <summary>
        /// Warns about low or missing supply voltage and returns false only when the user answers
        /// No. The expected voltage comes from the default battery combo for the instrument type,
        /// not from batteryCombo. A reading below 5 V counts as no battery, and one more than 1 V
        /// below the default counts as a used pack. For example, with a default of 15 V, a reading
        /// of 13.8 V warns and 14.2 V does not.
        /// </summary>
        private bool CheckBatteryState()
        {
            var type = InstrumentId.GetType(instrument.Configuration.BBPInfo.Id.InstrumentName);
            var model = BatteryCombo.DefaultFrom(type, null);

            var s = instrument.ADState;

            // HR and Profiler types look only at the internal battery input, and boards whose
            // first revision letter comes before 'E' skip the check entirely and pass.
            if (type == InstrumentType.HR || type == InstrumentType.Profiler)
            {
                if (instrument.Configuration.BBPInfo.Hardware.InterfaceBoardRev[0] < 'E')
                {
                    return true;
                }

                var vb = instrument.ADState.BatteryIn;

                if (vb < 5)
                {
                    if (MessageBox.Show("Please note that there is no internal\r\nbattery connected.\r\n\r\nDo you want to continue?",
                        "Battery state",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
                else if (vb < model.Voltage - 1)
                {
                    if (MessageBox.Show(String.Format("The battery voltage ({0} V) indicates a used\r\nbattery pack.\r\nPlease make sure that you have sufficient\r\ncapacity for the desired deployment length.\r\n\r\nDo you want to continue?", instrument.ADState.BatteryIn),
                        "Battery state",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Other types take the higher of the internal battery and serial-line inputs, so
                // voltage on either one counts.
                var v = Math.Max(instrument.ADState.BatteryIn, instrument.ADState.SerialIn);
                if (v < 5)
                {
                    if (MessageBox.Show("Please note that there is no internal\r\nor external battery connected.\r\n\r\nDo you want to continue?",
                        "Battery state",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
                else if (v < model.Voltage - 1)
                {
                    if (MessageBox.Show(String.Format("The battery voltage ({0} V) indicates a used\r\nbattery pack.\r\nPlease make sure that you have sufficient\r\ncapacity for the desired deployment length.\r\n\r\nDo you want to continue?", v),
                        "Battery state",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Runs only when the sensor frequency in BBPInfo exceeds 100, and treats an offset whose
        /// magnitude is below 9 as not set. If any configured application carries one of the four
        /// echosounder flags, an OK-only error is shown and the check fails. Otherwise the user is
        /// asked: Yes fails the check so the offset can be set, and No lets deployment continue.
        /// </summary>
        private bool CheckPressureOffsetState()
        {
            if (instrument.Configuration.BBPInfo.Sensors.Frequency > 100)
            {
                var windowType = MessageBoxImage.Exclamation;

                foreach (var appConfig in this.appDeployConfig.ApplicationConfig)
                {
                    if (appConfig.Application.HasFlag(Application.TimeSeriesEchosounder)
                        || appConfig.Application.HasFlag(Application.Ambiguity195)
                        || appConfig.Application.HasFlag(Application.WaveHeightEchosounder)
                        || appConfig.Application.HasFlag(Application.TimeSeriesEchosounderBT))
                    {
                        windowType = MessageBoxImage.Hand;
                    }
                }

                if (Math.Abs(this.instrument.GetPressureOffset()) < 9)
                {
                    if (windowType == MessageBoxImage.Hand)
                    {
                        MessageBox.Show("The pressure offset has not been set.\r\n\r\nUse the Set Pressure Offset command\r\nin the Instrument menu to set the offset.\r\n\r\nIf in air set the offset to a typical\r\natmospheric pressure (around 10 dBar)",
                            "Pressure Offset",
                            MessageBoxButton.OK,
                            windowType);
                        return false;
                    }
                    else
                    {
                        if (MessageBox.Show("The pressure offset has not been set.\r\n\r\nUse the Set Pressure Offset command\r\nin the Instrument menu to set the offset.\r\n\r\nIf in air set the offset to a typical\r\natmospheric pressure (around 10 dBar)\r\n\r\nDo you want to set the pressure offset?",
                            "Pressure Offset",
                            MessageBoxButton.YesNo,
                            windowType) == MessageBoxResult.Yes)
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Always asks the user, and the check passes only when the answer is No. When all offsets
        /// are zero, the text says none are saved; otherwise it prints the first three values, so
        /// the array must then hold at least three entries.
        /// </summary>
        private bool CheckCompassOffsetState()
        {
            var offsets = this.instrument.GetCompassOffset();
            string message;
            if (offsets.All(offset => offset == 0))
            {
                message = "The instrument indicates that no compass offsets have been saved. A compass calibration is required, to ensure correct heading and direction!\r\n\r\nDo you want to carry out a compass calibration?";
            }
            else
            {
                message = $"The compass offsets currently saved to the instrument are: HX={offsets[0]}, HY={offsets[1]}, HZ={offsets[2]}. Please ensure that a compass calibration is carried out before each deployment to ensure correct heading and direction!\r\n\r\nDo you want to carry out a compass calibration?";
            }
            return MessageBox.Show(message, "Compass Calibration", MessageBoxButton.YesNo, MessageBoxImage.Exclamation) ==
                   MessageBoxResult.No;
        }

        /// <summary>
        /// Passes at once when ice firmware is present. Otherwise, ice is needed if any profile has
        /// IceTrack set, or if a profile index also has a burst entry whose application has
        /// BurstIceThickness. When ice is needed, the check always fails, whatever the user
        /// answers.
        /// </summary>
        private bool CheckIceFirmware()
        {
            if (this.instrument.HasIceFirmware())
            {
                return true;
            }

            bool iceNeeded = false;
            if (this.appDeployConfig.DeploymentConfig.ProfileConfig != null)
            {

                // BurstConfig, when non-null, and ApplicationConfig are indexed by the profile
                // index, so they must be at least as long as ProfileConfig.
                for (int i = 0; i < this.appDeployConfig.DeploymentConfig.ProfileConfig.Length; i++)
                {
                    if (this.appDeployConfig.DeploymentConfig.ProfileConfig[i].IceTrack)
                    {
                        iceNeeded = true;
                    }
                    if (this.appDeployConfig.DeploymentConfig.BurstConfig?[i] != null
                        && this.appDeployConfig.ApplicationConfig[i].Application.HasFlag(Application.BurstIceThickness))
                    {
                        iceNeeded = true;
                    }
                }
            }

            if (iceNeeded)
            {
                // Queries the update service for this instrument type; the address returned by
                // GetUrl below is used to build the email request.
                var check = new UpdateChecker(@"http://www.vendor-updates.example/lib/update-1/update-file");
                InstrumentType type = InstrumentId.GetType(this.instrument.Configuration.BBPInfo.Id.InstrumentName);
                check.CheckForUpdates(type.ToString(), "0.0.0", "7.0", "0");

                if (MessageBox.Show("Ice measurements mode requires a special firmware version.\r\n\r\nPress OK to email a request.",
                   "Check for updates",
                   MessageBoxButton.OKCancel,
                   MessageBoxImage.Hand) == MessageBoxResult.OK)
                {
                    string url = check.GetUrl();

                    string hwStr = this.instrument.GetBaseDriver<IBBPDriver>().Cmd.GetHwStr(); ;

                    // Appends the escaped hardware string to the address; only an address
                    // containing "mailto:" is opened through the shell, so any other result opens
                    // nothing.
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
        /// Fails with an error dialog whenever the instrument's AHRS presence differs from the
        /// configuration's flag, in either direction; there is no option to continue.
        /// </summary>
        private bool CheckAhrsInstalled()
        {
            if (instrument.IsAhrsInstalled() != this.appDeployConfig.AhrsInstalled)
            {
                string msg;
                if (instrument.IsAhrsInstalled())
                {
                    msg = "The instruments is equipped with an AHRS sensor\r\nbut the deployment configuration is for a non-AHRS system.\r\n\r\nPlease correct the deployment configuration and restart.";
                }
                else
                {
                    msg = "The deployment configuration is for AHRS systems\r\nbut the instrument is not equpped with an AHRS sensor.\r\n\r\nPlease correct the deployment configuration and restart.";
                }

                MessageBox.Show(msg,
                    "AHRS sensor",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);

                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads absolute pressure minus the stored offset and asks the user to confirm it. Values
        /// below 0.5 are described as in air, and others as a depth. No, the default button, passes
        /// the check. Yes fails it, and so does a read error; in both cases the deploy handler then
        /// opens SetPressureOffset.
        /// </summary>
        private bool CheckPressureSensor()
        {
            double p;
            try
            {
                // The wait cursor is disposed at the end of the using block, also when the read
                // throws.
                using (new WaitCursor())
                {
                    var offset = instrument.GetPressureOffset();
                    p = this.instrument.GetBaseDriver<IBBPDriver>().Cmd.ReadAbsPressure() - offset;
                }
            }
            catch (Exception ex)
            {
                string message = "Unable to read pressure." + Environment.NewLine + ex.Message;
                this.log.Error(message, ex);
                MessageBox.Show(message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            var messageText = String.Format("The pressure sensor indicates that the instrument is at {0:0.000} m depth.", p);
            if (p < 0.5)
            {
                messageText = String.Format("The pressure sensor indicates that the instrument is in air. (P = {0:0.000} )", p);
            }

            messageText += "\r\n\r\nPlease adjust the pressure offset if this is not the case.\r\n\r\nDo you want to adjust the pressure offset?";

            if (MessageBox.Show(messageText, "Pressure Offset", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Pool fiber and subscription used by CheckPressureSensorCont; that method starts the
        /// fiber and disposes both before it returns.
        /// </summary>
        IFiber fiber = new PoolFiber();
        IDisposable sensorDataSubscriber;
        /// <summary>
        /// Alternative pressure check that starts a sensor measurement and takes the first sample
        /// from the sensor data channel instead of a direct read; its answer handling matches
        /// CheckPressureSensor.
        /// </summary>
        private bool CheckPressureSensorCont()
        {
            double? pressure = null;

            fiber.Start();
            // The callback runs on the pool fiber while this thread polls the captured value every
            // 100 ms; the loop ends only once a sample with a pressure value has arrived.
            sensorDataSubscriber = this.instrument.SensorDataChannel.Subscribe(fiber, (args) =>
            {
                pressure = args.SensorData.Pressure;
            });
            using (new WaitCursor())
            {
                instrument.StartMeasureSensor();

                do
                {
                    System.Threading.Thread.Sleep(100);
                } while (pressure == null);

                // Stops the sensor measurement after a sample has been captured.
                instrument.Stop(false);
            }

            if (sensorDataSubscriber != null)
            {
                this.sensorDataSubscriber.Dispose();
            }

            fiber.Dispose();

            if (pressure != null)
            {
                var messageText = String.Format("The pressure sensor indicates that the instrument is at {0:0.000} m depth.", pressure);
                if (pressure < 0.5)
                {
                    messageText = String.Format("The pressure sensor indicates that the instrument is in air. (P = {0:0.000} )", pressure);
                }

                messageText += "\r\n\r\nPlease adjust the pressure offset if this is not the case.\r\n\r\nDo you want to adjust the pressure offset?";
                if (MessageBox.Show(messageText, "Pressure Offset", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) == MessageBoxResult.No)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the offset dialog with the current offset, and on OK either zeroes the pressure or
        /// writes the chosen value. Mouse.OverrideCursor is cleared on both the normal path and the
        /// error path.
        /// </summary>
        private void SetPressureOffset()
        {
            var failMsg = "Unable to set pressure offset.";
            try
            {
                PressureOffsetWindow dialog = new PressureOffsetWindow(instrument.GetPressureOffset())
                {
                    Owner = this
                };

                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    if (dialog.SetZeroPressure)
                    {
                        instrument.SetZeroPressure();
                    }
                    else
                    {
                        instrument.SetPressureOffset(dialog.PressureOffset);
                    }

                    Mouse.OverrideCursor = null;
                    MessageBox.Show("Pressure offset set.", "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;

                // An error naming a SETDEFAULT command offers to reset the configuration to
                // defaults and save it. After that the method ends without setting the offset
                // again, so the user must repeat the command.
                if (ex.Message.Contains("SETDEFAULT,ALL") || ex.Message.Contains("SETDEFAULT,CONFIG"))
                {
                    if (MessageBox.Show(failMsg + Environment.NewLine + ex.Message + Environment.NewLine +
                                        "Do you want set default configuration and try again?" + Environment.NewLine,
                                        "Signature Deployment",
                                        MessageBoxButton.YesNo,
                                        MessageBoxImage.Warning) == MessageBoxResult.Yes)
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
                    MessageBox.Show(failMsg + Environment.NewLine + ex.Message, "Signature Deployment", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// When custom command lines exist, lists them and lets the user stop. It then rejects any
        /// line whose UTF-8 bytes exceed 194 Base64 characters, except lines containing SETAVG,
        /// SETBURST or SETECHO. Base64 uses 4 characters per 3 bytes rounded up, so 144 bytes give
        /// 192 characters and pass, while 145 bytes give 196 and fail. A null or empty list passes.
        /// </summary>
        private bool CheckCustomCommands()
        {
            if (this.appDeployConfig.ExtDeploymentConfig != null && this.appDeployConfig.ExtDeploymentConfig.Any())
            {
                var message = string.Join("\r\n", this.appDeployConfig.ExtDeploymentConfig);
                if (MessageBox.Show(string.Format("Please note that the configuration contains\r\ncustom commands that may not be consistent with\r\nthe deployment planning wizard settings.\r\n\r\n" + message + "\r\n\r\nAre you sure you want to start the deployment?"),
                    "Save Configuration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return false;
                }
                foreach (var cmd in this.appDeployConfig.ExtDeploymentConfig)
                {
                    if (!cmd.Contains("SETAVG")
                        && !cmd.Contains("SETBURST")
                        && !cmd.Contains("SETECHO")
                        && Convert.ToBase64String(Encoding.UTF8.GetBytes(cmd)).Length > 194)
                    {
                        MessageBox.Show(string.Format("The custom command line\r\n\r\n" + cmd + "\r\n\r\nis too long. Please split in multiple lines."),
                        "Save Configuration", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first custom command line containing the given text, or an empty string if
        /// none does; ExtDeploymentConfig must be non-null here.
        /// </summary>
        private string FindCustomCommand(string cmd)
        {
            foreach (var cmdline in this.appDeployConfig.ExtDeploymentConfig)
            {
                if (cmdline.Contains(cmd))
                {
                    return cmdline;
                }
            }
            return string.Empty;
        }
        /// <summary>
        /// The checks run in this order, and the first that fails ends the click: ice firmware,
        /// AHRS, battery, pressure offset, compass, summary item errors, custom commands, then the
        /// live pressure reading. Only after all of them are the file name, setup, configuration
        /// save and start applied.
        /// </summary>
        private void button_Deploy_Click(object sender, EventArgs e)
        {
            //Ice should not be deployed unless ice firmware is installed.
            if (!this.CheckIceFirmware())
            {
                return;
            }

            if (!this.CheckAhrsInstalled())
            {
                return;
            }

            //Battery states
            if (!this.CheckBatteryState())
            {
                return;
            }

            //Pressure offset
            if (!this.CheckPressureOffsetState())
            {
                return;
            }

            // Compass offset
            if (!this.CheckCompassOffsetState())
            {
                return;
            }

            // Item errors from the summary control do not block on their own; the user may
            // continue after confirming.
            var itemErrors = this.SummaryUserControl.GetItemErrors();
            if (itemErrors.Length > 0)
            {
                if (MessageBox.Show(string.Format("The configuration has settings\r\nthat do not meet your requirements.\r\n\r\nAre you sure you want to start\r\nthe deployment?"),
                   "Start Deployment", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
                {
                    return;
                }
            }

            if (!CheckCustomCommands())
            {
                return;
            }

            // A failed or declined pressure confirmation opens the offset dialog and ends the
            // click, so the user must press Deploy again afterwards.
            if (!this.CheckPressureSensor())
            {
                this.SetPressureOffset();
                return;
            }

            // Every plan in the configuration gets the same file name, built from the deployment
            // name, count and serial number.
            var filename = FileNameHelper.GenerateDeploymentFileName(this.deployName, this.deployCount, this.serialNumber, false);

            foreach (PlanConfig plan in config.PlanConfig)
            {
                plan.Filename = filename;
            }

            //append new element
            if (config.PlanConfig.Count() == 1)
            {
                // With a single plan and a SETALTERNATE custom line present, an extra SETPLAN1
                // line carrying the file name is appended to the custom commands sent with the
                // save and start.
                if (!string.IsNullOrEmpty(FindCustomCommand("SETALTERNATE")))
                {
                    string srvcmd = $"SETPLAN1,FN=\"{filename}\"";
                    this.appDeployConfig.ExtDeploymentConfig = this.appDeployConfig.ExtDeploymentConfig.ToList().Append<string>(srvcmd).ToArray();
                }
            }

            // Stays MinValue until StartDeployment returns; every path that skips that call
            // returns before the delay is formatted.
            TimeSpan delay = TimeSpan.MinValue;

            var wait = new WaitCursor();

            string commandScript = "";

            try
            {
                if (this.syncInstrumentClock)
                {
                    this.instrument.SetTime(DateTime.Now);
                }

                // Reads the current setup, changes only the LED mode and baud rate, and writes it
                // back, so the other setup fields keep their values.
                var instCfg = this.instrument.GetBaseDriver<IBBPDriver>().Cmd.GetInstrumentSetup();

                instCfg.LedEnabled = ledStatus;
                instCfg.Baudrate = Convert.ToInt32(this.BaudRate);

                this.instrument.GetBaseDriver<IBBPDriver>().Cmd.SetInstrumentSetup(instCfg);

                //Adjust the season to start now at the earliest, if that is set
                HelpService.AdjustSeasonTime(this.config.SeasonConfig, this.deployTime);

                //Write file
                DeployFileService paraSaver = new DeployFileService(this.coreContext);
                var cfgSummary = new SerializableDeployConfigSummary(appDeployConfig);
                // The summary saved with the configuration includes the exported contents of the
                // summary control.
                cfgSummary.DeploySummary = this.SummaryUserControl.GetExportObject();

                // Closing is disabled until the save finishes; the continuation below re-enables
                // it and closes the window.
                var progressWindow = new ProgressWindow()
                {
                    Owner = this,
                    Title = "Start Deployment",
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    Height = 300,
                    SizeToContent = SizeToContent.Manual,
                    ResizeMode = ResizeMode.CanResize,
                    DisableClose = true
                };
                progressWindow.SV_PbInfo.Visibility = Visibility.Visible;

                // The save runs asynchronously while ShowDialog below blocks this handler, and
                // progress reports update the window. The continuation runs on the UI thread
                // through the Dispatcher: it waits one second, closes the window and copies its
                // info text.
                paraSaver
                    .SaveToInstrumentAsync(
                        this.instrument,
                        cfgSummary,
                        this.appDeployConfig.ExtDeploymentConfig,
                        new Progress<DeploymentProgress>(prog => progressWindow.Update(prog.ProgressInPercent, prog.Description, prog.Info))
                    ).ContinueWith((d) =>
                        this.Dispatcher.Invoke(() =>
                        {
                            progressWindow.DisableClose = false;
                            System.Threading.Thread.Sleep(1000);
                            progressWindow.Close();
                            commandScript = progressWindow.TB_PbInfo.Text;
                        })
                    );

                // A false dialog result with the OK/Cancel buttons visible is taken as a cancel
                // and ends the handler without starting. A false result without those buttons
                // continues to the start.
                if (!progressWindow.ShowDialog().GetValueOrDefault())
                {
                    if (progressWindow.OkCancel.Visibility == Visibility.Visible)
                    {
                        //cancelled
                        wait.Dispose();
                        return;
                    }
                }

                wait = new WaitCursor();
                // Returns the delay until recording begins, which is used for the message below.
                delay = this.instrument.StartDeployment(this.deployTime, this.config, this.appDeployConfig.ExtDeploymentConfig);


                // For telemetry configurations, the header is also saved to a file after the
                // start.
                if (this.instrument.IsTelemetryEnabled(appDeployConfig.DeploymentConfig))
                {
                    paraSaver.SaveHeaderToFile(this.instrument, cfgSummary);
                }
                wait.Dispose();
            }

            catch (Exception ex)
            {
                // The wait cursor is released before any dialog so the error box appears with the
                // normal cursor.
                wait.Dispose();
                string error = ex.Message;
                // When the message contains ERROR in any letter case, the instrument's own error
                // text is fetched and appended before logging and showing it.
                if (ex.Message.ToUpper().Contains("ERROR"))
                {
                    var cmdError = this.instrument.GetBaseDriver<IBBPDriver>().Cmd.GetError();
                    error += "\r\n" + cmdError;
                }

                this.log.Error(error, ex);

                MessageBox.Show(error,
                                "Start Deployment",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);

                return;
            }

            var message = "Data recording will start immediately.";

            //Display time out from now
            if (delay.TotalSeconds > 60)
            {
                message = "Data recording will start in ";
                if (delay.Days != 0)
                {
                    message += delay.Days.ToString() + " day";
                    if (delay.Days > 1)
                    {
                        message += "s";
                    }
                    if (delay.Hours != 0 && delay.Minutes != 0)
                    {
                        message += ",";
                    }
                    else if ((delay.Hours != 0) || (delay.Minutes != 0))
                    {
                        message += " and ";
                    }
                }

                if (delay.Hours != 0)
                {
                    message += delay.Hours.ToString() + " hour";
                    if (delay.Hours > 1)
                    {
                        message += "s";
                    }
                    if (delay.Minutes > 0)
                    {
                        message += " and ";
                    }
                }
                if (delay.Minutes != 0)
                {
                    message += delay.Minutes.ToString() + " minute";
                    if (delay.Minutes > 1)
                    {
                        message += "s";
                    }
                }
                message += " from now.";
            }

            string alternateMessage = "";

            // Telemetry deployments get a note about the serial port; others are told to reconnect
            // to stop the deployment.
            if (this.instrument.IsTelemetryEnabled(this.appDeployConfig.DeploymentConfig))
            {
                MessageBox.Show(this,
                    "Successful deployment!\r\n\r\n" + message + "\r\n\r\nThe instrument connection is now closed.\r\n\r\nThe RS232/422 serial port will be active when\r\nEthernet power is disconnected and the instrument\r\nis powered through another power input." + alternateMessage,
                    "Start Deployment",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(this,
                    "Successful deployment!\r\n\r\n" + message + "\r\n\r\nThe instrument connection is now closed.\r\n\r\nReconnect to stop deployment." + alternateMessage,
                    "Start Deployment",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }

            // A true DialogResult tells the owner that the deployment started; the Cancel button
            // closes without setting it.
            this.DialogResult = true;
            this.Close();
        }

        private void button_Cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Checking the box resets the start time to now; unchecking it leaves the current value.
        /// </summary>
        private void cb_DeploymentTime_OnClick(object sender, RoutedEventArgs e)
        {
            if (cb_DeploymentTime.IsChecked.Value)
            {
                this.DeployTime = DateTime.Now;
            }
        }

        /// <summary>
        /// Cycles the LED mode OFF, ON, ON24H through the values 0, 1 and 2. Increase adds one and
        /// decrease subtracts one, then % 3 wraps, so ON24H up gives 3 % 3 = 0, which is OFF. OFF
        /// down gives -1, whose C# remainder stays -1, so it falls to the last branch, ON24H. The
        /// Tag keeps the mode between spins.
        /// </summary>
        private void Spinner_OnSpin(object sender, SpinEventArgs e)
        {
            var buttonSpinner = (ButtonSpinner)sender;

            if (buttonSpinner.Tag != null)
            {
                ledStatus = (LEDStatus)buttonSpinner.Tag;
            }

            int statusValue = 0;


            if (ledStatus == LEDStatus.ON)
            {
                statusValue = 1;
            }
            if (ledStatus == LEDStatus.ON24H)
            {
                statusValue = 2;
            }

            if (e.Direction == SpinDirection.Increase)
            {
                statusValue += 1;
            }
            else
            {
                statusValue -= 1;
            }

            statusValue = statusValue % 3;

            if (statusValue == 0)
            {
                ledStatus = LEDStatus.OFF;
            }
            else if (statusValue == 1)
            {
                ledStatus = LEDStatus.ON;
            }
            else
            {
                ledStatus = LEDStatus.ON24H;
            }

            buttonSpinner.Tag = ledStatus;
            buttonSpinner.Content = LocalizationHelper.GetValue(ledStatus.ToString());
        }
    }
}
