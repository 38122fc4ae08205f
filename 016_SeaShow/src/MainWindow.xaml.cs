/*
 * Sets up the main window: it picks the data folder from the first command-line argument, or the
 * demo folder when there is none or LicenseChecker reports demo, and points the shared
 * PathManager.Paths at it before logging and the loader read it. DataLoader events are queued on
 * the UI thread, and a changed data file reloads every page that implements IReloadable. The
 * Sensors and Currents pages share one time-span menu whose selection is pushed to each
 * ITimeSpanned page. The window also saves the shown page as a PNG in the export folder, and adds,
 * pastes and removes licence keys through LicenseChecker, rebuilding the bound Licenses list after
 * each change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calsatra.SeaShow.GUI.Export;
using Calsatra.SeaShow.GUI.ViewModels;
using log4net;
using log4net.Config;
using log4net.Repository.Hierarchy;

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// SeaShow main window: takes the data folder from the command line (the demo data when there is none, or when
    /// only the demo licence is present), reads it with the DataLoader, exports the data as ASCII and shows the
    /// sensors, currents, waves, log and documentation pages.
    /// </summary>
    public partial class MainWindow : Window
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(MainWindow));

        private readonly DataLoader loader;
        private readonly SensorExporter sensorExporter;
        private readonly ProfileExporter profileExporter;
        private readonly WaveExporter waveExporter;
        /// <summary>
        /// One instance is handed to both the Sensors and the Currents items, so a single selection
        /// drives both pages.
        /// </summary>
        private readonly SensorsMenuViewModel timeSpanMenu = new SensorsMenuViewModel();

        public MainWindow()
        {
            string[] args = Environment.GetCommandLineArgs();
            bool demo = LicenseChecker.IsDemo();
            // GetCommandLineArgs puts the program path at index 0, so a folder was given only when
            // there are two or more entries, and demo mode ignores it. For example, "SeaShow.exe
            // run1" in a licensed install uses the full path of run1, and with no argument the
            // demo folder is used.
            string baseFolder = (demo || args.Length < 2) ? PathManager.DemoFolderPath : Path.GetFullPath(args[1]);

            // PathManager.Paths is set first because the export folder, ConfigureLogging and the
            // documentation page all read it.
            PathManager.Paths = new PathManager(baseFolder);
            Directory.CreateDirectory(PathManager.Paths.ExportFolderPath);
            // Logging is configured before the start message and before the Log page exists; the
            // appender keeps that message until LogViewModel takes it when the items are built
            // below.
            var appender = ConfigureLogging();
            log.InfoFormat("SeaShow started on \"{0}\"{1}", baseFolder, demo ? " (demo: no license, demo data only)" : "");

            loader = new DataLoader(baseFolder) { Demo = demo };
            // Each loader handler only queues its work with BeginInvoke, so status text, message
            // boxes and page reloads run on the UI thread whichever thread raises the event.
            loader.DataFileChanged += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                statusText.Text = "Data file: " + e.NewFile;
                ReloadPages();
            }));
            loader.DataFileNotFound += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
                statusText.Text = "No data file in " + e.BaseFolder));
            loader.LicenseError += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                statusText.Text = "No license for instrument " + e.BoadId;
                MessageBox.Show(this, "There is no license for instrument " + e.BoadId + ": its data is not shown.\n" +
                                      "Add the license key under Licenses.", "SeaShow", MessageBoxButton.OK, MessageBoxImage.Warning);
            }));

            sensorExporter = new SensorExporter(loader);
            profileExporter = new ProfileExporter(loader);
            waveExporter = new WaveExporter(loader);

            // The Waves page gets no menu, and only Sensors and Currents share timeSpanMenu; the
            // list order is the order of the navigation entries.
            Items = new ObservableCollection<MainItem>
            {
                new MainItem("Sensors", new SensorsViewModel(loader), timeSpanMenu),
                new MainItem("Currents", new CurrentsViewModel(loader), timeSpanMenu),
                new MainItem("Waves", new WavesViewModel(loader), null),
                new MainItem("Log", new LogViewModel(appender), new LogMenuViewModel()),
                new MainItem("Documentation", DocumentationPage(), new DocumentationMenuViewModel())
            };
            Licenses = new ObservableCollection<LicenseKeyPair>();
            RefreshLicenses();
            // On every menu change, each page implementing ITimeSpanned gets the new span, and
            // their setters reload them at once.
            timeSpanMenu.TimespanSelector.SelectionChanged += (s, e) =>
            {
                foreach (var spanned in Items.Select(i => i.Main).OfType<ITimeSpanned>())
                    spanned.TimeSpann = timeSpanMenu.TimespanSelector.Selected;
            };

            // statusText, leftLogo and the other named controls exist only after
            // InitializeComponent. The loader handlers above use them only once the loader runs,
            // which is after Loaded.
            InitializeComponent();
            // DataContext is set after Items and Licenses exist, so bindings see both collections
            // on their first evaluation.
            DataContext = this;
            ShowImage(leftLogo, PathManager.Paths.LeftLogoImagePath);
            ShowImage(topImage, PathManager.Paths.TopImagePath);

            // loader.Start runs on a thread-pool thread so the window can show first; only after
            // it returns are the pages reloaded, back on the UI thread.
            Loaded += (s, e) => Task.Run(() =>
            {
                loader.Start(TimeSpan.FromSeconds(5));
                Dispatcher.BeginInvoke(new Action(ReloadPages));
            });
            Closed += (s, e) => loader.Dispose();
        }

        public ObservableCollection<MainItem> Items { get; private set; }

        public ObservableCollection<LicenseKeyPair> Licenses { get; private set; }

        private static LogEventAppender ConfigureLogging()
        {
            // The property is set before configuring, so an XML config that names its log file
            // through LogFilePath gets the path from PathManager.
            GlobalContext.Properties["LogFilePath"] = PathManager.Paths.LogFilePath;
            // GetEntryAssembly can be null when the code is hosted by another process, so the
            // executing assembly is the fallback.
            var repository = LogManager.GetRepository(Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly());
            var config = new FileInfo(Path.Combine(PathManager.ExecFolder, PathManager.Paths.Log4NetConfigFile));
            // Without a config file next to the executable, BasicConfigurator sets up log4net's
            // default console output. The in-memory appender is added to the root logger in both
            // cases.
            if (config.Exists)
                XmlConfigurator.Configure(repository, config);
            else
                BasicConfigurator.Configure(repository);

            var appender = new LogEventAppender();
            appender.ActivateOptions();
            ((Hierarchy)repository).Root.AddAppender(appender);
            return appender;
        }

        private static UIElement DocumentationPage()
        {
            return new TextBlock
            {
                Margin = new Thickness(8),
                TextWrapping = TextWrapping.Wrap,
                Text = "SeaShow shows the data an instrument writes to the data folder while it measures: sensors, " +
                       "current profiles and waves. New data is exported as ASCII to the Export folder (export.sen, " +
                       "export.cNN per cell, export.wap; single.* hold the latest line).\n\nDocumentation: " + PathManager.DocFilePath
            };
        }

        private void ReloadPages()
        {
            foreach (var reloadable in Items.Select(i => i.Main).OfType<IReloadable>())
                reloadable.Reload();
        }

        private static void ShowImage(Image image, string path)
        {
            if (File.Exists(path))
                image.Source = new BitmapImage(new Uri(path));
        }

        /// <summary>
        /// Turns a click on the currents image into fractions of its size. For example, a click at
        /// (200, 50) on a 400 x 100 image calls Select(0.5, 0.5). A zero size returns early, so the
        /// division never sees zero.
        /// </summary>
        private void Surface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var image = (FrameworkElement)sender;
            var currents = image.DataContext as CurrentsViewModel;
            if (currents == null || image.ActualWidth <= 0 || image.ActualHeight <= 0)
                return;
            Point p = e.GetPosition(image);
            currents.Select(p.X / image.ActualWidth, p.Y / image.ActualHeight);
        }

        /// <summary>
        /// PreProcess runs before the render and PostProcess runs in the finally block, so a page
        /// that changes itself for saving is restored even when rendering or writing fails.
        /// </summary>
        private void SaveImage_Click(object sender, RoutedEventArgs e)
        {
            var item = navigation.SelectedItem as MainItem;
            if (item == null || mainContent.ActualWidth < 1 || mainContent.ActualHeight < 1)
                return;

            var saver = item.Main as IImageSaverContent;
            if (saver != null)
                saver.PreProcess();
            try
            {
                // the page's presenter, at the origin of mainContent: rendering mainContent itself would keep its offset in the window
                var page = (Visual)VisualTreeHelper.GetChild(mainContent, 0);
                // At 96 DPI the bitmap has as many pixels as mainContent has device-independent
                // units; fractional sizes are truncated.
                var bitmap = new RenderTargetBitmap((int)mainContent.ActualWidth, (int)mainContent.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(page);
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));

                Directory.CreateDirectory(PathManager.Paths.ExportFolderPath);
                // The name holds the page title and the local time to the second, so two saves in
                // the same second give the same name, and FileMode.Create overwrites the first.
                string file = PathManager.Paths.ExportImagePath(item.Title + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"), 0);
                using (var fs = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    encoder.Save(fs);
                }
                log.InfoFormat("View saved as {0}", file);
                statusText.Text = "Saved " + file;
            }
            catch (Exception ex)
            {
                log.Error("Unable to save the view as image", ex);
                MessageBox.Show(this, "Unable to save the image: " + ex.Message, "SeaShow", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                if (saver != null)
                    saver.PostProcess();
            }
        }

        private void OpenDataFolder_Click(object sender, RoutedEventArgs e)
        {
            OpenFolder(PathManager.Paths.BaseFolder);
        }

        private void OpenExportFolder_Click(object sender, RoutedEventArgs e)
        {
            OpenFolder(PathManager.Paths.ExportFolderPath);
        }

        /// <summary>
        /// Nothing happens for a missing folder. UseShellExecute is needed for the shell to open a
        /// folder path, since a folder is not an executable.
        /// </summary>
        private static void OpenFolder(string folder)
        {
            if (Directory.Exists(folder))
                Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
        }

        private void AddLicense_Click(object sender, RoutedEventArgs e)
        {
            // Name and key are trimmed, so stray spaces from the text boxes do not reach
            // LicenseChecker.
            AddLicenses(new[] { new LicenseKeyPair(licenseName.Text.Trim(), licenseKey.Text.Trim()) });
        }

        private void PasteLicenses_Click(object sender, RoutedEventArgs e)
        {
            LicenseKeyPair[] pairs;
            try
            {
                // Any parse error is shown to the user and nothing is added.
                pairs = LicenseChecker.Parse(Clipboard.GetText());
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "The clipboard holds no license lines (\"name\" \"key\"): " + ex.Message, "SeaShow");
                return;
            }
            AddLicenses(pairs);
        }

        private void AddLicenses(IEnumerable<LicenseKeyPair> pairs)
        {
            var refused = new List<string>();
            int added = 0;
            foreach (var pair in pairs)
            {
                // Keys are upper-cased before AddLicense, so keys typed in lower case are accepted
                // the same way. Every pair AddLicense returns false for is listed by name in the
                // message.
                if (LicenseChecker.AddLicense(pair.Name, pair.License.ToUpperInvariant()))
                    added++;
                else
                    refused.Add(pair.Name);
            }
            RefreshLicenses();
            string text = added + " license(s) added; restart SeaShow to show the instruments' data.";
            if (refused.Count > 0)
                text += "\nNot added (invalid key or already present): " + string.Join(", ", refused);
            MessageBox.Show(this, text, "SeaShow");
        }

        private void RemoveLicense_Click(object sender, RoutedEventArgs e)
        {
            var pair = licenseList.SelectedItem as LicenseKeyPair;
            if (pair == null)
                return;
            // The removal goes by key, not by name. The list is refreshed even when RemoveLicense
            // returns false.
            if (LicenseChecker.RemoveLicense(pair.License))
                log.InfoFormat("License {0} removed", pair.Name);
            RefreshLicenses();
        }

        private void RefreshLicenses()
        {
            Licenses.Clear();
            // A null Licenses from LicenseChecker is treated as an empty list.
            foreach (var pair in LicenseChecker.Licenses ?? Enumerable.Empty<LicenseKeyPair>())
                Licenses.Add(pair);
        }
    }
}
