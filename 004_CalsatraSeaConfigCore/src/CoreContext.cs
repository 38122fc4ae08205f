using System;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Media;
using Calsatra.Driver.AD2CP.Instrument;

namespace Calsatra.SeaConfig.Core
{
    /// <summary>
    /// Shared application state: firmware version thresholds, folder paths, and recording and UI
    /// preferences. GetDefault fills the paths; Series keeps its default until SetContextBy runs.
    /// </summary>
    public class CoreContext
    {
        /// <summary>
        /// Each get builds a new Version, so compare with operators or CompareTo, never by
        /// reference. A two-part Version leaves Build and Revision undefined, which sorts below 0,
        /// so "2175.0" is less than "2175.0.0".
        /// </summary>
        public Version MIN_FIRMWARE_SIG55 { get { return new Version("2175.0") ; } }
        public Version MIN_FIRMWARE_SIG100 { get { return new Version("2206.0"); } }
        public Version MIN_FIRMWARE_SIG250 { get { return new Version("2182.0"); } }
        public Version MIN_FIRMWARE_SIG500 { get { return new Version("2169.0"); } }
        public Version MIN_FIRMWARE_SIG1000 { get { return new Version("2169.0"); } }

        public Version MIN_FIRMWARE_SIG100_BT { get { return new Version("3054.1"); } }
        public Version MIN_FIRMWARE_BT { get { return new Version("3020.0"); } }
        public Version MIN_FIRMWARE_ICE { get { return new Version("7010.0"); } }
        public Version MIN_FIRMWARE_WAVE { get { return new Version("2182.0"); } }
        public Version MIN_FIRMWARE_WAVEPROCESSING { get { return new Version("2206.0"); } }
        public Version MIN_FIRMWARE_HR { get { return new Version("2200.0"); } }
        public Version MIN_FIRMWARE_RAWECHOSOUNDER { get { return new Version("2214.6"); } }
        /// <summary>
        /// Each bundled version is at or above its matching minimum; for example, 2217.7 is above
        /// 2206.0 for SIG100. Keep that order when changing either.
        /// </summary>
        public Version BUNDLED_FIRMWARE_SIG55 { get { return new Version("2217.7"); } }
        public Version BUNDLED_FIRMWARE_SIG100 { get { return new Version("2217.7"); } }
        public Version BUNDLED_FIRMWARE_SIG250 { get { return new Version("2217.7"); } }
        public Version BUNDLED_FIRMWARE_SIG500 { get { return new Version("2217.7"); } }
        public Version BUNDLED_FIRMWARE_SIG1000 { get { return new Version("2217.7"); } }
        public Version BUNDLED_FIRMWARE_SIG100_BT { get { return new Version("3057.12"); } }
        public Version BUNDLED_FIRMWARE_ICE { get { return new Version("7026.1"); } }

        /// <summary>
        /// The frequency series; more or less sig500.
        /// </summary>
        public InstrumentFreqSeries Series { get; set; }

        /// <summary>
        /// The path to this logged in users respective data folder.
        /// </summary>
        public string UserDataFolderPath { get; set; }

        /// <summary>
        /// The path that points to the ProductSupportFolder
        /// </summary>
        public string HelpFolderPath { get; set; }

        /// <summary>
        /// The path to a directory where the user can have the application generate logs.
        /// </summary>
        public string AppLogFolderPath { get; set; }

        /// <summary>
        /// The path to a directory that is accessable to all and stores application settings.
        /// </summary>
        public string AppSettingsFolderPath { get; set; }

        /// <summary>
        /// The path to a directory where the application should store configuration for the virtual instrument.
        /// </summary>
        public string VirtualConfigFolderPath { get; set; }

        /// <summary>
        /// The path to where min,max,allowEmpty for all UI elements is stored. File is written to when new files are generated, 
        /// but only to this directory if the application was launched as admin.
        /// </summary>
        public string LimitsFilePath { get; set; }

        /// <summary>
        /// The path to where the json that stores saved configuration information.
        /// </summary>
        public string PresetsFilePath { get; set; }

        /// <summary>
        /// The path to a directory that the runtime can send data too
        /// </summary>
        public string DownloadDataPath { get; set; }

        /// <summary>
        /// The path to a directory that deployment configurations can be saved to
        /// </summary>
        public string DeployConfigPath { get; set; }

        /// <summary>
        /// The path to a directory that deployment logs can be saved to
        /// </summary>
        public string DeployLogsPath { get; set; }

        /// <summary>
        /// The path to a directory that header data can be saved to
        /// </summary>
        public string HeaderDataPath { get; set; }

        /// <summary>
        /// The path that online data can be saved to
        /// </summary>
        public string OnlineDataPath { get; set; }

        /// <summary>
        /// The path that converted data can be saved to
        /// </summary>
        public string ConvertedDataPath { get; set; }

        /// <summary>
        /// The path that firmware data can be saved to
        /// </summary>
        public string FirmwarePath { get; set; }

        /// <summary>
        /// The path that software updates can be saved to
        /// </summary>
        public string SoftwarePath { get; set; }

        /// <summary>
        /// The path to a directory that will store shared settings of the user account(in read/write)
        /// </summary>
        public string SettingsPath { get; set; }

        /// <summary>
        /// The path to a binary file that will store the users preferences for the app
        /// </summary>
        public string WpfSettingsFilePath { get; set; }


        /// <summary>
        /// True to enable tooltips that appear when hovering over a control with the use of popups.
        /// </summary>
        public bool EnableTooltips { get; set; } = true;

        /// <summary>
        /// True when the runtime specifies a "true" flag when sent.
        /// </summary>
        public bool FactoryMode { get; set; } = false;

        /// <summary>
        /// True to have the application automatically records all online data to a file.
        /// </summary>
        public bool RecordOnlineData { get; set; } = true;

        /// <summary>
        /// True to have the application automatically record to file.
        /// </summary>
        public bool RecordData { get; set; } = true;

        /// <summary>
        /// True to include debug data during echosounder on data.
        /// </summary>
        public bool EchoSounderCalibrationData { get; set; } = false;

        /// <summary>
        /// Contains a list of previously entered commands by the user.
        /// </summary>
        public StringCollection CommandHistory { get; set; }

        /// <summary>
        /// CommandHistory and ConnectionHistory stay null until assigned; GetDefault sets neither.
        /// </summary>
        public StringCollection ConnectionHistory { get; set; }

        public string SerialPort { get; set; } = "COM1";

        /// <summary>
        /// The baud rate is kept as text, so numeric use needs parsing.
        /// </summary>
        public string BaudRate { get; set; } = "9600";

        private AppStyles appStyles;

        /// <summary>
        /// Brushes and fonts of the windows; made when first asked for (WPF and GDI+ types, which only the windows use).
        /// </summary>
        public AppStyles AppStyles
        {
            // Built on first read. Assigning null makes the next read build a fresh default set.
            get { return appStyles ?? (appStyles = new AppStyles()); }
            set { appStyles = value; }
        }

        /// <summary>
        /// Leaves every path null; GetDefault is what fills them.
        /// </summary>
        public CoreContext()
        {
        }

        /// <summary>
        /// Return a default context by a specific user data folder path.
        /// </summary>
        /// <param name="userDataFolderPath">The root folder from which all files are saved to.</param>
        /// <returns>A core context that has been completely filled with default information.</returns>
        public static CoreContext GetDefault(string appBinFolderPath, string appDataFolderPath, string userDataFolderPath)
        {
            //Start by getting all folder path information(directories that the software needs to know about to read and write from).
            CoreContext context = new CoreContext
            {
                UserDataFolderPath = userDataFolderPath,
                HelpFolderPath = appBinFolderPath,
                AppSettingsFolderPath = Path.Combine(appDataFolderPath, "Settings"),
                AppLogFolderPath = Path.Combine(appDataFolderPath, "Logs"),
            };

            // The virtual instrument shares the settings folder with the limits and presets files.
            context.VirtualConfigFolderPath = context.AppSettingsFolderPath;
            context.LimitsFilePath = Path.Combine(context.AppSettingsFolderPath, "limits.txt");
            context.PresetsFilePath = Path.Combine(context.AppSettingsFolderPath, "presets.json"); ;
            // Path.Combine throws ArgumentNullException if userDataFolderPath is null.
            // appDataFolderPath is combined in the initializer above, so it must be non-null too.
            context.DownloadDataPath = Path.Combine(userDataFolderPath, "Downloads");
            context.DeployConfigPath = Path.Combine(userDataFolderPath, "Configs");
            context.HeaderDataPath = Path.Combine(userDataFolderPath, "Headers");
            // DeployLogsPath sits under the user folder, apart from AppLogFolderPath under the app
            // data folder, though both end in "Logs".
            context.DeployLogsPath = Path.Combine(userDataFolderPath, "Logs");
            context.OnlineDataPath = Path.Combine(userDataFolderPath, "Online");
            context.ConvertedDataPath = Path.Combine(userDataFolderPath, "Converted");
            context.FirmwarePath = Path.Combine(userDataFolderPath, "Firmware");
            context.SoftwarePath = Path.Combine(userDataFolderPath, "Software");
            context.SettingsPath = Path.Combine(userDataFolderPath, "Settings");
            // Built from SettingsPath, so this must stay after that assignment.
            context.WpfSettingsFilePath = Path.Combine(context.SettingsPath, "wpfSettings.bin");
            //In some cases, after instantiating the CoreContext, we will need to run the SetContextBy a device to fill out runtime information.
            return context;
        }

        /// <summary>
        /// Needs instrument.Configuration.BBPInfo.Sensors to be non-null. 55 and 75 map to S55;
        /// 100, 250, 500 and 1000 map to S500. Any other frequency leaves Series as it was.
        /// </summary>
        public void SetContextBy(IInstrument instrument)
        {
            switch (instrument.Configuration.BBPInfo.Sensors.Frequency)
            {
                case 55:
                case 75:
                    Series = InstrumentFreqSeries.S55;
                    break;
                case 100:
                case 250:
                case 500:
                case 1000:
                    Series = InstrumentFreqSeries.S500;
                    break;
            }
        }
    }

    /// <summary>
    /// The constructor sets the three terminal colours again after their initialisers run, so the
    /// constructor values win. The Font holds a GDI+ handle until disposed.
    /// </summary>
    public class AppStyles
    {
        public SolidColorBrush ErrorBackgroundBrush { get; set; }
        public SolidColorBrush ErrorBorderBrush { get; set; }
        public SolidColorBrush ValidBackgroundBrush { get; set; }
        public SolidColorBrush ValidBorderBrush { get; set; }

        public System.Drawing.Font TerminalFont { get; set; }
        public System.Drawing.Color TerminalFontSendColor { get; set; } = System.Drawing.Color.White;
        public System.Drawing.Color TerminalFontRecieveColor { get; set; } = System.Drawing.Color.Orange;
        public System.Drawing.Color TerminalBackgroundColor { get; set; } = System.Drawing.Color.Black;


        public AppStyles()
        {
            TerminalFont = new System.Drawing.Font("Consolas", 10.0f);
            TerminalBackgroundColor = System.Drawing.Color.Black;
            TerminalFontRecieveColor = System.Drawing.Color.Orange;
            TerminalFontSendColor = System.Drawing.Color.White;

            ErrorBackgroundBrush = new SolidColorBrush(Color.FromRgb(90, 29, 29));
            ErrorBorderBrush = new SolidColorBrush(Color.FromRgb(190, 17, 0));
            ValidBackgroundBrush = new SolidColorBrush(Colors.White);
            ValidBorderBrush = new SolidColorBrush(Colors.Green);
        }
    }
}
