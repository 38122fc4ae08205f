/*
 * Lets a user pick an .ad2cp data file, check it for known issues, and then either write a
 * repaired copy or estimate a heading correction and save it as a text report. The window is its
 * own DataContext, so each settable property raises PropertyChanged for itself and for every
 * derived property (gates, summaries) that reads it. LoadFile sets the path, clears earlier
 * results and runs the bug check on a background task; the result fills BugCheck, which decides
 * whether repair and estimation are offered. Estimation and repair also run off the UI thread,
 * report progress through ProgressControl, and come back through the Dispatcher to clear Busy,
 * reset progress and show the outcome. Busy is set true when each piece of work starts, which
 * turns both action gates off until it ends.
 */
namespace Calsatra.SeaConfig.StndApp
{
  using System;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.IO;
  using System.Text;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Navigation;

  using Common.Logging;

  using Microsoft.Win32;

  using Calsatra.SeaConfig.Core.Service;
  using Calsatra.SeaConfig.ViewControls;
  using Calsatra.Windows.Common;

  /// <summary>
  /// Interaction logic for FileRepairWindow.xaml
  /// </summary>
  public partial class FileRepairWindow : Window, INotifyPropertyChanged
  {
    #region Fields

    /// <summary>
    /// Receives warnings when the bug check, the heading estimation or opening a link fails.
    /// </summary>
    private readonly ILog log = LogManager.GetLogger(typeof(FileRepairWindow));

    /// <summary>
    /// A single service instance serves the bug check, the estimation and the repair for as long as
    /// the window lives.
    /// </summary>
    private readonly FileRepairService repairService = new FileRepairService();

    private string selectedFilePath;

    /// <summary>
    /// Null until a check succeeds; LoadFile resets it to null and a failed check leaves it null.
    /// </summary>
    private BugCheckResult bugCheck;

    /// <summary>
    /// True while a background check, estimation or repair runs; both CanRepair and
    /// CanEstimateCorrection require it to be false.
    /// </summary>
    private bool busy;

    /// <summary>
    /// Null or empty means no custom JSON file is chosen, and MagTempCompDisplayPath shows the
    /// bundled-file text instead.
    /// </summary>
    private string customMagTempCompFilePath;

    /// <summary>
    /// Result of the last completed estimation; reset to null on each new file and at the start of
    /// each new estimate.
    /// </summary>
    private HeadingCorrectionSummary headingCorrection;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// Chains to the flag constructor with false, so the estimate option is off unless a caller
    /// asks for it.
    /// </summary>
    public FileRepairWindow()
      : this(false)
    {
    }

    public FileRepairWindow(bool showEstimateCorrection)
    {
      // This property raises no change notification, so it is set before InitializeComponent and
      // DataContext to be final by the time bindings first read it.
      this.ShowEstimateCorrection = showEstimateCorrection;

      this.InitializeComponent();

      // Keeps the custom window chrome (border thickness and the Maximize/Restore buttons) in step
      // with the window state.
      this.StateChanged += this.MainWindowStateChangeRaised;

      // The App-level event is static, so subscribing on Loaded and unsubscribing on Unloaded
      // keeps it from holding this window after it is unloaded.
      this.Loaded += this.FileRepairWindow_Loaded;
      this.Unloaded += this.FileRepairWindow_Unloaded;

      // The tooltip setting is read once here from the shared context; later changes to it do not
      // reach this window.
      this.SetValue(ToolTipBehavior.ToolTipEnabledProperty, App.CoreContext.EnableTooltips);

      this.DataContext = this;
    }

    public bool ShowEstimateCorrection { get; private set; }


    private void FileRepairWindow_Loaded(object sender, RoutedEventArgs e)
    {
      App.FactoryModeChanged += App_FactoryModeChanged;
    }

    private void FileRepairWindow_Unloaded(object sender, RoutedEventArgs e)
    {
      App.FactoryModeChanged -= App_FactoryModeChanged;
    }

    /// <summary>
    /// Posting through the Dispatcher runs the notification on the window's own thread, whichever
    /// thread raised the App event.
    /// </summary>
    private void App_FactoryModeChanged(object sender, EventArgs e)
    {
      this.Dispatcher.BeginInvoke(
        new Action(() =>
        {
          // IsDeveloperMode has no backing field or setter, so this notification is the only thing
          // that makes bindings re-read it.
          this.OnPropertyChanged(nameof(this.IsDeveloperMode));
        })
        , null
      );
    }

    /// <summary>
    /// The load is deferred to Loaded so it runs once the window and its controls exist; this
    /// handler is added after the one from the main constructor.
    /// </summary>
    public FileRepairWindow(string preselectedFilePath)
      : this()
    {
      // An empty or non-existent path is ignored without any message, leaving the window open with
      // no file selected.
      if (!string.IsNullOrEmpty(preselectedFilePath) && File.Exists(preselectedFilePath))
      {
        this.Loaded += (s, e) => this.LoadFile(preselectedFilePath);
      }
    }

    #endregion

    #region Methods


    #region Click Handlers

    private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
    {
      // The window commands (minimize, maximize, restore, close) are always allowed.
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

    private void MainWindowStateChangeRaised(object sender, EventArgs e)
    {
      // Uses an 8-pixel border while maximized and none otherwise; exactly one of Restore and
      // Maximize is visible at any time.
      if (WindowState == WindowState.Maximized)
      {
        this.MainWindowBorder.BorderThickness = new Thickness(8);
        this.RestoreButton.Visibility = Visibility.Visible;
        this.MaximizeButton.Visibility = Visibility.Collapsed;
      }
      else
      {
        this.MainWindowBorder.BorderThickness = new Thickness(0);
        this.RestoreButton.Visibility = Visibility.Collapsed;
        this.MaximizeButton.Visibility = Visibility.Visible;
      }
    }

    #endregion

    #region Properties

    /// <summary>
    /// The setter refreshes every property that depends on the path; a new dependent property has
    /// to be added to this list, or its binding will go stale.
    /// </summary>
    public string SelectedFilePath
    {
      get => this.selectedFilePath;
      set
      {
        this.selectedFilePath = value;
        this.OnPropertyChanged(nameof(this.SelectedFilePath));
        this.OnPropertyChanged(nameof(this.HasFileSelected));
        this.OnPropertyChanged(nameof(this.CanRepair));
        this.OnPropertyChanged(nameof(this.CanEstimateCorrection));
        this.OnPropertyChanged(nameof(this.HeadingCorrectionMetaText));
      }
    }

    public bool HasFileSelected => !string.IsNullOrEmpty(this.selectedFilePath);

    /// <summary>
    /// Setting this refreshes the summary text, both action gates and the meta text, all of which
    /// read the bug-check result.
    /// </summary>
    public BugCheckResult BugCheck
    {
      get => this.bugCheck;
      set
      {
        this.bugCheck = value;
        this.OnPropertyChanged(nameof(this.BugCheck));
        this.OnPropertyChanged(nameof(this.BugCheckSummary));
        this.OnPropertyChanged(nameof(this.CanRepair));
        this.OnPropertyChanged(nameof(this.CanEstimateCorrection));
        this.OnPropertyChanged(nameof(this.HeadingCorrectionMetaText));
      }
    }

    /// <summary>
    /// Three outcomes: no result gives empty text; a result with no firmware version gives only the
    /// no-repair sentence; otherwise an instrument/firmware/sensor header (empty names shown as
    /// "(unknown)") follows, then the verdict. For example, HasBug true with HasFWBug and
    /// HasZCellBug set lists two issue lines.
    /// </summary>
    public string BugCheckSummary
    {
      get
      {
        if (this.bugCheck == null)
        {
          return string.Empty;
        }

        // A missing firmware version is reported as nothing to repair, with no header lines at
        // all.
        if (this.bugCheck.FirmwareVersion == null)
        {
          return "This file does not need to be repaired.";
        }

        var sb = new StringBuilder();
        sb.AppendFormat("Instrument: {0}", string.IsNullOrEmpty(this.bugCheck.InstrumentName) ? "(unknown)" : this.bugCheck.InstrumentName);
        sb.AppendLine();
        sb.AppendFormat("Firmware:   {0}", this.bugCheck.FirmwareVersion);
        sb.AppendLine();
        sb.AppendFormat("Sensor board: {0}", string.IsNullOrEmpty(this.bugCheck.SensorBoard) ? "(unknown)" : this.bugCheck.SensorBoard);
        sb.AppendLine();
        // The second AppendLine leaves a blank line between the header and the verdict.
        sb.AppendLine();
        if (!this.bugCheck.HasBug)
        {
          sb.Append("This file does not need to be repaired.");
        }
        else
        {
          // HasBug is read separately from the four flags, so the list shows whichever individual
          // flags are set.
          sb.AppendLine("The file is affected by the following known issue(s):");
          if (this.bugCheck.HasFWBug)
          {
            sb.AppendLine("  - Compass sign issue");
          }
          if (this.bugCheck.HasFWMagTempBug)
          {
            sb.AppendLine("  - Magnetometer-temperature compensation issue");
          }
          if (this.bugCheck.HasSWBug)
          {
            sb.AppendLine("  - Calibration issue");
          }
          if (this.bugCheck.HasZCellBug)
          {
            sb.AppendLine("  - Z-Cell velocity issue");
          }
        }

        return sb.ToString();
      }
    }
    /// <summary>
    /// Needs all four conditions; for example, a selected file whose check reports HasBug still
    /// gives false while Busy is true.
    /// </summary>
    public bool CanRepair => this.HasFileSelected &&
                             this.bugCheck != null &&
                             this.bugCheck.HasBug &&
                             !this.busy;

    /// <summary>
    /// Whether to allow the "Estimate Heading Correction" button to be pressed.
    /// </summary>
    public bool CanEstimateCorrection =>
      this.HasFileSelected &&
      this.bugCheck != null &&
      (this.bugCheck.HasFWMagTempBug || this.bugCheck.HasFWBug) &&
      !this.busy;
    /// <summary>
    /// Notifies both gates along with Busy, so the buttons turn off as soon as work starts and back
    /// on when it ends.
    /// </summary>
    public bool Busy
    {
      get => this.busy;
      set
      {
        this.busy = value;
        this.OnPropertyChanged(nameof(this.Busy));
        this.OnPropertyChanged(nameof(this.CanRepair));

        this.OnPropertyChanged(nameof(this.CanEstimateCorrection));
      }
    }

    /// <summary>
    /// Read live from the shared context on each get; App_FactoryModeChanged is what prompts
    /// bindings to read it again.
    /// </summary>
    public bool IsDeveloperMode => App.CoreContext.FactoryMode;


    /// <summary>
    /// Refreshes the display path and the has-file flag, both of which are derived from this value.
    /// </summary>
    public string CustomMagTempCompFilePath
    {
      get => this.customMagTempCompFilePath;
      set
      {
        this.customMagTempCompFilePath = value;
        this.OnPropertyChanged(nameof(this.CustomMagTempCompFilePath));
        this.OnPropertyChanged(nameof(this.MagTempCompDisplayPath));
        this.OnPropertyChanged(nameof(this.HasCustomMagTempCompFile));
      }
    }

    public bool HasCustomMagTempCompFile => !string.IsNullOrEmpty(this.customMagTempCompFilePath);

    public string MagTempCompDisplayPath => string.IsNullOrEmpty(this.customMagTempCompFilePath) ?
      "(using bundled correction JSON file)" : this.customMagTempCompFilePath;

    /// <summary>
    /// Refreshes the summary, meta text and presence flag, all of which are derived from the
    /// correction result.
    /// </summary>
    public HeadingCorrectionSummary HeadingCorrection
    {
      get => this.headingCorrection;
      set
      {
        this.headingCorrection = value;
        this.OnPropertyChanged(nameof(this.HeadingCorrection));
        this.OnPropertyChanged(nameof(this.HeadingCorrectionSummaryText));
        this.OnPropertyChanged(nameof(this.HasHeadingCorrection));
        this.OnPropertyChanged(nameof(this.HeadingCorrectionMetaText));
      }
    }

    /// <summary>
    /// If Samples is null, the lifted comparison null &gt; 0 is false, so a null result or a null
    /// or empty sample list both give false.
    /// </summary>
    public bool HasHeadingCorrection => this.headingCorrection != null && this.headingCorrection.Samples?.Count > 0;

    /// <summary>
    /// Builds up to three lines (file name, serial number, instrument name), with a newline only
    /// between entries. For example, file "run1.ad2cp" with serial 1234 and no instrument name
    /// gives two lines: "Dataset file: run1.ad2cp" and "Instrument serial number: 1234".
    /// </summary>
    public string HeadingCorrectionMetaText
    {
      get
      {
        // Empty unless a correction with samples exists, even when a file and a bug check are
        // present.
        if (!this.HasHeadingCorrection)
        {
          return string.Empty;
        }

        var sb = new StringBuilder();

        if (!string.IsNullOrEmpty(this.selectedFilePath))
        {
          sb.AppendFormat("Dataset file: {0}", Path.GetFileName(this.selectedFilePath));
        }

        if (this.headingCorrection != null)
        {
          if (this.headingCorrection.InstrumentSerialNumber.HasValue)
          {
            // Adds a newline only when an earlier entry was written, so the text never starts with
            // a blank line.
            if (sb.Length > 0)
            {
              sb.AppendLine();
            }
            sb.AppendFormat("Instrument serial number: {0}", this.headingCorrection.InstrumentSerialNumber.Value);
          }
        }

        // Also include BugCheck instrument name if available
        if (this.bugCheck != null && !string.IsNullOrEmpty(this.bugCheck.InstrumentName))
        {
          if (sb.Length > 0)
          {
            sb.AppendLine();
          }
          sb.AppendFormat("Instrument ID: {0}", this.bugCheck.InstrumentName);
        }

        return sb.ToString();
      }
    }

    /// <summary>
    /// Produces four lines: block count, mean signed delta, mean absolute delta with RMS on the
    /// same line, and range. The format "+0.00;-0.00;0.00" always shows a sign: 1.234 gives
    /// "+1.23", -0.5 gives "-0.50", and 0 gives "0.00".
    /// </summary>
    public string HeadingCorrectionSummaryText
    {
      get
      {
        if (this.headingCorrection == null || this.headingCorrection.Samples == null || this.headingCorrection.Samples.Count == 0)
        {
          return string.Empty;
        }

        var sb = new StringBuilder();
        // The number of samples returned is what gets reported as the velocity block count.
        int velocityBlockCount = this.headingCorrection.Samples.Count;
        // A truncated result says "first N" blocks, so the reader knows the file held more blocks
        // than were used.
        if (this.headingCorrection.IsTruncated)
        {
          sb.AppendFormat("Based on first {0} velocity blocks.", velocityBlockCount);
        }
        else
        {
          sb.AppendFormat("Based on {0} velocity block(s).", velocityBlockCount);
        }

        sb.AppendLine();

        if (this.headingCorrection.MeanDeltaDeg.HasValue)
        {
          sb.AppendFormat("Mean signed correction (corrected - raw):  {0:+0.00;-0.00;0.00}°", this.headingCorrection.MeanDeltaDeg.Value);
        }

        // The AppendLine calls run unconditionally, so a mean value that is absent leaves an empty
        // line instead of shifting later lines up.
        sb.AppendLine();
        if (this.headingCorrection.MeanAbsDeltaDeg.HasValue)
        {
          sb.AppendFormat("Mean absolute correction:  {0:0.00}°", this.headingCorrection.MeanAbsDeltaDeg.Value);
        }

        if (this.headingCorrection.RmsDeltaDeg.HasValue)
        {
          sb.AppendFormat("  (RMS: {0:0.00}°)", this.headingCorrection.RmsDeltaDeg.Value);
        }

        sb.AppendLine();
        sb.AppendFormat("Range:  {0:+0.00;-0.00;0.00}° to {1:+0.00;-0.00;0.00}°", this.headingCorrection.MinDeltaDeg, this.headingCorrection.MaxDeltaDeg);

        return sb.ToString();
      }
    }

    /// <summary>
    /// Layout is a title, a blank line, the meta text plus a blank line if there is any, then the
    /// summary; both save handlers write exactly this text.
    /// </summary>
    public string HeadingCorrectionReportText
    {
      get
      {
        if (!this.HasHeadingCorrection)
        {
          return string.Empty;
        }

        var sb = new StringBuilder();
        sb.AppendLine("Estimated heading correction");
        sb.AppendLine();
        var metaText = this.HeadingCorrectionMetaText;
        if (!string.IsNullOrEmpty(metaText))
        {
          sb.AppendLine(metaText);
          sb.AppendLine();
        }

        sb.AppendLine(this.HeadingCorrectionSummaryText);
        return sb.ToString();
      }
    }

    /// <summary>
    /// The "All Files" filter means any extension can be loaded from here, unlike the drop handler,
    /// which accepts only .ad2cp; the file is loaded only when the dialog returns OK.
    /// </summary>
    private void Button_Browse_OnClick(object sender, RoutedEventArgs e)
    {
      var dialog = new System.Windows.Forms.OpenFileDialog()
      {
        Multiselect = false,
        Filter = "AD2CP Data File (*.ad2cp)|*.ad2cp|All Files (*.*)|*.*"
      };

      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        this.LoadFile(dialog.FileName);
      }
    }

    /// <summary>
    /// Only the first dropped file is used; the extension check ignores case, so "DATA.AD2CP" is
    /// accepted.
    /// </summary>
    private void TextBox_File_OnDrop(object sender, DragEventArgs e)
    {
      if (!e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        return;
      }

      var files = (string[])e.Data.GetData(DataFormats.FileDrop);
      if (files == null || files.Length == 0)
      {
        return;
      }

      // Any further files in the same drop are ignored.
      var filePath = files[0];
      if (!Path.GetExtension(filePath).Equals(".ad2cp", StringComparison.OrdinalIgnoreCase))
      {
        MessageBox.Show(
          this,
          "Only Signature/Calsatra .ad2cp data files are supported.",
          "File Repair",
          MessageBoxButton.OK,
          MessageBoxImage.Warning
        );
        return;
      }

      this.LoadFile(filePath);
    }

    private void TextBox_File_OnPreviewDragOver(object sender, DragEventArgs e)
    {
      // Shows a Copy cursor only for file drops and marks the event handled so that the effect set
      // here is the one used.
      e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
      e.Handled = true;
    }

    /// <summary>
    /// Cancelling this dialog keeps any custom JSON file chosen earlier.
    /// </summary>
    private void Button_BrowseMagTempComp_OnClick(object sender, RoutedEventArgs e)
    {
      var dialog = new System.Windows.Forms.OpenFileDialog()
      {
        Multiselect = false,
        Filter = "JSON Files (*.json)|*.json"
      };

      if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
      {
        this.CustomMagTempCompFilePath = dialog.FileName;
      }
    }

    private void Button_ClearMagTempComp_OnClick(object sender, RoutedEventArgs e)
    {
      // Clearing to null brings the display back to the bundled-file text.
      this.CustomMagTempCompFilePath = null;
    }

    /// <summary>
    /// The path is set first, then old results are cleared and Busy is raised, so both gates are
    /// off before the background check starts. An exception in the check is logged and turned into
    /// a null result, so the continuation always receives a result rather than a fault.
    /// </summary>
    private void LoadFile(string filePath)
    {
      this.SelectedFilePath = filePath;

      // Clear previous results
      this.BugCheck = null;
      this.HeadingCorrection = null;

      this.Busy = true;

      // Run the fast bug-check on a background thread (in case of a very large file)
      System.Threading.Tasks.Task
        .Run(() =>
        {
          try
          {
            // Factory mode is read on the background thread when the check actually runs, not at
            // the moment of the click.
            bool factoryModeEnabled = App.CoreContext.FactoryMode;
            return this.repairService.CheckForBugs(filePath, false, factoryModeEnabled);
          }
          catch (Exception ex)
          {
            this.log.Warn("Bug check failed", ex);
            return null;
          }
        })
        .ContinueWith(t =>
        {
          // The continuation is not tied to the UI thread, so the updates to bound properties and
          // the message box are sent through Dispatcher.Invoke.
          this.Dispatcher.Invoke(() =>
          {
            // Assigned even when null, so the summary and both gates reflect the failed read.
            this.BugCheck = t.Result;

            if (t.Result == null)
            {
              this.Busy = false;
              MessageBox.Show(
                this,
                "Unable to read the selected file.",
                "File Repair",
                MessageBoxButton.OK,
                MessageBoxImage.Error
              );

              return;
            }

            this.Busy = false;
          });
        });
    }


    /// <summary>
    /// Estimate the heading correction for the selected file.
    /// </summary>
    private void Button_EstimateCorrection_OnClick(object sender, RoutedEventArgs e)
    {
      // Checks the same gate the button is bound to before starting any work.
      if (!this.CanEstimateCorrection)
      {
        return;
      }

      // The inputs are copied into locals so the background call uses the values that held at the
      // moment of the click.
      string sourcePath = this.selectedFilePath;
      var bugs = this.bugCheck;
      string customFile = this.customMagTempCompFilePath;
      // The same token is passed to Task.Run and to the service, so a cancel from ProgressControl
      // can stop the task both before and during the analysis.
      var uiToken = this.ProgressControl.GetCancellationToken();

      // Progress reporter to update UI progress control
      var progress = new System.Progress<double>(v =>
        this.Dispatcher.BeginInvoke((System.Action)(() => this.ProgressControl.Update(Math.Round(v, 2), $"Estimating correction for {Path.GetFileNameWithoutExtension(sourcePath)}"))));

      // Clear any previous correction results and update progress control for work begin
      this.HeadingCorrection = null;
      // Progress is reset to zero with the file name before the first background report arrives.
      this.ProgressControl.Update(0, $"Estimating correction for {Path.GetFileNameWithoutExtension(sourcePath)}");
      this.Busy = true;

      // Run the estimation in background
      System.Threading.Tasks.Task
        .Run(() =>
        {
          return this.repairService.AnalyseHeadingCorrection(sourcePath, bugs, customFile, maxBlocks: 0, cancellationToken: uiToken, progress: progress);
        }, uiToken)
        .ContinueWith(t =>
        {
          this.Dispatcher.Invoke(() =>
          {
            this.Busy = false;
            this.ProgressControl.Reset();

            // Cancellation is checked before faults, so a cancelled token reports cancellation
            // even if the task also faulted.
            if (t.IsCanceled || uiToken.IsCancellationRequested)
            {
              MessageBox.Show(this, "Heading correction estimation cancelled.", "File Repair", MessageBoxButton.OK, MessageBoxImage.Warning);
              return;
            }
            if (t.IsFaulted)
            {
              Exception ex = t.Exception;
              // Unwraps nested AggregateExceptions down to the innermost exception, so the message
              // box shows, for example, an IOException's own message instead of the wrapper's.
              while (ex is AggregateException && ex.InnerException != null)
              {
                ex = ex.InnerException;
              }

              this.log.Warn("Heading correction analysis failed", ex);

              MessageBox.Show(
                this,
                "Heading correction estimation failed." + Environment.NewLine + Environment.NewLine + ex.Message,
                "File Repair",
                MessageBoxButton.OK,
                MessageBoxImage.Error
              );

              return;
            }

            // Only a successful run sets a result; cancellation and failure leave
            // HeadingCorrection null.
            this.HeadingCorrection = t.Result;
          });
        });

    }

    private void Button_Repair_OnClick(object sender, RoutedEventArgs e)
    {
      // Repeats the CanRepair conditions except Busy, as a guard against a click arriving in an
      // unexpected state.
      if (string.IsNullOrEmpty(this.selectedFilePath) || this.bugCheck == null || !this.bugCheck.HasBug)
      {
        return;
      }

      // Prompt for output dialogue
      string defaultDir = Path.GetDirectoryName(this.selectedFilePath);
      string baseName = Path.GetFileNameWithoutExtension(this.selectedFilePath);
      string ext = Path.GetExtension(this.selectedFilePath);
      // The default output sits next to the source; for example, "survey.ad2cp" gives
      // "survey_fixed.ad2cp".
      string defaultName = baseName + "_fixed" + ext;

      var dialog = new SaveFileDialog()
      {
        InitialDirectory = defaultDir,
        FileName = defaultName,
        Filter = "AD2CP Data File (*.ad2cp)|*.ad2cp",
        DefaultExt = ".ad2cp",
        OverwritePrompt = true
      };

      // ShowDialog returns a nullable bool, so comparing with != true treats both cancel and null
      // as a refusal.
      if (dialog.ShowDialog(this) != true)
      {
        return;
      }

      var destPath = dialog.FileName;
      var srcPath = this.selectedFilePath;
      var bugs = this.bugCheck;

      this.Busy = true;

      var uiToken = this.ProgressControl.GetCancellationToken();
      var progress = new System.Progress<double>(v =>
        this.Dispatcher.BeginInvoke((System.Action)(() => this.ProgressControl.Update(Math.Round(v, 2), $"Repairing {Path.GetFileNameWithoutExtension(srcPath)}"))));

      // The custom JSON path is read at call time, and RunRepair's returned task drives the
      // continuation below.
      this.repairService.RunRepair(srcPath, destPath, bugs, uiToken, progress, this.customMagTempCompFilePath)
        .ContinueWith(t =>
        {
          this.Dispatcher.Invoke(() =>
          {
            // Busy and the progress control are reset before any message appears, so the window is
            // usable again once the user closes the message.
            this.Busy = false;

            this.ProgressControl.Reset();

            // After a cancel or a failure, the possibly partial output file is deleted; errors
            // during that delete are swallowed so the message already shown remains the outcome.
            if (t.IsCanceled || uiToken.IsCancellationRequested)
            {
              MessageBox.Show(
                this,
                "File repair cancelled.",
                "File Repair",
                MessageBoxButton.OK,
                MessageBoxImage.Warning
              );

              try
              {
                if (File.Exists(destPath))
                {
                  File.Delete(destPath);
                }
              }
              catch
              {
                // ignore cleanup error
              }

              return;
            }

            if (t.IsFaulted)
            {
              // Unwraps to the innermost exception in the same way as the estimation handler.
              Exception ex = t.Exception;
              while (ex is AggregateException && ex.InnerException != null)
              {
                ex = ex.InnerException;
              }

              MessageBox.Show(
                this,
                "File repair failed." + Environment.NewLine + Environment.NewLine + ex.Message,
                "File Repair",
                MessageBoxButton.OK,
                MessageBoxImage.Error
              );

              try
              {
                if (File.Exists(destPath))
                {
                  File.Delete(destPath);
                }
              }
              catch
              {
                // ignore cleanup error
              }

              return;
            }

            // Reached only when the task neither faulted nor was cancelled.
            MessageBox.Show(
              this,
              "File repaired successfully." + Environment.NewLine + Environment.NewLine + "Saved to:" + Environment.NewLine + destPath,
              "File Repair",
              MessageBoxButton.OK,
              MessageBoxImage.Information
            );
          });
        });
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      try
      {
        // Opens the link through the shell; any failure is logged, and the event is marked handled
        // either way.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
      }
      catch (Exception ex)
      {
        this.log.Warn("Could not open link", ex);
      }
      e.Handled = true;
    }

    #endregion

    #region INotifyPropertyChanged implementation

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Raise PropertyChanged event</summary>
    /// <param name="propertyName">Property name to raise event for</param>
    protected void OnPropertyChanged(string propertyName)
    {
      // Does nothing when no handler is attached, for example before bindings are set up.
      if (this.PropertyChanged != null)
      {
        this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    /// <summary>
    /// Writes without a dialog into the data file's folder, replacing any existing file of the same
    /// name; for example, "survey.ad2cp" gives "HeadingCorrectionReport_survey.txt". A write error
    /// is reported in a message box instead of being thrown.
    /// </summary>
    private void Button_SaveHeadingCorrectionReport_OnClick(object sender, RoutedEventArgs e)
    {
      if (!this.HasHeadingCorrection)
      {
        return;
      }

      var reportText = this.HeadingCorrectionReportText;
      var baseName = "HeadingCorrectionReport_" + Path.GetFileNameWithoutExtension(this.selectedFilePath);
      var defaultName = baseName + ".txt";
      string targetPath = Path.Combine(Path.GetDirectoryName(this.selectedFilePath), defaultName);

      try
      {
        File.WriteAllText(targetPath, reportText, Encoding.UTF8);
        MessageBox.Show(
          this,
          "Heading correction report saved." + Environment.NewLine + Environment.NewLine + "File: " + targetPath,
          "Report Saved",
          MessageBoxButton.OK,
          MessageBoxImage.Information
        );
      }
      catch (Exception ex)
      {
        MessageBox.Show(
          this,
          "Failed to save report: " + ex.Message,
          "Error",
          MessageBoxButton.OK,
          MessageBoxImage.Error
        );
      }
    }

    /// <summary>
    /// Asks for a target first; with no file selected it suggests "heading_correction.txt" in the
    /// current directory, otherwise "&lt;name&gt;_heading_correction.txt" beside the data file.
    /// </summary>
    private void Button_SaveHeadingCorrection_OnClick(object sender, RoutedEventArgs e)
    {
      if (!this.HasHeadingCorrection)
      {
        return;
      }

      var suggestedBase = string.IsNullOrEmpty(this.selectedFilePath) ? "heading_correction" : Path.GetFileNameWithoutExtension(this.selectedFilePath) + "_heading_correction";

      var dialog = new SaveFileDialog()
      {
        InitialDirectory = string.IsNullOrEmpty(this.selectedFilePath) ? Environment.CurrentDirectory : Path.GetDirectoryName(this.selectedFilePath),
        FileName = suggestedBase + ".txt",
        Filter = "Text File (*.txt)|*.txt|All Files (*.*)|*.*",
        DefaultExt = ".txt",
        OverwritePrompt = true
      };

      if (dialog.ShowDialog(this) != true)
      {
        return;
      }

      try
      {
        File.WriteAllText(dialog.FileName, this.HeadingCorrectionReportText, Encoding.UTF8);
        MessageBox.Show(this, "Heading correction report saved successfully." + Environment.NewLine + Environment.NewLine + "Saved to:" + Environment.NewLine + dialog.FileName, "File Repair", MessageBoxButton.OK, MessageBoxImage.Information);
      }
      catch (Exception ex)
      {
        MessageBox.Show(this, "Failed to save heading correction report." + Environment.NewLine + Environment.NewLine + ex.Message, "File Repair", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
    #endregion
  }
}
