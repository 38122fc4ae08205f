/*
 * Collects AD2CP data files into a list, reads the instrument configuration stored inside each
 * file, and exports each file to the chosen formats in a save folder. Files enter through the add
 * dialog or drag-and-drop, and both paths go through AddFile, which skips duplicates, offers
 * repair, and parses the embedded configuration. Start runs a background task that re-reads each
 * file's configuration and calls ExportToMatlabFile. That method blocks on the conversion service
 * and forwards progress to the UI dispatcher. When the service reports multiple configurations,
 * SplitFile rewrites the file into numbered parts. Option properties raise PropertyChanged so the
 * XAML bindings stay in sync.
 */
using Common.Logging;
using Microsoft.WindowsAPICodePack.Dialogs;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.AD2CP.Serializer;
using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Parser;
using Calsatra.Driver.AD2CP.Parser.Command;
using Helper = Calsatra.Driver.AD2CP.Parser.Command.Helper;
using Calsatra.Windows.Common;
using Calsatra.SeaConfig.Core.Service;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;

namespace Calsatra.SeaConfig.StndApp
{
    /// <summary>
    /// Interaction logic for DataConversionWindow.xaml
    /// </summary>
    public partial class DataConversionWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Block read limit passed to the block enumerator in SplitFile; 524_288 bytes is 512 KiB.
        /// </summary>
        private const int BINARYBUFFERLIMIT = 524_288;

        private readonly ILog log = LogManager.GetLogger(typeof(DataConversionWindow));
        /// <summary>
        /// Only AddFile adds to this list and only Clear empties it; the conversion task enumerates
        /// it from a background thread.
        /// </summary>
        private ObservableCollection<DataFileItem> fileItems = new ObservableCollection<DataFileItem>();
        public ObservableCollection<DataFileItem> FileItems => fileItems;

        /// <summary>
        /// Export destination; it starts from the core context's converted-data path and is opened
        /// in the shell after a successful run.
        /// </summary>
        private string saveFolder;

        private bool busy;

        public string SaveFolder
        {
            get => saveFolder;
            set
            {
                saveFolder = value;
                OnPropertyChanged("SaveFolder");
            }
        }

        public bool Busy
        {
            get => busy;
            set
            {
                busy = value;
                OnPropertyChanged("Busy");
            }
        }

        private bool coordinateTrans;
        public bool CoordinateTrans
        {
            get => coordinateTrans;
            set
            {
                coordinateTrans = value;
                OnPropertyChanged("CoordinateTrans");
            }
        }
        private bool use3DArrays;
        public bool Use3DArrays
        {
            get => use3DArrays;
            set
            {
                use3DArrays = value;
                OnPropertyChanged("Use3DArrays");
            }
        }
        private bool compress;
        public bool Compress
        {
            get => compress;
            set
            {
                compress = value;
                OnPropertyChanged("Compress");
            }
        }

        /// <summary>
        /// Passed unchanged to RunExport; defaults to 100.
        /// </summary>
        int maxFileScaleFactor = 100;
        public int MaxFileScaleFactor
        {
            get => maxFileScaleFactor;
            set { maxFileScaleFactor = value; OnPropertyChanged("MaxFileScaleFactor"); }
        }

        /// <summary>
        /// Matlab output is on by default; the three format flags are OR-ed into one ExportFormat
        /// in ExportToMatlabFile, which stays 0 if all three are off.
        /// </summary>
        private bool matlabFormat = true;
        public bool MatlabFormat
        {
            get => matlabFormat;
            set { matlabFormat = value; OnPropertyChanged("MatlabFormat"); }
        }

        private bool pd0Format = false;
        public bool Pd0Format
        {
            get => pd0Format;
            set { pd0Format = value; OnPropertyChanged("Pd0Format"); }
        }

        private bool csvFormat = false;
        public bool CsvFormat
        {
            get => csvFormat;
            set { csvFormat = value; OnPropertyChanged("CsvFormat"); }
        }

        /// <summary>
        /// DataContext is the window itself, so the XAML binds directly to these properties.
        /// </summary>
        public DataConversionWindow()
        {
            InitializeComponent();
            this.StateChanged += MainWindowStateChangeRaised;
            this.SetValue(ToolTipBehavior.ToolTipEnabledProperty, App.CoreContext.EnableTooltips);
            this.DataContext = this;
            SaveFolder = App.CoreContext.ConvertedDataPath;
            // The hint overlay sits on the file grid until the first file is added.
            hintAdorner = new HintAdorner(DataGrid_FileList);
            adornerLayer = AdornerLayer.GetAdornerLayer(DataGrid_FileList);
            adornerLayer.Add(hintAdorner);
        }

        /// <summary>
        /// Every bound window command is always enabled.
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
        /// Keeps exactly one of the restore and maximize buttons visible to match the current
        /// window state.
        /// </summary>
        private void MainWindowStateChangeRaised(object sender, EventArgs eventArgs)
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

        /// <summary>
        /// Order matters here: the exact-path duplicate check runs before the bug check, so a file
        /// already listed is not checked or prompted for again. Repair is offered before the file
        /// is listed. The configuration parse at the end discards its result, but it shows any
        /// unsupported-file messages and sets the parser's firmware version; the file stays in the
        /// list either way.
        /// </summary>
        private void AddFile(string filePath)
        {
            if (fileItems.Any(x => x.FilePath == filePath)) return;
            if (OfferRepairIfNeeded(filePath)) return;
            fileItems.Add(new DataFileItem() { FileName = Path.GetFileName(filePath), FilePath = filePath });
            // GetAdorners returns null once the grid has no adorners, so the hint is removed only
            // on the first add.
            if (adornerLayer.GetAdorners(DataGrid_FileList) != null)
                adornerLayer.Remove(hintAdorner);
            GetBBPConfigFromDataFile(filePath);
        }

        /// <summary>
        /// Checks a newly added file for known bugs and offers to run the repair tool
        /// if any are found. Returns true if the caller should skip adding this file
        /// (the user accepted the offer and the repair window was shown).
        /// </summary>
        private bool OfferRepairIfNeeded(string filePath)
        {
            BugCheckResult result;
            try
            {
                // If the check throws, the failure is logged and the file is added normally, the
                // same as when no bug is found.
                result = new FileRepairService().CheckForBugs(filePath, false, App.CoreContext.FactoryMode);
            }
            catch (Exception ex)
            {
                log.Warn($"Issue check failed while adding file: {filePath}", ex);
                return false;
            }

            // A null result is treated as no bug.
            if (result == null || !result.HasBug) return false;

            string name = Path.GetFileName(filePath);
            string msg = $"{name}\r\n\r\n" +
                "This file is affected by known compass/firmware bugs and should be repaired before conversion.\r\n\r\n" +
                "Open the File Repair window now?";

            if (MessageBox.Show(this, msg, "File Repair", MessageBoxButton.YesNo, MessageBoxImage.Warning)
                != MessageBoxResult.Yes)
                return false;

            var repairWindow = new FileRepairWindow(filePath);
            repairWindow.Owner = this;
            repairWindow.ShowDialog();

            // Whatever the user did in the repair window (repaired the file or cancelled),
            // don't add the file to the conversion list automatically.
            return true;
        }

        private void Button_AddFile_OnClick(object sender, RoutedEventArgs e)
        {
            // Several .ad2cp files can be picked at once; each one goes through AddFile exactly as
            // dropped files do.
            var fileDialog = new System.Windows.Forms.OpenFileDialog();
            fileDialog.Multiselect = true;
            fileDialog.Filter = "AD2CP Data File (*.ad2cp)|*.ad2cp";
            if (fileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (var file in fileDialog.FileNames)
                {
                    AddFile(file);
                }
            }
        }

        /// <summary>
        /// Walks the file's blocks looking for a string block whose first byte is one of three ids.
        /// It reads FW and FWMINOR from the GETHW setting, checks the version, sets the static
        /// Helper.FirmwareVersion and returns the parsed configuration. The first accepted block
        /// ends the search. Null means no accepted block was found.
        /// </summary>
        private BBPConfiguration GetBBPConfigFromDataFile(String dataFile)
        {
            const int BlockReadLimit = 524_288;
            int readFailCounter = 0;
            foreach (DataBlock b in Builder.BlockEnumerableFromFile(dataFile, BlockReadLimit))
            {
                if (b.Type.Equals(DataBlockTypes.Ad2cpString))
                {
                    // String blocks with any other first byte are skipped, and they do not count
                    // toward the 100-block limit below.
                    if (!(b[0] == 0x10 || b[0] == 0x12 || b[0] == 0x11)) continue;

                    byte[] dest = b.Detach(1);
                    var bbpConfigParser = new BBPConfigurationParser();
                    var deploySvc = CommonServiceLocator.ServiceLocator.Current.GetInstance<IDeployFileService>();
                    string firmware = deploySvc.FindConfigSetting(Encoding.UTF8.GetString(dest), "GETHW", "FW");
                    // Underscores become dots, so FW "2_20" turns into "2.20"; a missing FW value
                    // becomes "".
                    firmware = firmware?.Replace('_', '.') ?? "";
                    string minorFW = deploySvc.FindConfigSetting(Encoding.UTF8.GetString(dest), "GETHW", "FWMINOR");

                    // For example, FW "2_20" with FWMINOR "3" gives "2.20.3", and with no minor it
                    // gives "2.20.0". When FW is empty this string is unused and the bundled
                    // default version applies.
                    String vStr = firmware + "." + (String.IsNullOrEmpty(minorFW) ? "0" : minorFW);
                    Version version = firmware == "" ? App.CoreContext.BUNDLED_FIRMWARE_SIG1000 : new Version(vStr);

                    // Outside factory mode, only versions accepted by one of the two helper checks
                    // pass. A rejected block shows a message and scanning continues with later
                    // blocks.
                    if (!App.CoreContext.FactoryMode && !Helper.IsSignature(version) && !Helper.IsEco(version))
                    {
                        MessageBox.Show($"Conversion not supported.\n\r\r\n{dataFile}\r\nis not a Signature instrument data file.", "Data conversion", MessageBoxButton.OK, MessageBoxImage.Hand);
                        continue;
                    }

                    // Versions below the minimum are refused the same way, with a message, and
                    // scanning continues.
                    if (version < App.CoreContext.MIN_FIRMWARE_SIG1000)
                    {
                        MessageBox.Show($"Conversion of data files collected with firmware {version}\r\nis not supported.", "Data conversion", MessageBoxButton.OK, MessageBoxImage.Hand);
                        continue;
                    }

                    // Helper.FirmwareVersion is static state shared with the parser. Each call
                    // overwrites it before ParseConfig, so parsing follows the file read last.
                    if (firmware == "")
                    {
                        Helper.FirmwareVersion = App.CoreContext.BUNDLED_FIRMWARE_SIG1000;
                    }
                    else
                    {
                        // Make sure there is a minor version "_x" or ".x" at the end, otherwise latest code will be used.
                        if (String.IsNullOrEmpty(minorFW))
                        {
                            // For example, FW "3" becomes "3.0", while "2.20" already has a dot
                            // and is kept as it is.
                            if (!firmware.Contains('.')) firmware += ".0";
                            Helper.FirmwareVersion = new Version(firmware);
                        }
                        else
                            Helper.FirmwareVersion = new Version(firmware + "." + minorFW);
                    }
                    return bbpConfigParser.ParseConfig(Encoding.UTF8.GetString(dest));
                }
                // Only blocks that are not string blocks reach this counter; the 100th such block
                // ends the search with null.
                if (++readFailCounter == 100) return null;
            }
            return null;
        }

        /// <summary>
        /// Only the list is emptied; the save folder and the export options are kept.
        /// </summary>
        private void Button_Clear_OnClick(object sender, RoutedEventArgs e)
        {
            fileItems.Clear();
        }


        /// <summary>
        /// The conversion runs off the UI thread. For each file it re-reads the configuration,
        /// which also resets Helper.FirmwareVersion for that file, and then exports it. Any
        /// instrument name containing "glider" stops the whole run and records that file's name for
        /// the message below. The success flag is overwritten by each export, so it holds the
        /// result of the last file exported.
        /// </summary>
        private void Button_Start_OnClick(object sender, RoutedEventArgs e)
        {
            Busy = true;
            bool success = true;
            string notSupportedFileName = "";
            Task.Run(() =>
            {
                // One token from the progress control is passed to every export and checked after
                // each file.
                var token = ProgressControl.GetCancellationToken();
                foreach (DataFileItem file in fileItems)
                {
                    var configuration = GetBBPConfigFromDataFile(file.FilePath);
                    if (configuration != null)
                    {
                        // ToLower makes the match case-insensitive, so "Glider" and "GLIDER" both
                        // stop the run.
                        if (configuration.Details.Id.InstrumentName.ToLower().Contains("glider"))
                        {
                            notSupportedFileName = file.FileName;
                            break;
                        }
                        success = ExportToMatlabFile(file.FilePath, configuration, token);
                    }
                    if (token.IsCancellationRequested)
                    {
                        break;
                    }
                }
                // Message boxes must be raised on the UI thread, hence Dispatcher.Invoke from the
                // background task.
                Dispatcher.Invoke(() =>
                {
                    if (token.IsCancellationRequested)
                    {
                        MessageBox.Show("Data conversion cancelled.", "Data conversion", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
                    }
                });
                Busy = false;
                ProgressControl.Reset();
            }).ContinueWith(t =>
            {
                // This continuation runs whether or not the task faulted. The loop unwraps nested
                // AggregateExceptions to show the innermost message; for example, an
                // AggregateException that wraps an IOException shows the IOException text. The
                // task body never reached its own reset when it faulted, so Busy and progress are
                // reset here.
                if (t.IsFaulted)
                {
                    Exception ex = t.Exception;
                    while (ex is AggregateException && ex.InnerException != null)
                        ex = ex.InnerException;
                    Busy = false;
                    ProgressControl.Reset();
                    MessageBox.Show($"Data conversion failed.{Environment.NewLine}{Environment.NewLine}{ex.Message}", "Data conversion", MessageBoxButton.OK, MessageBoxImage.Error);
                }

                // A recorded unsupported file takes priority over opening the output folder. If
                // the update checker returns a link, OK starts the download; otherwise the dialog
                // only reports the problem.
                if (notSupportedFileName != "")
                {
                    Dispatcher.Invoke(() =>
                    {
                        string msg = $"The conversion of {notSupportedFileName} was cancelled\r\ndue to missing or invalid configuration\r\nor unsupported instrument type.";
                        string downloadLink = new UpdateChecker("https://updates.example/lib/update-1/update-file").GetUrl("MIDAS");
                        if (downloadLink != null)
                        {
                            msg += "\r\n\r\nPress OK to download and try with the MIDAS software.";
                            msg += "\r\n\r\nThe file will be stored in\r\n" + App.CoreContext.SoftwarePath;
                        }
                        if (MessageBox.Show(msg, "Data conversion", MessageBoxButton.OKCancel, MessageBoxImage.Error) == MessageBoxResult.OK)
                        {
                            if (downloadLink != null)
                            {
                                // The download name is built by removing the "/at_download/file"
                                // suffix, taking the last path segment, and adding ".zip" if it is
                                // missing; for example, ".../tool-2/at_download/file" becomes
                                // "tool-2.zip".
                                string downloadFileName = Path.GetFileName(downloadLink.Replace("/at_download/file", ""));
                                if (!downloadFileName.EndsWith(".zip")) downloadFileName += ".zip";
                                string localFile = App.CoreContext.SoftwarePath + "\\" + downloadFileName;
                                WebTools.Download(this, downloadLink, localFile, "Software download");
                            }
                        }

                    });
                }
                else
                {
                    // The output folder opens only when the task did not fault and the last export
                    // reported success.
                    if (!t.IsFaulted && success)
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(saveFolder) { UseShellExecute = true });
                    }
                }
            });
        }

        /// <summary>
        /// Runs on the background task and blocks until the export finishes. It returns false when
        /// the user declines to replace an existing .mat file, when a delete fails, or when a
        /// non-cancelled export throws. A cancelled export still returns true.
        /// </summary>
        private bool ExportToMatlabFile(string dataPath, BBPConfiguration config, CancellationToken token)
        {
            bool success = true;
            bool isWriting = false;
            string prefix = "";
            double writingProgress = 0;
            string dataPathNameWithoutEx = Path.GetFileNameWithoutExtension(dataPath);

            // Only an exact "<name>.mat" in the top level of the save folder matches, whichever
            // formats are selected.
            var SameMatPath = Directory.GetFiles(saveFolder, "*.mat")
                .Where(f => Path.GetFileName(f).Equals(dataPathNameWithoutEx + ".mat"));
            // The query is lazy, so Count and the foreach below each enumerate the folder again.
            if (SameMatPath.Count() != 0)
            {
                if (MessageBox.Show($"Mat file converted from {Path.GetFileName(dataPath)} exists.\r\n\r\nDo you want to replace it?", "Data conversion", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    foreach (string path in SameMatPath)
                    {
                        try
                        {
                            File.Delete(path);
                        }
                        catch (Exception)
                        {
                            MessageBox.Show($"Unable to delete file {path}" + $"Data conversion cancelled.", "Data conversion", MessageBoxButton.OK, MessageBoxImage.Warning);
                            return false;
                        }
                    }
                }
                else
                {
                    MessageBox.Show($"Data conversion cancelled.", "Data conversion", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            // BeginInvoke queues the progress reset without waiting for the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ProgressControl.Update(0, $"Export to Matlab...");
            }), null);
            Exception taskException = null;
            try
            {
                DataConversionService converter = new DataConversionService();
                // Starts with no flags; each enabled option adds its own flag.
                ExportFormat format = 0;
                if (matlabFormat) format = format.AddFlag(ExportFormat.Matlab);
                if (pd0Format) format = format.AddFlag(ExportFormat.Pd0);
                if (csvFormat) format = format.AddFlag(ExportFormat.Csv);

                var task = converter.RunExport(format, dataPath, saveFolder,
                              config, true, coordinateTrans, use3DArrays, compress, maxFileScaleFactor, SelectedSeparator, CsvCoordinateSystem,
                              token, new Progress<double>((v) =>
                              {
                                  Dispatcher.BeginInvoke(new Action(() =>
                                  {
                                      // Negative progress values mark a writing phase and select
                                      // the label: values from -1 to below 0 give "MatLab ",
                                      // values below -1 down to -2 give "PD0 ", and values below
                                      // -2 give "CSV ". For example, -1 gives MatLab, -1.5 gives
                                      // PD0 and -3 gives CSV. Values of 0 or more are conversion
                                      // percentages.
                                      if (v < 0)
                                      {
                                          writingProgress = 0;
                                          prefix = "MatLab ";
                                          if (v < -2) prefix = "CSV ";
                                          else if (v < -1) prefix = "PD0 ";
                                          Cursor = Cursors.Wait;
                                          // The writing phase reports no percentage, so a
                                          // background loop updates the bar once per second with a
                                          // counter that cycles from 0 to 99 until isWriting is
                                          // cleared.
                                          if (!isWriting)
                                          {
                                              Task.Run(() =>
                                              {
                                                  isWriting = true;
                                                  while (isWriting)
                                                  {
                                                      Thread.Sleep(1000);
                                                      ProgressControl.Update(Math.Round(writingProgress, 2), $"Writing {prefix}{dataPathNameWithoutEx}");
                                                      writingProgress = (writingProgress + 1) % 100;
                                                  }
                                              });
                                          }
                                      }
                                      else
                                      {
                                          // Any non-negative value ends the writing phase: it
                                          // restores the cursor, stops the ticking loop and shows
                                          // the real percentage.
                                          Cursor = null;
                                          isWriting = false;
                                          prefix = "";
                                          ProgressControl.Update(Math.Round(v, 2), $"Converting {dataPathNameWithoutEx}");
                                      }
                                  }), null);
                              }));
                task.ContinueWith(t =>
                {
                });
                // Wait blocks this background thread until the export ends; a failure surfaces as
                // an AggregateException, which the catch below stores.
                task.Wait();
            }
            catch (Exception ex)
            {
                log.Warn(ex.Message, ex);
                taskException = ex;
            }
            // Stops the ticking loop whatever the outcome of the export.
            isWriting = false;
            Dispatcher.Invoke(() =>
            {
                // After cancellation, errors are not reported and success stays true.
                if (!token.IsCancellationRequested && taskException != null)
                {
                    var ex = taskException;
                    while (ex is AggregateException && ex.InnerException != null)
                        ex = ex.InnerException;
                    // An error message containing "multiple configurations" leads to the split
                    // offer instead of the plain error box.
                    if (ex.Message.Contains("multiple configurations"))
                    {
                        SplitFile(dataPath);
                    }
                    else
                    {
                        MessageBox.Show($"Data conversion failed.{Environment.NewLine}{Environment.NewLine}{ex.Message}", "Data conversion", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    success = false;
                }
            });

            return success;
        }

        /// <summary>
        /// After the user confirms, the file is copied block by block. Each string block containing
        /// "GETCLOCK" closes the current part and opens the next one, so "data.ad2cp" yields
        /// "data_0.ad2cp", "data_1.ad2cp" and so on. Blocks before the first such string block are
        /// not written because no output stream exists yet.
        /// </summary>
        private void SplitFile(string filename)
        {
            if (MessageBox.Show($"Data conversion failed.{Environment.NewLine}" +
                        $"The file contains data for multiple configurations.{Environment.NewLine}" +
                        $"Do you want to split the data into separate files?{Environment.NewLine}" +
                        $"The files will have a sequence number appended to their names{Environment.NewLine}" +
                        $"and can be converted separately.", "Data conversion", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.No)
            { 
                return;
            }
            var i = 0;
            BinaryWriter outputStream = null;
            Cursor = Cursors.Wait;
            foreach (DataBlock b in Builder.BlockEnumerableFromFile(filename, BINARYBUFFERLIMIT))
            {
                if (b.Type.Equals(DataBlockTypes.Ad2cpString))
                {
                    if(StringRecord.DeSerialize(new StringDataRecord(), b).Content.Contains("GETCLOCK"))
                    {
                        outputStream?.Dispose();
                        // FileMode.Create overwrites any part files left from an earlier split.
                        outputStream = new BinaryWriter(File.Open(Path.ChangeExtension(filename, null) + "_" + i.ToString() + Path.GetExtension(filename), FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
                        i++;
                    }

                }
                outputStream?.Write(b.RawBytes);
            }
            outputStream?.Dispose();
            Cursor = null;
        }

        /// <summary>
        /// The folder picker opens at the current save folder; cancelling leaves SaveFolder
        /// unchanged.
        /// </summary>
        private void Button_ChangeFolder_OnClick(object sender, RoutedEventArgs e)
        {
            var commonOpenFileDialog = new CommonOpenFileDialog()
            {
                InitialDirectory = saveFolder,
                IsFolderPicker = true
            };
            if (commonOpenFileDialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                SaveFolder = commonOpenFileDialog.FileName;
            }
        }

    

        private void button_ShowDataFolder_OnClick(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(saveFolder) { UseShellExecute = true });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // Create the OnPropertyChanged method to raise the event
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Only files with the .ad2cp extension, compared case-insensitively, are added; all other
        /// files are counted and reported together in one warning.
        /// </summary>
        private void DataGrid_File_OnDrop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop) == true)
            {
                var invalidFiles = new List<String>();
                string[] fileNames = e.Data.GetData(DataFormats.FileDrop) as string[];
                foreach (string file in fileNames)
                {
                    if (!Path.GetExtension(file).Equals(".ad2cp", StringComparison.OrdinalIgnoreCase))
                    {
                        invalidFiles.Add(file);
                        continue;
                    }
                    this.AddFile(file);
                }
                if (invalidFiles.Count != 0)
                {
                    // The wording switches between singular and plural; for example, 3 rejected
                    // files gives "3 files are not added."
                    var sValue = "1 file is not added.";
                    if (invalidFiles.Count > 1)
                    {
                        sValue = invalidFiles.Count + " files are not added.";
                    }

                    MessageBox.Show(this, sValue + " \r\nOnly Signature instrument data files are allowed.", "Signature Deployment",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        /// <summary>
        /// The default separators are ";" and ","; SeparatorComboBox_Loaded selects index 0, so ";"
        /// is chosen at first. The selected value is passed to RunExport.
        /// </summary>
        private ObservableCollection<string> separators = new ObservableCollection<string>(new string[] { ";", "," });
        public IEnumerable Separators => separators;
        private string selectedSeparator;
        public string SelectedSeparator
        {
            get => selectedSeparator;
            set
            {
                selectedSeparator = value;
                OnPropertyChanged("SelectedSeparator");
            }
        }

        /// <summary>
        /// This is a write-only property for text typed into the combo box. A non-empty value that
        /// is not already listed is added and selected; empty or duplicate values are ignored.
        /// </summary>
        public string NewSeparatorItem
        {
            set
            {
                if (!string.IsNullOrEmpty(value) && !separators.Contains(value))
                {
                    separators.Add(value);
                    SelectedSeparator = value;
                }
            }
        }

        private void SeparatorComboBox_Loaded(object sender, RoutedEventArgs e)
        {
            SeparatorComboBox.SelectedIndex = 0;
        }

        private HintAdorner hintAdorner;
        private AdornerLayer adornerLayer;

        /// <summary>
        /// Passed to RunExport together with the separator.
        /// </summary>
        private Calsatra.Core.Data.Models.CoordinateSystem csvCoordinateSystem;
        public Calsatra.Core.Data.Models.CoordinateSystem CsvCoordinateSystem
        {
            get => csvCoordinateSystem;
            set
            {
                csvCoordinateSystem = value;
                OnPropertyChanged("CsvCoordinateSystem");
            }
        }
    }
}
