/*
 * Lists the files on a connected network instrument's recorder, groups them into recordings, and
 * lets the user download, view or erase them. Init fills remoteFiles from the instrument, and
 * UpdateFileList turns that list into FileItem rows bound to the grid. The row buttons then call
 * DownloadFiles, HandleFileListViewClicked and DownloadSupportFiles. Each download runs on a
 * background task while a modal ProgressWindow blocks the UI thread, and the task's continuation
 * closes that window through the Dispatcher. The shared field saveFileFolder is set by each
 * download entry point before any per-file download runs, and later steps such as the log
 * downloads and the open-folder prompt read it.
 */
using Common.Logging;
using Microsoft.WindowsAPICodePack.Dialogs;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.FTP;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.Parser;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.Core.Service;
using Calsatra.SeaConfig.Core.VirtualModel;
using Calsatra.SeaConfig.ViewControls;
using Calsatra.Windows.Common;



using SeaConfigFormsApp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;
using System.Drawing;
using MessageBoxOptions = System.Windows.MessageBoxOptions;

namespace Calsatra.SeaConfig.StndApp
{
  /// <summary>
  /// Interaction logic for DataRetrivalWindow.xaml
  /// </summary>
  public partial class DataRetrivalWindow : Window, INotifyPropertyChanged
  {
    private readonly ILog log = LogManager.GetLogger(typeof(DataRetrivalWindow));
    private IInstrument instrument;
    private string saveFolder;
    /// <summary>
    /// Folder the current download writes into. DownloadFiles or the Download all handler sets it;
    /// the out overload of DownloadFile, the log and support downloads, ConcatenateFiles and the
    /// open-folder prompts read it.
    /// </summary>
    private string saveFileFolder;
    /// <summary>
    /// Mirrors the show-all check box. When true, files that belong to no bundle get their own
    /// rows.
    /// </summary>
    private bool showAllFiles;
    /// <summary>
    /// Maps the extension-less name of each config or deploy file to the recorder files grouped
    /// under it. UpdateFileList clears and rebuilds it on every refresh.
    /// </summary>
    private Dictionary<string, List<RemoteFile>> remoteDataAndConfigBundles = new Dictionary<string, List<RemoteFile>>();
    /// <summary>
    /// The instrument's file listing as last read by Init or after an erase. Every grid row and
    /// every Download all pass is built from it.
    /// </summary>
    private List<RemoteFile> remoteFiles = new List<RemoteFile>();

    /// <summary>
    /// Rows bound to the data grid; UpdateFileList clears and refills it each time.
    /// </summary>
    public ObservableCollection<FileItem> FileItems { get; } = new ObservableCollection<FileItem>();

    public DataRetrivalWindow()
    {
      InitializeComponent();
      StateChanged += new EventHandler(MainWindowStateChangeRaised);
      this.SetValue(ToolTipBehavior.ToolTipEnabledProperty, App.CoreContext.EnableTooltips);
      // Binding to itself lets the XAML read SaveFolder and receive its PropertyChanged
      // notifications.
      DataContext = this;
      dataGridFiles.ItemsSource = FileItems;
      // Goes through the property setter so the bound folder text shows the default download path
      // from the start.
      SaveFolder = App.CoreContext.DownloadDataPath;
    }

    // Can execute.
    void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
      // The window chrome commands are enabled in every state.
      e.CanExecute = true;
    }

    // Minimize window.
    void CommandBinding_Executed_Minimize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      System.Windows.SystemCommands.MinimizeWindow(this);
    }

    // Maximize window.
    void CommandBinding_Executed_Maximize(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      System.Windows.SystemCommands.MaximizeWindow(this);
    }

    // Restore window.
    void CommandBinding_Executed_Restore(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      System.Windows.SystemCommands.RestoreWindow(this);
    }

    // Close window.
    void CommandBinding_Executed_Close(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
      System.Windows.SystemCommands.CloseWindow(this);
    }

    // Windows State changed.
    void MainWindowStateChangeRaised(object sender, EventArgs eventArgs)
    {
      // Swaps the maximize and restore buttons so only the one that applies is visible, and uses a
      // border of 8 while maximized and 0 otherwise.
      if (this.WindowState == WindowState.Maximized)
      {
        this.MainWindowBorder.BorderThickness = new System.Windows.Thickness(8);

        this.RestoreButton.Visibility = Visibility.Visible;
        this.MaximizeButton.Visibility = Visibility.Collapsed;
      }
      else
      {
        this.MainWindowBorder.BorderThickness = new System.Windows.Thickness(0);

        this.RestoreButton.Visibility = Visibility.Collapsed;
        this.MaximizeButton.Visibility = Visibility.Visible;
      }
    }

    public string SaveFolder

    {
      get { return saveFolder; }
      // Raising PropertyChanged here is what updates the folder shown in the window after the
      // folder picker changes it.
      set { saveFolder = value; OnPropertyChanged("SaveFolder"); }
    }

    /// <summary>
    /// Returns true once the file list is read and shown. Any failure, including the two connection
    /// checks, is logged, shown in a message box and reported as false.
    /// </summary>
    public bool Init(IInstrument instrument)
    {
      // The cursor in force on entry is restored in finally, so the wait cursor never outlives the
      // call, even when GetFiles throws.
      var liveCursor = System.Windows.Input.Mouse.OverrideCursor;
      try
      {
        if ((instrument == null) || !instrument.Connected)
        {
          throw new InvalidOperationException("Connect to an instrument before retrieving recorder data.");
        }
        if (instrument.IsSerialPort)
        {
          throw new InvalidOperationException("Recorder data retrieval requires a network connection. Reconnect to the instrument over Ethernet.");
        }

        this.instrument = instrument;
        // Clearing first means a second Init replaces the listing instead of appending to it.
        this.remoteFiles.Clear();
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        this.remoteFiles.AddRange(this.instrument.GetFiles());
        UpdateFileList();
        return true;
      }
      catch (Exception ex)
      {
        log.Error(ex.Message, ex);
        System.Windows.MessageBox.Show($"Data retrieval failed." + System.Environment.NewLine + System.Environment.NewLine + ex.Message,
                         $"Recorder data retrieval", MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }
      finally
      {
        System.Windows.Input.Mouse.OverrideCursor = liveCursor;
      }
    }

    /// <summary>
    /// Rebuilds the grid rows in four passes. First it creates one empty bundle per config or
    /// deploy base name, then attaches pattern-matching files to the bundle whose name they start
    /// with, then drops bundles that hold exactly one file, and finally turns each remaining bundle
    /// into a FileItem. Duplicate base names collapse into a single bundle.
    /// </summary>
    private void UpdateFileList()
    {
      this.FileItems.Clear();
      this.remoteDataAndConfigBundles.Clear();
      // Get all config and deploy files 
      foreach (RemoteFile fi in this.remoteFiles.ToArray())
      {
        if (FileNameHelper.IsConfigFile(fi.Name) || FileNameHelper.IsDeployFile(fi.Name))
        {
          string baseName = Path.GetFileNameWithoutExtension(fi.Name);
          if (baseName != null && !this.remoteDataAndConfigBundles.ContainsKey(baseName))
          {
            this.remoteDataAndConfigBundles.Add(baseName, new List<RemoteFile>());
          }
        }
      }
      // Add attached data files into bundle
      foreach (RemoteFile fi in this.remoteFiles.ToArray())
      {
        // Match file name pattern
        if (FileNameHelper.MatchFileNamePattern(fi.Name))
        {
          // Each file goes only into the first bundle, in dictionary enumeration order, whose key
          // is a case-insensitive prefix of its name. A config or deploy file that matches the
          // pattern lands in its own bundle this way.
          foreach (KeyValuePair<string, List<RemoteFile>> bundle in this.remoteDataAndConfigBundles)
          {
            if (fi.Name.StartsWith(bundle.Key, StringComparison.OrdinalIgnoreCase))
            {
              bundle.Value.Add(fi);
              break;
            }
          }
        }
      }
      // Remove key that has empty config and deploy file
      foreach (string key in this.remoteDataAndConfigBundles.Select(x => x.Value.Count != 1 ? string.Empty : x.Key).ToArray())
      {
        if (!string.IsNullOrEmpty(key))
        {
          this.remoteDataAndConfigBundles.Remove(key);
        }
      }
      // Add to FileItems
      foreach (KeyValuePair<string, List<RemoteFile>> bundle in this.remoteDataAndConfigBundles)
      {
        // Size is the sum over the bundle and the timestamp is the earliest file time. An empty
        // bundle keeps size 0 and DateTime.MaxValue.
        long size = 0;
        DateTime timestamp = DateTime.MaxValue;
        FileItem fileItem = new FileItem();
        foreach (RemoteFile fi in bundle.Value)
        {
          size += fi.Size;
          if (fi.Timestamp < timestamp)
          {
            timestamp = fi.Timestamp;
          }
          if (FileNameHelper.IsDataFile(fi.Name))
          {
            if (FileNameHelper.IsAveragedFile(fi.Name))
            {
              fileItem.AveragedFileName = fi.Name;
            }
            else if ((Path.GetFileNameWithoutExtension(fi.Name).Length > Path.GetFileNameWithoutExtension(bundle.Key).Length))
            {
              fileItem.DataFiles.Add(fi.Name);
              fileItem.SplitCount++;
            }
            else
            {
              fileItem.DataFiles.Add(fi.Name);
              fileItem.DataFileName = fi.Name;
            }
          }
          else if (FileNameHelper.IsConfigFile(fi.Name))
          {
            fileItem.ConfigFileName = fi.Name;
          }
          else if (FileNameHelper.IsDeployFile(fi.Name))
          {
            fileItem.DeployFileName = fi.Name;
          }
        }

        fileItem.Name = bundle.Key;
        fileItem.Size = size;
        fileItem.Timestamp = timestamp;
        // After sorting, the main data file is moved to the end, so it follows every segment when
        // ConcatenateFiles appends them.
        fileItem.DataFiles.Sort();
        var mainDataFile = fileItem.DataFiles.Find(x => x == fileItem.DataFileName);
        if (!string.IsNullOrEmpty(mainDataFile))
        {
          fileItem.DataFiles.Remove(mainDataFile);
          fileItem.DataFiles.Add(mainDataFile);
        }
        this.FileItems.Add(fileItem);
      }

      // Add remaining data files into FileItems
      if (this.showAllFiles)
      {
        foreach (var fi in this.remoteFiles)
        {
          bool found = false;
          foreach (List<RemoteFile> remoteFiles in this.remoteDataAndConfigBundles.Values)
          {
            if (remoteFiles.Contains(fi))
            {
              found = true;
              break;
            }
          }
          if (!found)
          {
            FileItem fileItem = new FileItem();
            fileItem.DataFileName = fi.Name;
            fileItem.Name = fi.Name;
            fileItem.Size = fi.Size;
            fileItem.Timestamp = fi.Timestamp;
            this.FileItems.Add(fileItem);
          }
        }

      }
    }

    // Download raw data file, user needs to provide download file name
    private Task DownloadFile(string remotefileName, string localFileName, ProgressWindow progressDialog)
    {
      // Returns the instrument's download task, or an already completed task when the user
      // declines to replace an existing local file. The entry points call this from inside
      // background tasks, and the prompt is shown with DefaultDesktopOnly.
      if (File.Exists(localFileName))
      {
        if (System.Windows.MessageBox.Show($"The file {remotefileName} already exists!\r\n\r\nDo you want to replace it?", "Download file", MessageBoxButton.YesNo,
                                MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
        {
          File.Delete(localFileName);
        }
        else
        {
          // A completed task lets the callers' Wait return at once, so a declined replacement
          // counts as a successful step.
          return Task.Run(() => { });
        }
      }

      // Cancellation is driven from the progress callback: each report checks the dialog's
      // CancelRequest, so a cancel takes effect only at the next report. The percent is rounded to
      // two decimals, so 42.3567 shows as 42.36.
      var cancelSource = new CancellationTokenSource();
      return instrument.DownloadAsync(remotefileName, localFileName, cancelSource.Token, new Progress<FileProgress>((FileProgress fp) =>
      {
        if (progressDialog.CancelRequest)
        {
          cancelSource.Cancel();
        }
        else
        {
          progressDialog.Update(Math.Round(fp.Percent, 2), $"Downloading " + remotefileName, null);
        }
      }
      ));
    }

    // Download raw data file, system generated output file name
    private Task DownloadFile(string remotefileName, out string localFileName, ProgressWindow progressDialog)
    {
      // Places the file under saveFileFolder with its remote name, so saveFileFolder must be set
      // before this overload is called. The chosen path is handed back through localFileName.
      localFileName = GetPathInFolder(saveFileFolder, remotefileName);
      return DownloadFile(remotefileName, localFileName, progressDialog);
    }

    // Combine a folder and a name reported by the instrument, keeping the result inside the folder
    private static string GetPathInFolder(string folder, string name)
    {
      // Resolves names such as "..\x" or an absolute path, and throws when the result is neither
      // the folder itself nor below it. Trimming separators and then appending one stops
      // "C:\Data2\f" from passing as inside "C:\Data". An empty folder is checked against the
      // current directory. The returned path is the plain combination, not the resolved full path.
      string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folder) ? Directory.GetCurrentDirectory() : folder)
          .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
      string fullPath = Path.GetFullPath(Path.Combine(baseFolder, name));
      if (!fullPath.Equals(baseFolder, StringComparison.OrdinalIgnoreCase) &&
          !fullPath.StartsWith(baseFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
      {
        throw new InvalidOperationException($"The file name {name} does not resolve to a location inside {folder}.");
      }
      return Path.Combine(folder, name);
    }

    private void GetLogFile(LogType logtype)
    {
      try
      {
        // Failures are logged and shown but not rethrown, so one missing log does not stop the
        // remaining steps in DownloadSupportFiles or Download all.
        instrument.DownloadLog(logtype, Calsatra.SeaConfig.Core.Misc.FileNameHelper.GenerateLogFilePath(saveFileFolder, logtype.ToString(), instrument.GetNickName()));
      }
      catch (Exception ex)
      {
        log.Warn(ex);
        System.Windows.MessageBox.Show($"Unable to download log file [{logtype.GetStringValue()}].", $"Get Log file", MessageBoxButton.OK, MessageBoxImage.Error,
            MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
      }
    }

    private void GetSupportFile()
    {
      try
      {
        // Like the log download, a failure here is reported to the user and swallowed.
        instrument.GetSupportFile(saveFileFolder);
      }
      catch (Exception ex)
      {
        log.Warn(ex);
        System.Windows.MessageBox.Show($"Unable to download support file.", $"Get Support file", MessageBoxButton.OK, MessageBoxImage.Error,
            MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
      }
    }

    private void DownloadSupportFiles(bool notifyCompletion = false)
    {
      // Fetches four log types and the support file on a background task while the modal progress
      // window blocks. ShowDialog at the end returns only after the continuation posts Close.
      ProgressWindow pr = new ProgressWindow
      {
        Owner = this,
        Title = $"Data download",
      };
      Task.Run(() =>
      {
        // Status texts are posted with BeginInvoke and not awaited, so a text can appear after its
        // step has already begun.
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading system log file. Please wait...")), new object[0]);
        GetLogFile(LogType.System);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading deployment log file. Please wait...")), new object[0]);
        GetLogFile(LogType.Deployment);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading instrument log file. Please wait...")), new object[0]);
        GetLogFile(LogType.Instrument);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading SEC log file. Please wait...")), new object[0]);
        GetLogFile(LogType.Sec);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading support file. Please wait (this may take up to 30 seconds)...")), new object[0]);
        GetSupportFile();
        Thread.Sleep(1000);
      }).ContinueWith(delegate (Task t)
      {
        if (t.IsFaulted)
        {
          Exception ex = t.Exception;
          // Task exceptions arrive wrapped in AggregateException; the loop walks down to the
          // innermost cause so its message is the one shown.
          while (ex is AggregateException && ex.InnerException != null)
          {
            ex = ex.InnerException;
          }
          System.Windows.MessageBox.Show("Support file download failed." + Environment.NewLine + Environment.NewLine + ex.Message, "Data retrieval", MessageBoxButton.OK,
              MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }
        else if (notifyCompletion && System.Windows.MessageBox.Show("Support file download completed." + Environment.NewLine + Environment.NewLine + "Do you want to open the output folder?",
                        "Data retrieval", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
        {
          // saveFileFolder here is the folder of the download that ran just before this call.
          Process.Start(new ProcessStartInfo(this.saveFileFolder) { UseShellExecute = true });
        }
        this.Dispatcher.BeginInvoke(new MethodInvoker(pr.Close), new object[0]);
      });
      pr.ShowDialog();
    }

    /// <summary>
    /// Differs from OnFileDownloadClicked only in asking for raw data even when the row has an
    /// averaged file. DownloadFiles returns only after its progress window closes, so the support
    /// download and the prompt come after the file download. The prompt is shown whether or not the
    /// download succeeded, and DownloadFiles has already shown any error.
    /// </summary>
    private void OnFileDownloadRawClicked(object sender, RoutedEventArgs e)
    {
      if (sender is System.Windows.Controls.Button btn)
      {
        FileItem recordingFile = btn.DataContext as FileItem;
        try
        {
          DownloadFiles(recordingFile, true);

        }
        catch (Exception ex)
        {
          log.Error(ex.Message, ex);
        }
        // Rows flagged as data files also get the log and support files, written into the same
        // folder.
        if (recordingFile.IsDataFile)
        {
          DownloadSupportFiles();
        }
        if (System.Windows.MessageBox.Show("File download completed." + Environment.NewLine + Environment.NewLine + "Do you want to open the output folder?",
                        "Data retrieval", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
        {
          Process.Start(new ProcessStartInfo(this.saveFileFolder) { UseShellExecute = true });
        }
      }
    }

    private void OnFileDownloadClicked(object sender, RoutedEventArgs e)
    {
      if (sender is System.Windows.Controls.Button btn)
      {
        FileItem recordingFile = btn.DataContext as FileItem;
        try
        {
          // Without includeRawData, a row that has an averaged file downloads only its averaged,
          // config and deploy files.
          DownloadFiles(recordingFile);
        }
        catch (Exception ex)
        {
          log.Error(ex.Message, ex);
        }
        if (recordingFile.IsDataFile)
        {
          DownloadSupportFiles();
        }
        if (System.Windows.MessageBox.Show("File download completed." + Environment.NewLine + Environment.NewLine + "Do you want to open the output folder?",
                        "Data retrieval", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
        {
          Process.Start(new ProcessStartInfo(this.saveFileFolder) { UseShellExecute = true });
        }
      }
    }

    private void OnFileViewClicked(object sender, RoutedEventArgs e)
    {
      if (sender is System.Windows.Controls.Button btn)
      {
        FileItem fi = btn.DataContext as FileItem;
        HandleFileListViewClicked(fi);
      }
    }

    /// <summary>
    /// A row with a deploy file is shown as a deploy summary. Otherwise the row's config file is
    /// downloaded to a temporary file, parsed and shown in the deployment configuration form.
    /// </summary>
    private void HandleFileListViewClicked(FileItem fi)
    {
      if (instrument is VirtualInstrument)
      {
        System.Windows.MessageBox.Show("Not supported for virtual instrument");
        return;
      }
      if (fi.DeployFileName != null)
      {
        // Download deploy file and show deploy file summary
        try
        {
          var deployViewCtrl = new AppDeployConfigSummaryUserControl { AutoSize = true, FactoryMode = false };
          DeployFileService deployFileService = new DeployFileService(App.CoreContext);
          var result = deployFileService.LoadFromInstrument<SerializableDeployConfigSummary>(instrument, fi.DeployFileName);

          deployViewCtrl.LoadFrom(result.DeploySummary);

          AppDeployConfigSummaryWindow window = new AppDeployConfigSummaryWindow
          {
            Owner = this,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ConfigSummaryDataTable = deployViewCtrl
          };
          window.ShowDialog();
        }
        catch (Exception ex)
        {
          System.Windows.MessageBox.Show(ex.Message + "\r\n\r\n" + fi.DeployFileName, "Download file", MessageBoxButton.OK, MessageBoxImage.Error);
          log.Warn(ex.Message, ex);
        }
      }
      else
      {
        // Download configuration file and view configuration form
        var filePath = Path.GetTempFileName();
        // When the download reports false, nothing is shown.
        if (instrument.DownloadFile(filePath, fi.ConfigFileName))
        {
          // The config index comes from the data file name when the row has one, and from the
          // config file name otherwise.
          var configIdx = FileNameHelper.GetConfigIndex(fi.DataFileName ?? fi.ConfigFileName);
          // Size and time come from the main data file, else from any segment or the averaged file
          // of the row, else from the row's own totals.
          var remoteFile = remoteFiles.Find(x => x.Name == fi.DataFileName)
                           ?? remoteFiles.Find(x => fi.DataFiles.Contains(x.Name) || x.Name == fi.AveragedFileName);
          var configRaw = File.ReadAllText(filePath);
          BBPConfiguration config = null;
          // A parse failure is only logged; the form still opens, with a null configuration and
          // the raw text.
          try
          {
            config = new BBPConfigurationParser().ParseConfig(configRaw);
          }
          catch (Exception ex)
          {
            log.Warn(ex.Message, ex);
          }

          var dialog = new DeploymentConfigurationForm();
          dialog.Init(App.CoreContext, config, configIdx, configRaw, remoteFile?.Size ?? fi.Size, remoteFile?.Timestamp ?? fi.Timestamp);
          dialog.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
          // Centres the form over this window. With the window's top-left at (100, 100), a width
          // of 800 and a form 400 wide, X is 100 + (800 - 400) / 2 = 300.
          var position = this.PointToScreen(new System.Windows.Point(0, 0));
          dialog.Location = new System.Drawing.Point((int)position.X + (((int)this.Width - dialog.Width) / 2),
                                                     (int)position.Y + (((int)this.Height - dialog.Height) / 2));
          dialog.Show();
        }
      }
    }

    // Combine all non-raw files into one raw file, including all nested folders
    private bool ConcatenateFiles(List<string> dataFiles)
    {
      // Joins the downloaded segments in saveFileFolder into one file named after the base name.
      // The first file in the ordering is opened for appending, every other file is copied onto
      // its end, the others are deleted and the first is renamed. Errors are logged and shown, and
      // the result is true in every case.
      try
      {
        // Sorting and then moving the file whose extension-less name equals the base name to the
        // end turns [Rec01, Rec01a, Rec01b] into [Rec01a, Rec01b, Rec01]. Rec01a then receives
        // Rec01b and Rec01, and is renamed to Rec01 plus its own extension.
        dataFiles.Sort();
        string baseName = FileNameHelper.DataFileBaseName(dataFiles);
        int latest = dataFiles.FindIndex(file => baseName.Equals(Path.GetFileNameWithoutExtension(file)));
        if (latest > -1)
        {
          string latestFile = dataFiles[latest];
          dataFiles.RemoveAt(latest);
          dataFiles.Add(latestFile);
        }

        var firstFile = GetPathInFolder(this.saveFileFolder, dataFiles.First());
        using (var destinationFile = File.Open(firstFile, FileMode.Append))
        {
          foreach (var file in dataFiles)
          {
            var dFile = GetPathInFolder(this.saveFileFolder, file);
            if (!dFile.Equals(firstFile))
            {
              using (var sourceFile = File.OpenRead(dFile))
              {

                sourceFile.CopyTo(destinationFile);
              }
            }
          }
        }

        // Deleting before the rename frees the target name when the main file already holds it,
        // because the two-argument File.Move does not overwrite an existing file.
        foreach (var file in dataFiles)
        {
          var dFile = GetPathInFolder(this.saveFileFolder, file);
          if (!dFile.Equals(firstFile))
          {
            File.Delete(dFile);
          }
        }
        File.Move(firstFile, GetPathInFolder(this.saveFileFolder, baseName + Path.GetExtension(firstFile)));
      }
      catch (Exception ex)
      {
        log.Error(ex.Message, ex);
        System.Windows.MessageBox.Show($"File concatenation failed." + Environment.NewLine + Environment.NewLine + ex.Message, $"Recorder data retrieval", MessageBoxButton.OK, MessageBoxImage.Error);
      }
      return true;
    }

    /// <summary>
    /// Downloads a row's files on a background task and blocks on a modal progress window until
    /// they are done. Failures are shown by the continuation and not thrown to the caller; a
    /// virtual instrument only gets a message.
    /// </summary>
    private void DownloadFiles(FileItem fi, bool includeRawData = false, bool notifyCompletion = false)
    {
      if (instrument is VirtualInstrument)
      {
        System.Windows.MessageBox.Show("Not supported for virtual instrument.");
        return;
      }
      log.Info("User start to download file");
      ProgressWindow pr = new ProgressWindow
      {
        Owner = this,
        Title = $"Data download"
      };

      string localDataFileName = null;
      string localCfgFileName = null;
      string localDeployFileName = null;
      // Rows with a config, deploy or averaged file get their own subfolder, named after the row,
      // under the nickname folder; plain rows go straight into the nickname folder. Each level
      // passes through GetPathInFolder, so neither the nickname nor the row name can leave
      // saveFolder.
      if (fi.ConfigFileName != null || fi.DeployFileName != null || fi.AveragedFileName != null)
      {
        this.saveFileFolder = GetPathInFolder(GetPathInFolder(this.saveFolder, instrument.GetNickName()), fi.Name);
      }
      else
      {
        this.saveFileFolder = GetPathInFolder(this.saveFolder, instrument.GetNickName());
      }

      if (!Directory.Exists(this.saveFileFolder))
      {
        Directory.CreateDirectory(this.saveFileFolder);
      }

      Task.Run(() =>
      {
        // The order is averaged, config, deploy, then raw data. Each Wait keeps the downloads
        // sequential and rethrows a failure as AggregateException, which ends the task.
        if (!string.IsNullOrEmpty(fi.AveragedFileName))
        {
          log.Info("Start to download " + fi.AveragedFileName);
          DownloadFile(fi.AveragedFileName, out localDataFileName, pr).Wait();
        }
        if (!string.IsNullOrEmpty(fi.ConfigFileName))
        {
          log.Info("Start to download " + fi.ConfigFileName);
          // When the data file's season token is 'B', the config is saved under a name with that
          // token set instead of under its remote name.
          if (!string.IsNullOrEmpty(fi.DataFileName) && FileNameHelper.GetSeasonToken(fi.DataFileName) == 'B')
          {
            localCfgFileName = GetPathInFolder(this.saveFileFolder, FileNameHelper.SetSeasonToken(fi.ConfigFileName, 'B'));
            DownloadFile(fi.ConfigFileName, localCfgFileName, pr).Wait();
          }
          else
          {
            DownloadFile(fi.ConfigFileName, out localCfgFileName, pr).Wait();
          }
        }
        if (!string.IsNullOrEmpty(fi.DeployFileName))
        {
          log.Info("Start to download " + fi.DeployFileName);
          DownloadFile(fi.DeployFileName, out localDeployFileName, pr).Wait();
        }

        // Raw data is fetched when the caller asks for it or when the row has no averaged file.
        if (includeRawData || string.IsNullOrEmpty(fi.AveragedFileName))
        {
          if (fi.SplitCount > 0)
          {
            Exception downloadException = null;
            // Every segment is tried even after a failure. Only the last exception is kept and
            // rethrown, and in that case the join is skipped.
            foreach (string file in fi.DataFiles)
            {
              log.Info("Start to download " + file);
              try
              {
                DownloadFile(file, out localDataFileName, pr).Wait();
              }
              catch (Exception ex)
              {
                log.Error("DownloadFile exception.", ex);
                downloadException = ex;
              }
            }
            if (downloadException != null)
            {
              throw downloadException;
            }
            ConcatenateFiles(fi.DataFiles);
          }
          else if (!string.IsNullOrEmpty(fi.DataFileName))
          {
            log.Info("Start to download " + fi.DataFileName);
            DownloadFile(fi.DataFileName, out localDataFileName, pr).Wait();
          }
        }
      })
      .ContinueWith(delegate (Task t)
      {
        if (t.IsFaulted)
        {
          Exception ex = t.Exception;
          while (ex is AggregateException && ex.InnerException != null)
          {
            ex = ex.InnerException;
          }
          System.Windows.MessageBox.Show("File download failed." + Environment.NewLine + Environment.NewLine + ex.Message, "Data retrieval", MessageBoxButton.OK,
              MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }
        else if (notifyCompletion && System.Windows.MessageBox.Show("File download completed." + Environment.NewLine + Environment.NewLine + "Do you want to open the output folder?",
                        "Data retrieval", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
        {
          Process.Start(new ProcessStartInfo(this.saveFileFolder) { UseShellExecute = true });
        }
        // The continuation runs off the UI thread, so Close is posted through the Dispatcher;
        // closing the window also lets the ShowDialog call below return.
        this.Dispatcher.BeginInvoke(new Action(pr.Close), new object[0]);
      });
      pr.ShowDialog();
    }

    private void button_ShowDataFolder_OnClick(object sender, RoutedEventArgs e)
    {
      // Opens the root download folder, not the per-download folder.
      Process.Start(new ProcessStartInfo(this.saveFolder) { UseShellExecute = true });
    }

    private void button_DownloadAll_OnClick(object sender, RoutedEventArgs e)
    {
      // Copies every listed recorder file, unjoined and under its remote name, into the nickname
      // folder, then fetches the logs and the support file. The confirmation defaults to No.
      if (System.Windows.MessageBox.Show($"Note that this function does not join large raw data files" + System.Environment.NewLine +
                                          "that are split into segments on the recorder." + System.Environment.NewLine +
                                          "Use the down arrow next to the file name to join raw data file segments." + System.Environment.NewLine + System.Environment.NewLine +
                                          "Do you want to continue?",
                       $"Download all", MessageBoxButton.YesNo, MessageBoxImage.Question,
                       MessageBoxResult.No) == MessageBoxResult.No)
      {
        return;
      }
      ProgressWindow pr = new ProgressWindow
      {
        Owner = this,
        Title = $"Data download"
      };
      Task.Run(() =>
      {
        Exception downloadException = null;
        foreach (RemoteFile fi in this.remoteFiles)
        {
          string localDataFileName = string.Empty;
          this.saveFileFolder = GetPathInFolder(this.saveFolder, instrument.GetNickName());
          if (!Directory.Exists(this.saveFileFolder))
          {
            Directory.CreateDirectory(this.saveFileFolder);
          }
          try
          {
            // A failed file does not stop the loop. The last failure is rethrown only after the
            // logs and support file are fetched, so the continuation still reports it.
            DownloadFile(fi.Name, out localDataFileName, pr).Wait();
          }
          catch (Exception ex)
          {
            log.Error("DownloadFile exception.", ex);
            downloadException = ex;
          }
        }
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading system log file. Please wait...")), new object[0]);
        GetLogFile(LogType.System);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading deployment log file. Please wait...")), new object[0]);
        GetLogFile(LogType.Deployment);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading instrument log file. Please wait...")), new object[0]);
        GetLogFile(LogType.Instrument);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading SEC log file. Please wait...")), new object[0]);
        GetLogFile(LogType.Sec);
        this.Dispatcher.BeginInvoke(new MethodInvoker(() => pr.SetMarqueeStyle("Downloading support file. Please wait (this may take up to 30 seconds)...")), new object[0]);
        GetSupportFile();
        Thread.Sleep(1000);
        if (downloadException != null)
        {
          throw downloadException;
        }
      })
      .ContinueWith(delegate (Task t)
      {
        if (t.IsFaulted)
        {
          Exception ex = t.Exception;
          while (ex is AggregateException && ex.InnerException != null)
          {
            ex = ex.InnerException;
          }
          System.Windows.MessageBox.Show("File download failed." + System.Environment.NewLine + System.Environment.NewLine + ex.Message, "Data retrieval", MessageBoxButton.OK,
              MessageBoxImage.Error, MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly);
        }
        else if (System.Windows.MessageBox.Show("File download completed." + Environment.NewLine + Environment.NewLine + "Do you want to open the output folder?",
                        "Data retrieval", MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.Yes)
        {
          Process.Start(new ProcessStartInfo(this.saveFileFolder) { UseShellExecute = true });
        }
        this.Dispatcher.BeginInvoke(new MethodInvoker(pr.Close), new object[0]);
      });
      pr.ShowDialog();
    }

    private void button_EraseRecorder_OnClick(object sender, RoutedEventArgs e)
    {
      // Erases after confirmation, then reads the listing again so the grid shows what is left on
      // the recorder.
      if (System.Windows.MessageBox.Show(this, $"Please be aware that this will delete{System.Environment.NewLine}" +
                                                          "all data files stored in the instrument." + System.Environment.NewLine + System.Environment.NewLine +
                                                          "Are you sure you want to erase the recorder?", "Erase recorder",
                                                          MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.Yes)
      {
        // Erase Recorder
        System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
        instrument.EraseRecorder();
        System.Windows.Input.Mouse.OverrideCursor = null;

        System.Windows.MessageBox.Show(this, "Recorder erased.", "Erase recorder", MessageBoxButton.OK, MessageBoxImage.Information);

        // Update List
        remoteFiles.Clear();
        remoteFiles.AddRange(instrument.GetFiles());
        UpdateFileList();
      }
    }

    void CheckBox_Click(object sender, RoutedEventArgs e)
    {
      // Rebuilds the rows from the cached listing without asking the instrument again.
      this.showAllFiles = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
      UpdateFileList();
    }

    private void Button_ChangeFolder_OnClick(object sender, RoutedEventArgs e)
    {
      CommonOpenFileDialog dialog = new CommonOpenFileDialog();
      // Only the root folder changes here; saveFileFolder is worked out from it again at the next
      // download.
      dialog.InitialDirectory = saveFolder;
      dialog.IsFolderPicker = true;

      if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
      {
        SaveFolder = dialog.FileName;
      }
    }

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      // Raises the event only when a handler is attached.
      if (this.PropertyChanged != null)
          this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

  }
}
