using System;
using System.IO;
using System.Linq;
using System.Windows;
using Common.Logging;
using Calsatra.SeaConfig.Core;

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Signature Deployment: creates the core context (folders, the log file, shipped limits and virtual-instrument files),
    /// loads the saved user settings and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        // got when used: a logger got before SetCoreContext sets up the log file would write nowhere
        private static ILog log => LogManager.GetLogger(typeof(App));

        /// <summary>Folder of the application's own settings and logs (limits, virtual instruments).</summary>
        private static readonly string AppDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calsatra", "SignatureDeployment");

        /// <summary>Default folder of the user's data (downloads, deployments, online data...).</summary>
        private static readonly string DefaultUserDataFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Signature Deployment");

        /// <summary>
        /// Set once, by the first SetCoreContext call. Later calls change its paths, not the
        /// instance.
        /// </summary>
        public static CoreContext CoreContext { get; private set; }

        public static new App Current => (App)Application.Current;

        /// <summary>Serial port and baud rate of the last serial connection: the context's, which the windows preselect.</summary>
        public string SerialPort { get => CoreContext.SerialPort; set => CoreContext.SerialPort = value; }
        public string BaudRate { get => CoreContext.BaudRate; set => CoreContext.BaudRate = value; }

        /// <summary>Raised when <see cref="Core.CoreContext.FactoryMode"/> changes.</summary>
        public static event EventHandler FactoryModeChanged;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Must run first: it creates the context and the log adapter that everything after it
            // uses.
            SetCoreContext(DefaultUserDataFolder, true);
            // Factory mode is switched on by a "/factory" (or "-factory") argument
            CoreContext.FactoryMode = e.Args.Any(a => a.TrimStart('/', '-').Equals("factory", StringComparison.OrdinalIgnoreCase));

            // Runs after FactoryMode is set and before the main window is built, so the window
            // sees the loaded settings.
            AppStartup.LoadSettings(CoreContext);

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// Sets the folders of the user's data and the tooltips. The first call creates the context; later calls
        /// (Preferences) move the paths of the existing context, which the open windows and services hold.
        /// </summary>
        public void SetCoreContext(string userDataFolder, bool enableTooltips)
        {
            var context = CoreContext.GetDefault(AppContext.BaseDirectory, AppDataFolder, userDataFolder);
            if (CoreContext == null)
            {
                CoreContext = context;
                // The log adapter is set only here, on the first call, and is bound to this
                // instance.
                LogManager.Adapter = new LogFileLoggerFactoryAdapter(CoreContext);
            }
            else
            {
                // Copies every writable string property whose name ends in Path from the fresh
                // default. All other properties of the existing context keep their values.
                foreach (var path in typeof(CoreContext).GetProperties().Where(p => p.CanWrite && p.PropertyType == typeof(string) && p.Name.EndsWith("Path")))
                {
                    path.SetValue(CoreContext, path.GetValue(context));
                }
            }
            CoreContext.EnableTooltips = enableTooltips;

            foreach (var folder in new[] { CoreContext.AppSettingsFolderPath, CoreContext.AppLogFolderPath, CoreContext.VirtualConfigFolderPath,
                CoreContext.DownloadDataPath, CoreContext.DeployConfigPath, CoreContext.HeaderDataPath, CoreContext.DeployLogsPath,
                CoreContext.OnlineDataPath, CoreContext.ConvertedDataPath, CoreContext.FirmwarePath, CoreContext.SoftwarePath, CoreContext.SettingsPath })
            {
                // CreateDirectory does nothing for a folder that exists, so repeated calls only
                // add the missing folders.
                Directory.CreateDirectory(folder);
            }

            // The limits file and the virtual-instrument configurations (vConfig_*) shipped in Settings beside the program
            // are put in place once; files that an instrument wrote there later are kept.
            var shipped = Path.Combine(AppContext.BaseDirectory, "Settings");
            if (Directory.Exists(shipped))
            {
                foreach (var file in Directory.GetFiles(shipped))
                {
                    // Files named vConfig_* go to the virtual-instrument folder and all others go
                    // to the settings folder.
                    var target = Path.Combine(Path.GetFileName(file).StartsWith("vConfig_") ? CoreContext.VirtualConfigFolderPath : CoreContext.AppSettingsFolderPath, Path.GetFileName(file));
                    // An empty target counts as missing and is replaced; a target with content is
                    // left as it is.
                    if (!File.Exists(target) || new FileInfo(target).Length == 0)
                    {
                        File.Copy(file, target, true);
                        log.Info($"Installed {target}");
                    }
                }
            }
        }
    }
}
