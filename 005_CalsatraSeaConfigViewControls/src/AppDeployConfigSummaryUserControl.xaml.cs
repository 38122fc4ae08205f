using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Xceed.Wpf.DataGrid;
using Xceed.Wpf.DataGrid.Views;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.DeployWizardModel;
using System.Collections.Specialized;
using Calsatra.Driver.AD2CP.DataModel;
using Newtonsoft.Json;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.Core.Model;
using Calsatra.Windows.PerformanceEstimator;
using Application = Calsatra.SeaConfig.Core.DeployWizardModel.Application;

namespace Calsatra.SeaConfig.ViewControls
{
  public partial class AppDeployConfigSummaryUserControl : UserControl, INotifyPropertyChanged
  {
    #region Properties
    /// <summary>
    /// Rows of the summary grid. Display refills this same instance through UpdateSource rather
    /// than replacing it, so the binding exposed by SummaryItemCollection keeps pointing at live
    /// data; LoadFrom refills it the same way.
    /// </summary>
    private ObservableCollection <SummaryItem> summaryItems = new ObservableCollection<SummaryItem>();
    /// <summary>
    /// Rows of the consequence grid. Each SummaryItem is one parameter row, and its App0, App1, ...
    /// properties hold that parameter's value for each application column, as written by SetRow
    /// under the current operatingFieldName.
    /// </summary>
    private ObservableCollection <SummaryItem> consequenceItems = new ObservableCollection<SummaryItem>();
    private bool autoSize;
    /// <summary>
    /// Switching AutoSize on goes through the ColumnStretchMode property, so PropertyChanged fires
    /// and the bound grid columns stretch to fill the width.
    /// </summary>
    public bool AutoSize
    {
      get { return autoSize; }
      set
      {
        autoSize = value;
        if (autoSize)
        {
          ColumnStretchMode = ColumnStretchMode.All;
        }
        else
        {
          columnStretchMode = ColumnStretchMode.None;
        }
      }
    }

    /// <summary>
    /// Collects the error texts that SetRow attached to rows, first from every summary row and then
    /// from every consequence row, flattening each item's GetError result into one array; with no
    /// errors the array is empty.
    /// </summary>
    public string[] GetItemErrors()
    {
      var errors = new List<string>();
      foreach (var item in from x in summaryItems select x.GetError())
      {
        errors.AddRange(item);
      }
      foreach (var item in from x in consequenceItems select x.GetError())
      {
        errors.AddRange(item);
      }
      return errors.ToArray();
    }
    #endregion

    #region Private
    /// <summary>
    /// Name of the SummaryItem property that SetRow writes through reflection, such as App0 or
    /// App1, which selects the grid column receiving each value. Display sets it before every
    /// SetConsequence call and to App0 before SetSummary, and SetTotalPowerUsage reads it to tell
    /// the first column from the others. If it names no property of SummaryItem, GetProperty
    /// returns null and SetRow throws.
    /// </summary>
    private string operatingFieldName;
    /// <summary>
    /// Remembered expanded or collapsed state per group, keyed by the grid's Name followed by the
    /// localized group name; groups without an entry are left as the grid lays them out.
    /// </summary>
    private Dictionary<string, bool> groupExpansionStateLookup = new Dictionary<string, bool>();
    #endregion

    #region Constructor

    public AppDeployConfigSummaryUserControl()
    {
      // InitializeComponent must come first: it creates the named grids from XAML, and the seeding
      // below reads SummaryDataGridControl.Name.
      InitializeComponent();
      FactoryMode = false;
      DeployMode = false;
      // Binding to itself lets the XAML reach SummaryItemCollection, ConsequenceItemCollection and
      // ColumnStretchMode directly.
      this.DataContext = this;
      // Starts these four summary groups collapsed, using the same grid-name-plus-localized-group
      // keys that EventSetter_OnHandler writes and ApplyGroupExpansionState reads.
      groupExpansionStateLookup.Add(SummaryDataGridControl.Name + LocalizationHelper.GetValue("SummaryControl.SystemInformation"), false);
      groupExpansionStateLookup.Add(SummaryDataGridControl.Name + LocalizationHelper.GetValue("SummaryControl.Application"), false);
      groupExpansionStateLookup.Add(SummaryDataGridControl.Name + LocalizationHelper.GetValue("SummaryControl.Environment"), false);
      groupExpansionStateLookup.Add(SummaryDataGridControl.Name + LocalizationHelper.GetValue("SummaryControl.Deployment"), false);
    }
    #endregion

    #region Public
    /// <summary>
    /// When true, SetConsequenceProfile and SetConsequenceBurst add a PlanDuration row computed
    /// from the alternate run and idle times, provided AlternateConfig exists.
    /// </summary>
    public bool FactoryMode { get; set; }

    /// <summary>
    /// Controls whether SetSummary adds the Deployment group, which also needs a non-null
    /// instrument. DisplayByDeployment and DisplayByPlan set it before each Display.
    /// </summary>
    public bool DeployMode { get; set; }

    public ObservableCollection<SummaryItem> ConsequenceItemCollection { get { return consequenceItems; } }

    public ObservableCollection<SummaryItem> SummaryItemCollection { get { return summaryItems; } }

    private ColumnStretchMode columnStretchMode;
    /// <summary>
    /// Bound by the grids to size their columns; the setter raises PropertyChanged on every
    /// assignment, even when the value is unchanged.
    /// </summary>
    public ColumnStretchMode ColumnStretchMode
    {
      get
      {
        return columnStretchMode;
      }
      set
      {
        columnStretchMode = value;
        OnPropertyChanged("ColumnStretchMode");
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Writes one cell: the row is found or created by its localized group and row name, and the
    /// value goes into the column selected by operatingFieldName. For example, with
    /// operatingFieldName App1, SetRow("SummaryControl.Performance", "Power usage", "12.5") fills
    /// App1 of the Performance/Power usage row, and a later call while App0 is current fills App0
    /// of that same row. Callers pass the row name already localized but the group as a key.
    /// </summary>
    private void SetRow(string group, string name, string parameterValue, string error = null)
    {
      // Only the group is localized here, so both the key and the stored Group hold the translated
      // text that SetConsequenceGroupOrder compares against consequenceOrder.
      group = LocalizationHelper.GetValue(group);
      // Group and name are joined without a separator to form the row identity; a repeat call with
      // the same pair and column overwrites the earlier value, and the row keeps its first
      // position in the lookup.
      var index = group + name;
      SummaryItem summaryItem = null;
      if (tempSummaryItemsLookup.ContainsKey(index))
      {
        summaryItem = tempSummaryItemsLookup[index];
      }
      else
      {
        // A new row starts with every value field null, so columns that never write this row stay
        // empty.
        summaryItem = new SummaryItem(group, name, null, null, null, null, null);
        tempSummaryItemsLookup.Add(index, summaryItem);
      }
      // Errors are stored per column; an empty or null error text leaves any error already set on
      // this row and column in place.
      if (!string.IsNullOrEmpty(error))
      {
        summaryItem.SetError(operatingFieldName, error);
      }
      // The column property is resolved by name on each call, so SummaryItem must expose a public
      // writable string property for every App column the grid uses.
      summaryItem.GetType().GetProperty(operatingFieldName).SetValue(summaryItem, parameterValue);
    }

    /// <summary>
    /// Display order of the consequence groups. It is localized when the control is built so it
    /// matches the localized Group values SetRow stores; a group written to the lookup but not
    /// listed here is dropped by SetConsequenceGroupOrder.
    /// </summary>
    List<string> consequenceOrder = new List<string>()
    {
      LocalizationHelper.GetValue("SummaryControl.Performance"),
      LocalizationHelper.GetValue("SummaryControl.DataSampling"),
      LocalizationHelper.GetValue("SummaryControl.SlantedBeams"),
      LocalizationHelper.GetValue("SummaryControl.VerticalBeams"),
      LocalizationHelper.GetValue("SummaryControl.MeasurementRange"),
      LocalizationHelper.GetValue("SummaryControl.SamplingRate")
    };

    /// <summary>
    /// Rebuilds the lookup so entries come out grouped in consequenceOrder, keeping within each
    /// group the order in which rows were first written. For example, rows written as
    /// SamplingRate/A, Performance/B, SamplingRate/C come out as Performance/B, SamplingRate/A,
    /// SamplingRate/C. Entries whose group is not in the list are discarded. It must run after all
    /// SetConsequence calls and before UpdateSource copies the lookup into the grid.
    /// </summary>
    private void SetConsequenceGroupOrder()
    {
      var orderedDictionary = new Dictionary<string, SummaryItem>();
      foreach (var group in consequenceOrder)
      {
        // Each pass scans the whole lookup, so the work is the group count times the row count; a
        // new dictionary is filled instead of editing the one being enumerated.
        foreach (var item in tempSummaryItemsLookup.Where(x => x.Value.Group == group))
        {
          orderedDictionary.Add(item.Key, item.Value);
        }
      }
      tempSummaryItemsLookup = orderedDictionary;
    }

    /// <summary>
    /// Fills the summary table for column App0 in this order: Performance, System Information,
    /// Application, Environment, one block per application of each plan entry, then Deployment.
    /// Rows that depend on a live instrument switch to plan values when instrument is null. It
    /// reads ApplicationConfig[0] and ApplicationConfig[1] directly, so the configuration must hold
    /// at least two application entries.
    /// </summary>
    private void SetSummary(AD2CPConfiguration ad2cpConfiguration, AppBasedDeployConfig appBasedDeployConfig, IInstrument instrument)
    {
      var bbpInfo = ad2cpConfiguration.BBPInfo;
      var deploymentConfig = appBasedDeployConfig.DeploymentConfig;
      var voltage = appBasedDeployConfig.BatteryCombo.Voltage;
      var ahrsInstalled = appBasedDeployConfig.AhrsInstalled;

      // Group values are localization keys here; SetRow translates them, while row names are
      // translated at each call.
      var group = "SummaryControl.Performance";

      // Performance
      var estimatedMaxLength = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetDurationBy(appBasedDeployConfig.BatteryCombo.Volume);
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), $"{appBasedDeployConfig.DeploymentDays}", appBasedDeployConfig.DeploymentDays > estimatedMaxLength ? "The specified deployment length exceeds\r\nthe estimated maximum length!" : "");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), $"{estimatedMaxLength:0.#}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BatteryCapacity"), $"{appBasedDeployConfig.BatteryCombo.Volume}");
      // Energy for the whole deployment, passing DeploymentDays times 24 as the hour count (30
      // days gives 720), compared with the battery volume to flag the row.
      var powerUsage = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetPowerUsageTotal(appBasedDeployConfig.DeploymentDays * 24);
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerUsage"), $"{powerUsage:0.#}", powerUsage > appBasedDeployConfig.BatteryCombo.Volume ? "The required power usage exceeds\r\nthe battery capacity!" : "");

      // Memory for the whole deployment over the same hour count; the limit it is compared with
      // depends on whether an instrument is connected.
      var memoryUsage = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMemoryUsageTotal(appBasedDeployConfig.DeploymentDays * 24);
      if (instrument != null)
      {
        // FreeClusters is divided by 1024 twice as a double, so fractions survive: 3,670,016 gives
        // 3.5, shown with one decimal. The memory usage is compared against this free space.
        var recorderSize = ad2cpConfiguration.RecorderState.FreeClusters * 1.0 / 1024 / 1024;
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderFreeSpace"), $"{recorderSize:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsage:0.#}", memoryUsage > recorderSize ? "The memory usage exceeds\r\nthe recorder free space!" : "");
      }
      else
      {
        // Without an instrument, the chosen recorder's nominal Capacity, scaled the same way,
        // takes the place of free space, and the row label changes to match.
        var recorderCapacity = appBasedDeployConfig.RecorderItem.Capacity * 1.0 / 1024 / 1024;
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderCapacity"), $"{recorderCapacity:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsage:0.#}", memoryUsage > recorderCapacity ? "The memory usage exceeds\r\nthe recorder capacity!" : "");
      }

      // These two estimates use the estimator with its last flag false, unlike the duration, power
      // and memory figures above; the cable distance is derived from the minimum baud rate just
      // computed.
      var minimumBaudrate = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, false).GetMinimumBaudrate();
      var cableDistance = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, false).GetMaximumCableDistance(minimumBaudrate);
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.MinConfiguredBaudRate"), $"{minimumBaudrate}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.MaxRS422CableDistance"), $"{cableDistance}");

      // System Information
      group = "SummaryControl.SystemInformation";

      // System rows come from the instrument description in ad2cpConfiguration, which is used
      // whether or not an instrument object is passed.
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.InstrumentName"), ad2cpConfiguration.BBPInfo.Id.InstrumentName);
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Nickname"), ad2cpConfiguration.SECConfiguration.HostName);
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.SerialNumber"), $"{ad2cpConfiguration.BBPInfo.Id.SerialNumber}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.HeadFrequency"), $"{ad2cpConfiguration.BBPInfo.Sensors.Frequency}");
      // AHRS is reported when either the sensor board revision text contains AHRS or the plan says
      // one is installed; otherwise the localized None is shown.
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.OptSensors"), ad2cpConfiguration.BBPInfo.Hardware.SensorBoardRev.Contains("AHRS") || appBasedDeployConfig.AhrsInstalled ? "AHRS" : LocalizationHelper.GetValue("None"));
      // The version is the board firmware, a dot, then the hardware firmware major and minor
      // joined by an underscore; values 2, 5 and 12 give 2.5_12.
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.FirmwareVersion"), $"{ad2cpConfiguration.BoardInfo.FwVersion}.{ad2cpConfiguration.BBPInfo.Hardware.FWVersion}_{ad2cpConfiguration.BBPInfo.Hardware.FWVersionMinor}");

      if (instrument != null)
      {
        // With an instrument, the recorder type is derived from its reported recorder state and
        // the connection is its serial port name or IP address; otherwise the plan's recorder
        // choice and NotConnected are shown.
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderSize"), $"{RecorderItem.GetType(ad2cpConfiguration.RecorderState).Name}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Connection"), instrument.IsSerialPort ? instrument.SerialPort : instrument.IP.ToString());
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderSize"), $"{appBasedDeployConfig.RecorderItem.Name}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Connection"), LocalizationHelper.GetValue("NotConnected"));
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Orientation"), LocalizationHelper.GetValue($"{bbpInfo.Instrument.Orientation}"));

      // Application
      group = "SummaryControl.Application";
      var type = (string)null;
      var planText = (string)null;
      var altPlanText = (string)null;

      // An enabled second application entry marks the plan as alternating; the type row then shows
      // both ratio values, such as Alternating 3:1.
      if (appBasedDeployConfig.ApplicationConfig[1].Enabled) // Alternating
      {
        type = $"{LocalizationHelper.GetValue("Application.Alternating")} {appBasedDeployConfig.AlternatingRatio[0]}:{appBasedDeployConfig.AlternatingRatio[1]}";
        // Plan texts join the localized application names with " with ": planText starts null, so
        // the first name gets no separator and A then B becomes "A with B"; with no applications
        // the text stays null.
        foreach (var application in ApplicationConfigHelper.GetApplicationList(appBasedDeployConfig.ApplicationConfig[0].Application, false, false))
        {
          var key = application.GetKey();
          // Bottom track uses a Slow key in the first plan and a Fast key in the second, matching
          // the column titles that Display builds.
          if (application == Application.AvgBottomTrack)
          {
            key += "Slow";
          }
          planText += $"{(planText != null ? " with " : "")}{LocalizationHelper.GetValue(key)}";
        }
        foreach (var application in ApplicationConfigHelper.GetApplicationList(appBasedDeployConfig.ApplicationConfig[1].Application, false, false))
        {
          var key = application.GetKey();
          if (application == Application.AvgBottomTrack)
          {
            key += "Fast";
          }
          altPlanText += $"{(altPlanText != null ? " with " : "")}{LocalizationHelper.GetValue(key)}";
        }
      }
      else
      {
        // Without alternation, the type is Concurrent or Single depending on the first plan's
        // application flags, and only one plan row is written.
        type = (ApplicationConfigHelper.IsConcurrent(appBasedDeployConfig.ApplicationConfig[0].Application)) ? LocalizationHelper.GetValue("Application.Concurrent") : LocalizationHelper.GetValue("Application.Single");
        foreach (var application in ApplicationConfigHelper.GetApplicationList(appBasedDeployConfig.ApplicationConfig[0].Application, false, false))
        {
          planText += $"{(planText != null ? " with " : "")}{LocalizationHelper.GetValue(application.GetKey())}";
        }
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Type"), type);
      // Alternating plans get a second row for the other plan; both branches write the Plan row
      // first, so the row order is the same either way.
      if (appBasedDeployConfig.ApplicationConfig[1].Enabled) // Alternating
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Plan"), planText);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltPlan"), altPlanText);
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Plan"), planText);
      }

      SetRow(group, LocalizationHelper.GetValue("SummaryControl.DeploymentLength"), $"{appBasedDeployConfig.DeploymentDays}");

      // Environment
      group = "SummaryControl.Environment";

      // Environment rows all come from the first application entry, even for alternating plans.
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Geography"), LocalizationHelper.GetValue(appBasedDeployConfig.ApplicationConfig[0].Geography.GetKey()));
      // Measured sound velocity shows the localized word; otherwise the fixed value set in the
      // plan is shown.
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.SoundVelocity"),
        appBasedDeployConfig.ApplicationConfig[0].SoundVelocity == SoundVelocity.Measured ? LocalizationHelper.GetValue("SoundVelocity.Measured") : appBasedDeployConfig.ApplicationConfig[0].SoundVelocityValue.ToString());
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Mounting"), LocalizationHelper.GetValue(appBasedDeployConfig.ApplicationConfig[0].Mounting.GetKey()));
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Orientation"), LocalizationHelper.GetValue(appBasedDeployConfig.ApplicationConfig[0].Orientation.GetKey()));
      // Deep-water instruments show the profile range, plus instrument depth for echo sounders;
      // other instruments get a single InstrumentDepth row filled from ProfileRange.
      if (appBasedDeployConfig.InstrumentId.IsDeepWater)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ProfileRange"), $"{appBasedDeployConfig.ApplicationConfig[0].ProfileRange:0.#}");
        if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder)
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.InstrumentDepth"), $"{appBasedDeployConfig.ApplicationConfig[0].InstrumentDepth:0.#}");
        }
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.InstrumentDepth"), $"{appBasedDeployConfig.ApplicationConfig[0].ProfileRange:0.#}");
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Salinity"), $"{appBasedDeployConfig.ApplicationConfig[0].Salinity}");
      // The wave climate row is left out for echo sounders and Forecaster instruments.
      if (appBasedDeployConfig.InstrumentId.InstrumentType != InstrumentType.EchoSounder && appBasedDeployConfig.InstrumentId.InstrumentType != InstrumentType.Forecaster)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.WaveClimate"), appBasedDeployConfig.ApplicationConfig[0].StrongWaves ? LocalizationHelper.GetValue("WaveClimate.Strong") : LocalizationHelper.GetValue("WaveClimate.Normal"));
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.TidalRange"), $"{appBasedDeployConfig.ApplicationConfig[0].TidalRange:0.#}");

      // Consequence
      var index = 0;
      // Walks every application entry, enabled or not, with index counting entries, so index lines
      // up with the per-plan arrays of DeploymentConfig and DeploymentConfigExtensions. Each
      // application of an entry adds a block of rows.
      foreach (var applicationConfig in appBasedDeployConfig.ApplicationConfig)
      {
        // When the entry is full HR, the burst block below omits the start, end, cell size and
        // power level rows.
        var fullHR = IsFullHR(applicationConfig);

        foreach (var application in ApplicationConfigHelper.GetApplicationList(applicationConfig.Application, false, false))
        {
          // Extension applications are checked first, then averaging and then burst ones; an
          // application matching more than one helper only gets the first matching block.
          if (ApplicationConfigHelper.IsExtensionApp(application))
          {
            // The HR and echo sounder checks are separate ifs, so an extension carrying both flags
            // writes both blocks.
            if (application.HasFlag(Application.ExtBurstHR))
            {
              var burstConfig = appBasedDeployConfig.DeploymentConfig.BurstConfig[index];
              var burstHRConfig = appBasedDeployConfig.DeploymentConfig.BurstHrConfig[index];

              // All HR rows share this fixed group and every summary row goes to App0, so with HR
              // in two plans the later plan's values overwrite the earlier ones.
              var group2 = "SummaryControl.HR";
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.StartOfProfile"), $"{burstHRConfig.BlankingDistance:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.EndOfProfile"), $"{appBasedDeployConfig.DeploymentConfigExtensions[index].BurstHrDesiredRange:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{burstHRConfig.CellSize:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), $"{burstHRConfig.PowerLevel}");
              // Lag rows show n/a unless the burst has the matching high-resolution flag;
              // Processing 1 reads EVR and any other value reads OFF.
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.Lag"), burstConfig.HighResolution ? $"{burstHRConfig.Lag:0.##}" : "n/a");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.Lag5"), burstConfig.HighResolution5 ? $"{burstHRConfig.Lag5:0.##}" : "n/a");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.Processing"), burstHRConfig.Processing == 1 ? "EVR" : "OFF");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.SideCorrelators"), $"{burstHRConfig.SideCorrelators}");
            }

            if (application.HasFlag(Application.ExtBurstEchoSounder))
            {
              var echoSounderConfig = appBasedDeployConfig.DeploymentConfig.EchoSounderConfig[index];

              // The sampling interval and raw data rows appear only for EchoSounder instruments;
              // this group is fixed too, so a later plan overwrites an earlier one.
              var group2 = "SummaryControl.EchoSounder";
              if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder)
              {
                SetRow(group2, LocalizationHelper.GetValue("SummaryControl.SamplingInterval"), $"{TimeSpan.FromSeconds(appBasedDeployConfig.DeploymentConfig.PlanConfig[index].BurstInterval):hh\\:mm\\:ss}");
              }
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.StartOfProfile"), $"{echoSounderConfig.BlankingDistance:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.EndOfProfile"), $"{appBasedDeployConfig.DeploymentConfigExtensions[index].EchoSounderDesiredRange:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{echoSounderConfig.CellSize:0.###}");
              // A frequency of 0 is shown as Disabled instead of the number; the transmit length
              // and power rows for that channel are still written.
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.1Frequency"), $"{(echoSounderConfig.Frequency1 == 0 ? "Disabled" : $"{echoSounderConfig.Frequency1}")}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.1Bins"), $"{echoSounderConfig.NBinFreq1}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.1TransmitLength"), $"{echoSounderConfig.XmitFreq1:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.1TransmitPower"), $"{echoSounderConfig.PowerLevelFreq1:0.##}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.1PulseCompression"), $"{(echoSounderConfig.PulseCompFreq1 ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"))}");
              if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder)
              {
                SetRow(group2, LocalizationHelper.GetValue("SummaryControl.1StoreRawData"), $"{echoSounderConfig.RawRecordingFreq1}");
              }
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.2Frequency"), $"{(echoSounderConfig.Frequency2 == 0 ? "Disabled" : $"{echoSounderConfig.Frequency2}")}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.2TransmitLength"), $"{echoSounderConfig.XmitFreq2:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.2TransmitPower"), $"{echoSounderConfig.PowerLevelFreq2:0.##}");
              if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder)
              {
                SetRow(group2, LocalizationHelper.GetValue("SummaryControl.2StoreRawData"), $"{echoSounderConfig.RawRecordingFreq2}");
              }
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.3Frequency"), $"{(echoSounderConfig.Frequency3 == 0 ? "Disabled" : $"{echoSounderConfig.Frequency3}")}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.3TransmitLength"), $"{echoSounderConfig.XmitFreq3:0.###}");
              SetRow(group2, LocalizationHelper.GetValue("SummaryControl.3TransmitPower"), $"{echoSounderConfig.PowerLevelFreq3:0.##}");
              if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder)
              {
                SetRow(group2, LocalizationHelper.GetValue("SummaryControl.3StoreRawData"), $"{echoSounderConfig.RawRecordingFreq3}");
              }
            }
          }
          else if (ApplicationConfigHelper.IsAvgApp(application))
          {
            // Bottom track and telemetry arrays are optional in DeploymentConfig; each setting
            // stays null when its array is absent, and the rows that depend on it are skipped.
            var planConfig = appBasedDeployConfig.DeploymentConfig.PlanConfig[index];
            var profileConfig = appBasedDeployConfig.DeploymentConfig.ProfileConfig[index];
            var deploymentConfigExtension = appBasedDeployConfig.DeploymentConfigExtensions[index];
            BTConfig btConfig = null;
            if(appBasedDeployConfig.DeploymentConfig.BTConfig != null)
            {
              btConfig = appBasedDeployConfig.DeploymentConfig.BTConfig[index];
            }
            TmAvgConfig tmConfig = null;
            if (appBasedDeployConfig.DeploymentConfig.TmAvgConfig != null)
            {
              tmConfig = appBasedDeployConfig.DeploymentConfig.TmAvgConfig[index];
            }
            TmBottomTrackConfig tmBTConfig = null;
            if (appBasedDeployConfig.DeploymentConfig.TmBottomTrackConfig != null)
            {
              tmBTConfig = appBasedDeployConfig.DeploymentConfig.TmBottomTrackConfig[index];
            }

            // The group is the application's own description key, so blocks of the same
            // application in two plans land on the same rows, and the later plan's values replace
            // the earlier ones.
            group = "SummaryControl." + application.GetShortDescription();
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.StartOfProfile"), $"{profileConfig.BlankingDistance:0.#}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.EndOfProfile"), $"{appBasedDeployConfig.DeploymentConfigExtensions[index].AvgDesiredRange:0.#}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{profileConfig.CellSize:0.##}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), $"{profileConfig.PowerLevel}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementLoad"), $"{ appBasedDeployConfig.DeploymentConfigExtensions[index].AvgMeasurementLoad:0.##}");

            // Bottom track range and power are shown only when the application carries neither
            // AverageHR nor AverageHR5 and bottom track settings exist.
            if (!application.HasFlag(Application.AverageHR) && !application.HasFlag(Application.AverageHR5) && btConfig != null)
            {
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.BottomTrackRange"), $"{btConfig.Range:0.#}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevelBT"), $"{btConfig.PowerLevel}");
            }
            // Bottom track shows slow and fast intervals only for the first entry, taking the fast
            // one from the alternate measurement interval; a bottom track block in a later entry
            // writes no interval rows. Intervals are formatted hh:mm:ss, so 5400 seconds shows
            // 01:30:00, and any whole days of a day or longer are not shown.
            if (btConfig != null && application == Application.AvgBottomTrack)
            {
              if (index == 0)
              {
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasIntervalSlowBT"), $"{TimeSpan.FromSeconds(planConfig.ProfileInterval):hh\\:mm\\:ss}");
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasIntervalFastBT"), $"{TimeSpan.FromSeconds(deploymentConfigExtension.MeasurementIntervalAlternate):hh\\:mm\\:ss}");
              }
            }
            else
            {
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.AverageInterval"), $"{TimeSpan.FromSeconds(profileConfig.AverageInterval):hh\\:mm\\:ss}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementInterval"), $"{TimeSpan.FromSeconds(planConfig.ProfileInterval):hh\\:mm\\:ss}");
            }
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.CoordinateSystem"), $"{profileConfig.CoordSystem}");

            if (tmConfig != null)
            {
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.SerialTelemetry"), tmConfig.Enable ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
              // DataFormat is cast to the telemetry format enum so its member name is printed; a
              // value with no enum member prints as the number.
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.TelemetryFormat"), $"{(TelemetryFormatType)tmConfig.DataFormat}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.TelemetryCoordSystem"), $"{tmConfig.CoordSystem}");
            }
            if (tmBTConfig != null)
            {
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.SerialTelemetryBT"), tmBTConfig.Enable ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.TelemetryFormatBT"), $"{(TelemetryFormatBTType)tmBTConfig.DataFormat}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.TelemetryCoordSystemBT"), $"{tmBTConfig.CoordSystem}");
            }
          }
          else if (ApplicationConfigHelper.IsBurstApp(application))
          {
            var planConfig = appBasedDeployConfig.DeploymentConfig.PlanConfig[index];
            var burstConfig = appBasedDeployConfig.DeploymentConfig.BurstConfig[index];
            WaveProcessingConfig waveProcessingConfig = null;
            // Wave processing and wave telemetry settings are optional; the null-conditional
            // length check leaves them null both when the array is absent and when it holds no
            // entry for this index.
            if(appBasedDeployConfig.DeploymentConfig.WaveProcessingConfig?.Length > index)
            {
              waveProcessingConfig = appBasedDeployConfig.DeploymentConfig.WaveProcessingConfig[index];
            }
            TmWaveConfig tmWaveConfig = null;
            if (appBasedDeployConfig.DeploymentConfig.TmWaveConfig?.Length > index)
            {
              tmWaveConfig = appBasedDeployConfig.DeploymentConfig.TmWaveConfig[index];
            }

            group = "SummaryControl." + application.GetShortDescription();
            // Echo sounder instruments skip the whole profile and sampling part of the burst block
            // and keep only the wave rows below.
            if (appBasedDeployConfig.InstrumentId.InstrumentType != InstrumentType.EchoSounder)
            {
              if (!fullHR)
              {
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.StartOfProfile"), $"{burstConfig.BlankingDistance:0.#}");
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.EndOfProfile"), $"{appBasedDeployConfig.DeploymentConfigExtensions[index].BurstDesiredRange:0.#}");
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{burstConfig.CellSize:0.##}");
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), $"{burstConfig.PowerLevel}");
              }
              // BurstHR5 bursts show n/a for measurement load.
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementLoad"), application.HasFlag(Application.BurstHR5) ? "n/a" : $"{appBasedDeployConfig.DeploymentConfigExtensions[index].BurstMeasurementLoad:0.##}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementInterval"), $"{TimeSpan.FromSeconds(planConfig.BurstInterval):hh\\:mm\\:ss}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.SamplingRateHz"), $"{burstConfig.SamplingRate}");
              // Continuous bursts show the configured sample count in brackets and no duration.
              // Otherwise the duration is samples over sampling rate; for example, 2048 samples at
              // 4 Hz give 512 seconds, shown as 00:08:32.
              if (appBasedDeployConfig.DeploymentConfigExtensions[index].BurstMeasurementContinuous)
              {
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), $"Continuous ({burstConfig.NSamples})");
              }
              else
              {
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), $"{burstConfig.NSamples}");
                SetRow(group, LocalizationHelper.GetValue("SummaryControl.BurstDuration"), $"{TimeSpan.FromSeconds(burstConfig.NSamples / burstConfig.SamplingRate):hh\\:mm\\:ss}");
              }
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.CoordinateSystem"), $"{burstConfig.CoordSystem}");
            }
            
            if (waveProcessingConfig != null)
            {
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.WaveProcessing"), waveProcessingConfig.Enable ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.MountingHeight"), $"{waveProcessingConfig.MountingHeight}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.BandSeparationFrequency"), $"{waveProcessingConfig.BandSeparationFrequency}");
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.WaveProcessingMode"), $"{waveProcessingConfig.Mode}");
            }
            if (tmWaveConfig != null)
            {
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.SerialTelemetryWave"), tmWaveConfig.Enable ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
              SetRow(group, LocalizationHelper.GetValue("SummaryControl.TelemetryFormat"), $"{(TelemetryFormatWaveType)tmWaveConfig.DataFormat}");
            }
          }
        }
        // Advances after every entry, including disabled ones, keeping index equal to the entry's
        // position.
        index++;
      }
      // Deployment
      if (instrument != null && DeployMode)
      {
        // Deployment rows need a live instrument and deploy mode. The start time is the moment of
        // display, and the LED state, instrument clock and voltages are queried from the
        // instrument while the table is built.
        group = "SummaryControl.Deployment";
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.DeploymentName"), $"{appBasedDeployConfig.DeploymentName}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.FileName"), $"{appBasedDeployConfig.DeploymentConfig.PlanConfig[0].Filename}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Comments"), $"{appBasedDeployConfig.Comment}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.StartTime"), DateTime.Now.ToString());
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.LED"), $"{instrument.GetBaseDriver<Calsatra.Driver.AD2CP.BBP.IBBPDriver>().Cmd.GetInstrumentSetup().LedEnabled.GetDescription()}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.InstrumentClock"), $"{instrument.GetTime()}");
        // Free space is read from the recorder state again and scaled like the performance row.
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderFreeSpace"), $"{ad2cpConfiguration.RecorderState.FreeClusters * 1.0 / 1024 / 1024:0.#}");
        // Voltage rows need an instrument status record; high-power stacks show Ethernet and
        // external inputs, others a single system input.
        if (instrument.ADState != null)
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.InternalBatteryVoltage"), $"{instrument.ADState.BatteryIn}");
          if (instrument.IsHighPowerStack())
          {
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.EthernetInputVoltage"), $"{instrument.ADState.EthIn}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.ExternalBatteryVoltage"), $"{instrument.ADState.SerialIn}");
          }
          else
          {
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.SystemInputVoltage"), $"{instrument.ADState.RawPower}");
          }
        }
      }
    }

    /// <summary>
    /// Modifies the estimated range with depth. Depending on the given depth and the set measurement range.
    /// </summary>
    /// <param name="maxRange">Total range of the instrument including the surface offset.</param>
    /// <param name="depth">Depth of the instrument.</param>
    /// <returns>Returns the estimated range as a double.</returns>
    private double EstimatedRange(double maxRange, double depth)
    {
      // Between depths 750 and 1250, the range falls linearly from maxRange to 150, and depths
      // past 1250 count as 1250; the arithmetic is done in double. With maxRange 400: depth 500
      // gives a negative term, clamped to 0, so 400; depth 1000 gives 250 times 250 over 500,
      // which is 125, so 275; depth 2000 is capped at 1250, giving 250, so 150.
      var minEchoRange = 150;
      var minEchoDepth = 750;
      var maxEchoDepth = 1250;
      return maxRange - Math.Max((maxRange - minEchoRange) * (Math.Min(depth, maxEchoDepth) - minEchoDepth) / (maxEchoDepth - minEchoDepth), 0);
    }
    /// <summary>
    /// Adds a TotalPowerUsage row only for alternating or concurrent plans, and returns without
    /// writing anything otherwise. The first column (App0) gets the deployment total over
    /// DeploymentDays times 24 hours, flagged when it exceeds the battery volume; every other
    /// column gets a "⇐ Total" marker pointing back to it.
    /// </summary>
    private void SetTotalPowerUsage(AD2CPConfiguration ad2cpConfiguration, AppBasedDeployConfig appBasedDeployConfig, string group)
    {
      bool isAlternating = ApplicationConfigHelper.IsAlternating(appBasedDeployConfig);
      bool isConcurrent = ApplicationConfigHelper.IsConcurrent(appBasedDeployConfig.ApplicationConfig[0].Application);
      if (!isAlternating && !isConcurrent)
      {
        return;
      }
      var powerUsageTotal = PerformanceEstimator.With(ad2cpConfiguration.BBPInfo, appBasedDeployConfig.DeploymentConfig, appBasedDeployConfig.BatteryCombo.Voltage, appBasedDeployConfig.AhrsInstalled, true).GetPowerUsageTotal(appBasedDeployConfig.DeploymentDays * 24);
      // Relies on operatingFieldName, so it must be called while the column being filled is
      // current.
      bool isFirstApp = operatingFieldName == "App0";
      string totalPowerUsageStr = isFirstApp ? $"{powerUsageTotal:0.#}" : $"⇐ {LocalizationHelper.GetValue("SummaryControl.Total")}";
      string totalPowerUsageError = isFirstApp && powerUsageTotal > appBasedDeployConfig.BatteryCombo.Volume ? "The required power usage exceeds\r\nthe battery capacity!" : "";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.TotalPowerUsage"), totalPowerUsageStr, totalPowerUsageError);
    }

    /// <summary>
    /// Fills one consequence column for a profiling application of plan planIndex; appIndex is the
    /// application's position within that plan's list. It writes the groups in consequenceOrder,
    /// using planIndex to pick the plan, profile, application and extension entries, and the
    /// estimator for the power, memory, precision, range and average interval figures.
    /// </summary>
    private void SetConsequenceProfile(
      AD2CPConfiguration ad2cpConfiguration,
      AppBasedDeployConfig appBasedDeployConfig,
      int planIndex,
      int appIndex,
      Application singleApp,
      IInstrument instrument)
    {
      var planConfig = appBasedDeployConfig.DeploymentConfig.PlanConfig[planIndex];
      var bbpInfo = ad2cpConfiguration.BBPInfo;
      var deploymentConfig = appBasedDeployConfig.DeploymentConfig;
      var voltage = appBasedDeployConfig.BatteryCombo.Voltage;
      var ahrsInstalled = appBasedDeployConfig.AhrsInstalled;
      var profileConfig = appBasedDeployConfig.DeploymentConfig.ProfileConfig[planIndex];
      var applicationConfig = appBasedDeployConfig.ApplicationConfig[planIndex];

      // Marker placed in columns whose value is given by the totals column to the left.
      var dash = $"⇐ {LocalizationHelper.GetValue("SummaryControl.Total")}";
      var btConfig = (BTConfig)null;
      if (appBasedDeployConfig.DeploymentConfig.BTConfig != null)
      {
        btConfig = appBasedDeployConfig.DeploymentConfig.BTConfig[planIndex];
      }

      // group
      var group = "SummaryControl.Performance";
      // Only the first application of the first plan shows the configured and estimated length;
      // every other profile column points back to it.
      if (planIndex == 0 && appIndex == 0)
      {
        var estimatedMaxLength = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetDurationBy(appBasedDeployConfig.BatteryCombo.Volume);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), $"{appBasedDeployConfig.DeploymentDays}", appBasedDeployConfig.DeploymentDays > estimatedMaxLength ? "The specified deployment length exceeds\r\nthe estimated maximum length!" : "");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), $"{estimatedMaxLength:0.#}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), dash);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), dash);
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BatteryCapacity"), $"{appBasedDeployConfig.BatteryCombo.Volume}");
      // isDualPing holds only for alternating plans whose two entries are both averaging
      // applications; it and the concurrency flag shape the per-plan power estimate.
      var isConcurrent = ApplicationConfigHelper.IsConcurrent(appBasedDeployConfig.ApplicationConfig[planIndex].Application);
      var isDualPing = false;
      if (ApplicationConfigHelper.IsAlternating(appBasedDeployConfig))
      {
        isDualPing = ApplicationConfigHelper.IsAvgApp(appBasedDeployConfig.ApplicationConfig[0].Application) && ApplicationConfigHelper.IsAvgApp(appBasedDeployConfig.ApplicationConfig[1].Application);
      }
      // The estimator result is multiplied by the deployment hours: 0.5 per hour over 30 days
      // gives 360, which is compared with the battery volume. The total row comes from
      // SetTotalPowerUsage right after.
      var powerUsagePlan = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetPowerUsageAvg(planIndex, 1, isConcurrent, isDualPing) * appBasedDeployConfig.DeploymentDays * 24;
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerUsage"), $"{powerUsagePlan:0.#}", powerUsagePlan > appBasedDeployConfig.BatteryCombo.Volume ? "The required power usage exceeds\r\nthe battery capacity!" : "");
      SetTotalPowerUsage(ad2cpConfiguration, appBasedDeployConfig, group);
      
      var memoryUsagePlan = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMemoryUsageAvg(planIndex, appBasedDeployConfig.DeploymentDays * 24);
      
      if (instrument != null)
      {
        var recorderSize = ad2cpConfiguration.RecorderState.FreeClusters * 1.0 / 1024 / 1024;
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderFreeSpace"), $"{recorderSize:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsagePlan:0.#}", memoryUsagePlan > recorderSize ? "The memory usage exceeds\r\nthe recorder free space!" : "");
      }
      else
      {
        var recorderCapacity = appBasedDeployConfig.RecorderItem.Capacity * 1.0 / 1024 / 1024;
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderCapacity"), $"{recorderCapacity:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsagePlan:0.#}", memoryUsagePlan > recorderCapacity ? "The memory usage exceeds\r\nthe recorder capacity!" : "");
      }

      // data sampling    
      group = "SummaryControl.DataSampling";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), $"{(profileConfig.PowerLevel)}");
      // Long range mode reads ON only for narrow bandwidth.
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.LongRangeMode"), profileConfig.BandwidthSelection == Bandwidth.NARROW
        ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Multiplexing"), profileConfig.MultiplexorSelection ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfPings"), $"{profileConfig.NPings}");
      if (!applicationConfig.Application.HasFlag(Application.AverageHR) && !applicationConfig.Application.HasFlag(Application.AverageHR5) && btConfig != null)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevelBT"), $"{btConfig.PowerLevel}");
      }

      //  slanted beams    
      group = "SummaryControl.SlantedBeams";
      // A horizontal precision above 1.504 attaches the recommendation text as the row's error.
      var horizontalVelocityPrecision = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetHorizontalVelocityPrecision(planIndex);
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.HorizontalPrecision"), $"{horizontalVelocityPrecision:0.##}", horizontalVelocityPrecision > 1.504 ? "We recommend that the precision is better than\r\n10% of the smallest velocity you want to measure." : "");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), $"{PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetVerticalVelocityPrecision(planIndex):0.##}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), $"{profileConfig.VelocityRange:0.##}");

      //  vertical beam
      group = "SummaryControl.VerticalBeams";
      // Vertical beam rows read n/a for profiles on instruments other than echo sounders; on echo
      // sounders this column writes no rows in that group.
      if (appBasedDeployConfig.InstrumentId.InstrumentType != InstrumentType.EchoSounder)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), "n/a");
      }

      // measurement range
      var desiredRange = appBasedDeployConfig.DeploymentConfigExtensions[planIndex].AvgDesiredRange;
      var measurementRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMeasurementRange(planIndex);
      // The nominal range takes an SNR adjustment chosen from the instrument type and the plan's
      // geography; for deep-water echo sounders it is then reduced by EstimatedRange using the
      // first plan's instrument depth.
      var nominalRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetNominalRange(planIndex, appBasedDeployConfig.InstrumentId.InstrumentType.SnrAdjustment(applicationConfig.Geography));
      if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder && appBasedDeployConfig.InstrumentId.IsDeepWater)
      {
        nominalRange = EstimatedRange(nominalRange, appBasedDeployConfig.ApplicationConfig[0].InstrumentDepth);
      }
      group = "SummaryControl.MeasurementRange";
      // There are three layouts. A vertical-beam profile in a plan that also has HR bursts points
      // right with ⇒ in every range row. Dynamics compares the desired range only with the
      // configured measurement range. All other profiles check the desired range against both the
      // estimated and the configured range; for example, desired 30 with estimated 25 flags the
      // desired range row.
      if (singleApp.HasFlag(Application.BurstVerticalBeam) && appBasedDeployConfig.ApplicationConfig[planIndex].Application.HasFlag(Application.ExtBurstHR))
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), "⇒");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), "⇒");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), "⇒");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), "⇒");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), "⇒");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), "⇒");
      }
      else if (singleApp.HasFlag(Application.Dynamics))
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), $"{desiredRange:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), $"{measurementRange:0.#}", desiredRange > measurementRange ? "The desired profile range exeeds\r\nthe maximum profiling range!" : "");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), "n/a");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), $"{desiredRange:0.#}", desiredRange > nominalRange ? "The desired profile range exeeds\r\nthe estimated maximum range!" : "");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), $"{measurementRange:0.#}", desiredRange > measurementRange ? "The desired profile range exeeds\r\nthe maximum profiling range!" : "");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), $"{nominalRange:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), $"{profileConfig.BlankingDistance:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{profileConfig.CellSize:0.##}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), $"{profileConfig.NCells}");
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfBeams"), $"{profileConfig.NBeams}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Altimeter"), profileConfig.Altimeter ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.IceDrift"), profileConfig.IceTrack ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PulseDistance"), $"n/a");
      // The altimeter window rows carry values only when the altimeter is on; otherwise both read
      // n/a, so the same rows exist in every column.
      if (profileConfig.Altimeter)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterStart"), $"{profileConfig.AltimeterStart:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterEnd"), $"{profileConfig.AltimeterEnd:0.#}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterStart"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterEnd"), "n/a");
      }
      if (!applicationConfig.Application.HasFlag(Application.AverageHR) && !applicationConfig.Application.HasFlag(Application.AverageHR5) && btConfig != null)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BottomTrackRange"), $"{btConfig.Range:0.#}");
      }

      // sampling rate
      group = "SummaryControl.SamplingRate";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementInterval"), $"{TimeSpan.FromSeconds(planConfig.ProfileInterval):hh\\:mm\\:ss}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredAverageInterval"), $"{TimeSpan.FromSeconds(profileConfig.AverageInterval):hh\\:mm\\:ss}");
      
      // The estimator returns the average interval the plan can actually achieve for the
      // configured one, which is passed as whole seconds.
      var actualAverageInterval = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetActualAverageInterval(planIndex, (int)profileConfig.AverageInterval);
      var warning = "";
      if (!appBasedDeployConfig.InstrumentId.IsLADCP)
      {
        // A warning is set when the actual interval is below 80 percent of the configured one; for
        // example, 450 against 600 gives 0.75. The more specific text below replaces it when the
        // two differ, the average interval equals the measurement interval and the measurement
        // load is set manually. LADCP instruments never get either warning.
        warning = actualAverageInterval / (float)profileConfig.AverageInterval < 0.8 ? "The actual Average interval deviates from the configured value by more than 20%." : "";
        if (actualAverageInterval != profileConfig.AverageInterval && profileConfig.AverageInterval == planConfig.ProfileInterval && (appBasedDeployConfig.DeploymentConfigExtensions[planIndex].AvgAutoMeasurementLoad == false))
        {
          warning = "The actual Average interval deviates from the configured value.\r\nConsider adjusting the measurement load (number of pings).";
        }
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ActualAverageInterval"), $"{TimeSpan.FromSeconds(actualAverageInterval):hh\\:mm\\:ss}", warning);
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.SamplingRateHz"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BurstDuration"), "n/a");

      // In factory mode with alternate settings, an enabled plan with average sampling also shows
      // its plan duration: the run plus idle time of plan 1 for planIndex 1, and of the first plan
      // otherwise. A run of 1200 and an idle of 600 show 00:30:00.
      if (FactoryMode && appBasedDeployConfig.DeploymentConfig.AlternateConfig != null)
      {
        var isAvgSampling = applicationConfig.Application.HasFlag(Application.Avg) || applicationConfig.Application.HasFlag(Application.AverageDynamics);
        var runTime = planIndex == 1 ? appBasedDeployConfig.DeploymentConfig.AlternateConfig.Plan1RunTime : appBasedDeployConfig.DeploymentConfig.AlternateConfig.PlanRunTime;
        var idleTime = planIndex == 1 ? appBasedDeployConfig.DeploymentConfig.AlternateConfig.Plan1IdleTime : appBasedDeployConfig.DeploymentConfig.AlternateConfig.PlanIdleTime;
        if (appBasedDeployConfig.ApplicationConfig[planIndex].Enabled & isAvgSampling)
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.PlanDuration"), $"{TimeSpan.FromSeconds(runTime + idleTime):hh\\:mm\\:ss}");
        }
      }
    }

    /// <summary>
    /// Fills one consequence column for a burst application, or for the HR extension when singleApp
    /// is ExtBurstHR, of plan planIndex. An HR extension that is not full HR shows ⇐ for its
    /// performance and sampling rows and writes only its power level, ranges and cells. In full HR
    /// the HR column carries the complete set. Beam, velocity precision and range rows depend on
    /// the beam count, the disabled velocity flag and the HR flags checked by the IsBeam helpers.
    /// </summary>
    private void SetConsequenceBurst(
      AD2CPConfiguration ad2cpConfiguration,
      AppBasedDeployConfig appBasedDeployConfig,
      int planIndex,
      int appIndex,
      Application singleApp,
      IInstrument instrument)
    {
      var deploymentConfig = appBasedDeployConfig.DeploymentConfig;
      var planConfig = deploymentConfig.PlanConfig[planIndex];
      var burstConfig = deploymentConfig.BurstConfig[planIndex];
      var bbpInfo = ad2cpConfiguration.BBPInfo;
      var voltage = appBasedDeployConfig.BatteryCombo.Voltage;
      var ahrsInstalled = appBasedDeployConfig.AhrsInstalled;
      var applicationConfig = appBasedDeployConfig.ApplicationConfig[planIndex];
      var application = applicationConfig.Application;

      var dash = $"⇐ {LocalizationHelper.GetValue("SummaryControl.Total")}";
      var isHR = IsHR(applicationConfig);
      var isFullHR = IsFullHR(applicationConfig);

      // Bottom track and HR settings are read only when their arrays reach planIndex, and are null
      // otherwise; burstHRConfig is dereferenced only on the ExtBurstHR paths.
      var btConfig = deploymentConfig.BTConfig != null && deploymentConfig.BTConfig.Length > planIndex ? deploymentConfig.BTConfig[planIndex] : null;
      var burstHRConfig = deploymentConfig.BurstHrConfig != null && deploymentConfig.BurstHrConfig.Length > planIndex ? deploymentConfig.BurstHrConfig[planIndex] : null;

      // group
      var group = "SummaryControl.Performance";
      // Full performance figures are written unless this is an HR extension column that is not
      // full HR; in that case every performance row points left.
      if (singleApp != Application.ExtBurstHR || isFullHR)
      {
        if (!planConfig.ProfileEnabled)
        {
          // Only show configured and estimated total length, if it's not an alternating velocity/altimeter deployment.
          var estimatedMaxLength = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetDurationBy(appBasedDeployConfig.BatteryCombo.Volume);
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), $"{appBasedDeployConfig.DeploymentDays}", appBasedDeployConfig.DeploymentDays > estimatedMaxLength ? "The specified deployment length exceeds\r\nthe estimated maximum length!" : "");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), $"{estimatedMaxLength:0.#}");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.BatteryCapacity"), $"{appBasedDeployConfig.BatteryCombo.Volume}");
        }
        else
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), dash);
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), dash);
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.BatteryCapacity"), "⇐ ");
        }
        var isConcurrent = ApplicationConfigHelper.IsConcurrent(appBasedDeployConfig.ApplicationConfig[planIndex].Application);
        // Burst power is scaled by DeploymentDays times 24 like the profile case and flagged
        // against the battery volume.
        var powerUsage = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetPowerUsageBurst(planIndex, 1, isConcurrent) * appBasedDeployConfig.DeploymentDays * 24;

        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerUsage"), $"{powerUsage:0.#}", powerUsage > appBasedDeployConfig.BatteryCombo.Volume ? "The required power usage exceeds\r\nthe battery capacity!" : "");
        SetTotalPowerUsage(ad2cpConfiguration, appBasedDeployConfig, group);

        var memoryUsage = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMemoryUsageBurst(planIndex, appBasedDeployConfig.DeploymentDays * 24);
        if (instrument != null)
        {
          var recorderSize = ad2cpConfiguration.RecorderState.FreeClusters * 1.0 / 1024 / 1024;
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderFreeSpace"), $"{recorderSize:0.#}");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsage:0.#}", memoryUsage > recorderSize ? "The memory usage exceeds\r\nthe recorder free space!" : "");
        }
        else
        {
          var recorderCapacity = appBasedDeployConfig.RecorderItem.Capacity * 1.0 / 1024 / 1024;
          // Offline, the recorder capacity value is written only for plans without profiling; with
          // profiling enabled it points left with ⇐, while memory usage is still compared with the
          // capacity.
          if (!planConfig.ProfileEnabled)
          {
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderCapacity"), $"{recorderCapacity:0.#}");
          }
          else
          {
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderCapacity"), "⇐ ");
          }
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsage:0.#}", memoryUsage > recorderCapacity ? "The memory usage exceeds\r\nthe recorder capacity!" : "");
        }
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), dash);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), dash);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BatteryCapacity"), "⇐");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerUsage"), "⇐");
        SetTotalPowerUsage(ad2cpConfiguration, appBasedDeployConfig, group);

        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderCapacity"), "⇐");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), "⇐");
      }

      // data sampling
      group = "SummaryControl.DataSampling";
      // HR extension columns take their power level from the HR settings; BurstHR5 bursts show
      // n/a.
      if (singleApp == Application.ExtBurstHR)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), $"{burstHRConfig.PowerLevel}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), application.HasFlag(Application.BurstHR5) ?  "n/a" : $"{burstConfig.PowerLevel}");
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.LongRangeMode"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Multiplexing"), "n/a");
      if (singleApp != Application.ExtBurstHR || isFullHR)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfPings"), application.HasFlag(Application.BurstHR5) ? "n/a" : $"{burstConfig.NPings}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfPings"), "⇐");
      }

      // slanted beams
      group = "SummaryControl.SlantedBeams";
      // Slanted-beam figures read n/a for single-beam bursts, bursts with velocity disabled, and
      // HR extension columns that are not full HR. HR bursts over beams 1-4 or 1-5 show only an HR
      // velocity range; other bursts get estimated precisions and the configured velocity range.
      if (burstConfig.NBeams == 1 || burstConfig.DisableVelocity || (singleApp == Application.ExtBurstHR && !isFullHR))
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.HorizontalPrecision"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), "n/a");
      }
      else
      {
        if (IsBeam1to4HR(applicationConfig) || IsBeam1to5HR(applicationConfig))
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.HorizontalPrecision"), "n/a");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetVelocityRangeHR(planIndex).ToString("0.##"));
        }
        else
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.HorizontalPrecision"), $"{PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetHorizontalVelocityPrecisionBurst(planIndex):0.##}");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), $"{PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetVerticalVelocityPrecisionBurst(planIndex):0.##}");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), $"{burstConfig.VelocityRange:0.##}");
        }
      }

      // vertical beam
      group = "SummaryControl.VerticalBeams";
      // The vertical beam is described only for bursts with 1 or 5 beams and velocity on. A 5-beam
      // column that is not the HR extension, with BurstHR and BurstHR5 differing, also reads n/a.
      // Examples: 4 beams gives n/a; Burst5Beams with only BurstHR set gives n/a; 5 beams with
      // both flags set gives the HR5 velocity range; 5 beams with both flags clear gives the
      // beam-5 precision and VelocityRange5.
      if (!((burstConfig.NBeams == 1 || burstConfig.NBeams == 5) && !burstConfig.DisableVelocity) || (singleApp != Application.ExtBurstHR && burstConfig.NBeams == 5 && applicationConfig.BurstHR != applicationConfig.BurstHR5))
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), "n/a");
      }
      else if (IsBeam5HR(applicationConfig))
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), $"{(PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetVelocityRangeHR5(planIndex)):0.##}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), $"{(PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetVelocityPrecisionBeam5(planIndex)):0.##}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), $"{appBasedDeployConfig.DeploymentConfig.BurstConfig[planIndex].VelocityRange5:0.##}");
      }

      // measurement range
      group = "SummaryControl.MeasurementRange";
      // BurstHR5 columns show n/a in every range row.
      if (singleApp == Application.BurstHR5)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), "n/a");
      }
      else
      {
        var numFormat = "0.#";

        double desiredRange;
        double measurementRange;
        double nominalRange;

        // HR extension columns use the HR desired range and HR estimates with two decimals; other
        // bursts use the burst ones with one decimal.
        if (singleApp == Application.ExtBurstHR)
        {
          numFormat = "0.##";
          desiredRange = appBasedDeployConfig.DeploymentConfigExtensions[planIndex].BurstHrDesiredRange;
          measurementRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMeasurementRangeBurstHr(planIndex);
          nominalRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetNominalRangeBurstHR(planIndex, appBasedDeployConfig.InstrumentId.InstrumentType.SnrAdjustment(applicationConfig.Geography));
        }
        else
        {
          desiredRange = appBasedDeployConfig.DeploymentConfigExtensions[planIndex].BurstDesiredRange;
          measurementRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMeasurementRangeBurst(planIndex);
          nominalRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetNominalRangeBurst(planIndex, appBasedDeployConfig.InstrumentId.InstrumentType.SnrAdjustment(applicationConfig.Geography));
        }

        // Dynamics compares the desired range only with the configured range. Other bursts also
        // compare it with the estimated range and add blanking, cell size and cell count from the
        // HR or burst settings.
        if (singleApp == Application.Dynamics)
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), $"{desiredRange.ToString(numFormat)}");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), $"{measurementRange.ToString(numFormat)}", desiredRange > measurementRange ? "The desired profile range exeeds\r\nthe maximum profiling range!" : "");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), "n/a");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), "n/a");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), "n/a");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), "n/a");
        }
        else
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), $"{desiredRange.ToString(numFormat)}", desiredRange > nominalRange ? "The desired profile range exeeds\r\nthe estimated maximum range!" : "");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), $"{measurementRange.ToString(numFormat)}", desiredRange > measurementRange ? "The desired profile range exeeds\r\nthe maximum profiling range!" : "");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), $"{nominalRange.ToString(numFormat)}");

          if (singleApp == Application.ExtBurstHR)
          {
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), $"{burstHRConfig.BlankingDistance:0.###}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{burstHRConfig.CellSize:0.###}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), $"{burstHRConfig.NCells}");
          }
          else
          {
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), $"{burstConfig.BlankingDistance:0.#}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{burstConfig.CellSize:0.##}");
            SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), $"{burstConfig.NCells}");
          }
        }
      }
      // An HR extension with BurstHR5 set describes a single beam and uses Lag5 as the pulse
      // distance. Other columns show the burst beam count (n/a for BurstHR5 bursts) and the
      // altimeter state; in this branch ice drift is the literal OFF, not localized.
      if (singleApp == Application.ExtBurstHR && applicationConfig.BurstHR5)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfBeams"), $"1");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Altimeter"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.IceDrift"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PulseDistance"), $"{burstHRConfig.Lag5:0.##}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfBeams"), application.HasFlag(Application.BurstHR5) ? "n/a" : $"{burstConfig.NBeams}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Altimeter"), burstConfig.Altimeter ? LocalizationHelper.GetValue("ON") : LocalizationHelper.GetValue("OFF"));
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.IceDrift"), "OFF");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PulseDistance"), "n/a");
      }
      // The altimeter window rows follow the burst altimeter flag, even in the single-beam HR
      // branch above.
      if (burstConfig.Altimeter)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterStart"), $"{burstConfig.AltimeterStart:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterEnd"), $"{burstConfig.AltimeterEnd:0.#}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterStart"), "n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterEnd"), "n/a");
      }
      if (!applicationConfig.Application.HasFlag(Application.AverageHR) && !applicationConfig.Application.HasFlag(Application.AverageHR5) && btConfig != null)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BottomTrackRange"), $"{btConfig.Range:0.#}");
      }

      // sampling rate
      group = "SummaryControl.SamplingRate";
      // Sampling rows are written in full for bursts and full-HR columns. A partial HR column
      // points left for everything except the average interval rows, which read n/a in both
      // branches.
      if (singleApp != Application.ExtBurstHR || isFullHR)
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementInterval"), $"{TimeSpan.FromSeconds(planConfig.BurstInterval):hh\\:mm\\:ss}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredAverageInterval"), $"n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ActualAverageInterval"), $"n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.SamplingRateHz"), $"{burstConfig.SamplingRate}");
        // Continuous bursts get no duration; otherwise the duration is samples over sampling rate,
        // formatted hh:mm:ss.
        if (appBasedDeployConfig.DeploymentConfigExtensions[planIndex].BurstMeasurementContinuous)
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), $"Continuous");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.BurstDuration"), $"n/a");
        }
        else
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), $"{burstConfig.NSamples}");
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.BurstDuration"), $"{TimeSpan.FromSeconds(burstConfig.NSamples / burstConfig.SamplingRate):hh\\:mm\\:ss}");
        }
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementInterval"), "⇐");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredAverageInterval"), $"n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ActualAverageInterval"), $"n/a");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.SamplingRateHz"), "⇐");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), "⇐");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BurstDuration"), "⇐");
      }

      // Factory-mode plan duration works as in SetConsequenceProfile, but applies to any enabled
      // plan, without the average sampling condition.
      if (FactoryMode && appBasedDeployConfig.DeploymentConfig.AlternateConfig != null)
      {
        var runTime = planIndex == 1 ? appBasedDeployConfig.DeploymentConfig.AlternateConfig.Plan1RunTime : appBasedDeployConfig.DeploymentConfig.AlternateConfig.PlanRunTime;
        var idleTime = planIndex == 1 ? appBasedDeployConfig.DeploymentConfig.AlternateConfig.Plan1IdleTime : appBasedDeployConfig.DeploymentConfig.AlternateConfig.PlanIdleTime;
        if (appBasedDeployConfig.ApplicationConfig[planIndex].Enabled)
        {
          SetRow(group, LocalizationHelper.GetValue("SummaryControl.PlanDuration"), $"{TimeSpan.FromSeconds(runTime + idleTime):hh\\:mm\\:ss}");
        }
      }
    }

    /// <summary>
    /// Fills the column of an echo sounder extension on an instrument that is not an echo sounder.
    /// Without echo sounder settings for planIndex it writes nothing, so the column's cells stay
    /// empty. Performance and sampling rows point left with ⇐, velocity rows read n/a, and only the
    /// power levels, pings and the echo sounder range and cell geometry carry values.
    /// </summary>
    private void SetConsequenceEchoSounder(
      AD2CPConfiguration ad2cpConfiguration,
      AppBasedDeployConfig appBasedDeployConfig,
      int planIndex,
      int appIndex,
      Application singleApp,
      IInstrument instrument)
    {
      var planConfig = appBasedDeployConfig.DeploymentConfig.PlanConfig[planIndex];
      var fastSampleConfig = appBasedDeployConfig.DeploymentConfig.BurstConfig[planIndex];
      var application = appBasedDeployConfig.ApplicationConfig[planIndex].Application;
      var echoSounderConfig = (EchoSounderConfig)null;
      if (appBasedDeployConfig.DeploymentConfig.EchoSounderConfig != null && appBasedDeployConfig.DeploymentConfig.EchoSounderConfig.Length > planIndex)
      {
        echoSounderConfig = appBasedDeployConfig.DeploymentConfig.EchoSounderConfig[planIndex];
      }
      if (echoSounderConfig == null)
      {
        return;
      }
      var bbpInfo = ad2cpConfiguration.BBPInfo;
      var deploymentConfig = appBasedDeployConfig.DeploymentConfig;
      var voltage = appBasedDeployConfig.BatteryCombo.Voltage;
      var ahrsInstalled = appBasedDeployConfig.AhrsInstalled;

      var dash = $"⇐ {LocalizationHelper.GetValue("SummaryControl.Total")}";

      // group
      var group = "SummaryControl.Performance";
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), dash);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), dash);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.BatteryCapacity"), "⇐");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerUsage"), "⇐");
        // SetTotalPowerUsage still runs, so in alternating or concurrent plans the total row is
        // filled for this column too.
        SetTotalPowerUsage(ad2cpConfiguration, appBasedDeployConfig, group);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderCapacity"), "⇐");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), "⇐");
      }
      
      // data sampling    
      group = "SummaryControl.DataSampling";
      // The power levels of the three frequencies are joined by " / ", with _ for a frequency set
      // to 0. Levels -3.5 and 0 on the first and third, with the second off, give "-3.5 / _ / 0".
      var powerLevel = $"{(echoSounderConfig.Frequency1 == 0 ? "_" : echoSounderConfig.PowerLevelFreq1.ToString("0.##"))}";
      powerLevel += " / ";
      powerLevel += $"{(echoSounderConfig.Frequency2 == 0 ? "_" : echoSounderConfig.PowerLevelFreq2.ToString("0.##"))}";
      powerLevel += " / ";
      powerLevel += $"{(echoSounderConfig.Frequency3 == 0 ? "_" : echoSounderConfig.PowerLevelFreq3.ToString("0.##"))}";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), $"{powerLevel}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.LongRangeMode"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Multiplexing"), "n/a");
      // The ping count comes from the same plan's burst settings only when the plan has BurstHR5;
      // otherwise it points left.
      if (application.HasFlag(Application.BurstHR5))
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfPings"), $"{fastSampleConfig.NPings}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfPings"), "⇐");
      }

      //  slanted beams    
      group = "SummaryControl.SlantedBeams";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.HorizontalPrecision"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), "n/a");

      //  vertical beam
      group = "SummaryControl.VerticalBeams";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), "n/a");

      // measurement range
      var desiredRange = appBasedDeployConfig.DeploymentConfigExtensions[planIndex].EchoSounderDesiredRange;
      // The echo sounder range is checked only against the configured measurement range; the
      // estimated range reads n/a.
      var measurementRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMeasurementRangeEchoSounder(planIndex);
      group = "SummaryControl.MeasurementRange";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), $"{desiredRange:0.###}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), $"{measurementRange:0.###}", desiredRange > measurementRange ? "The desired profile range exeeds\r\nthe maximum profiling range!" : "");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), $"{echoSounderConfig.BlankingDistance:0.###}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{echoSounderConfig.CellSize:0.###}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), $"{echoSounderConfig.NCells}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfBeams"), $"1");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Altimeter"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.IceDrift"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PulseDistance"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterStart"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterEnd"), "n/a");
      
      // sampling rate
      group = "SummaryControl.SamplingRate";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementInterval"), "⇐");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredAverageInterval"), $"n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ActualAverageInterval"), $"n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.SamplingRateHz"), "⇐");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), "⇐");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BurstDuration"), "⇐");
    }

    /// <summary>
    /// Fills the column of the echo sounder application on an echo sounder instrument, where it is
    /// computed as its own burst: the performance figures come from the burst estimators for
    /// planIndex, and sampling uses the plan's burst interval. Like SetConsequenceEchoSounder, it
    /// writes nothing without echo sounder settings for planIndex, and it writes no vertical beam
    /// rows.
    /// </summary>
    private void SetConsequenceBurstEchoSounder(
      AD2CPConfiguration ad2cpConfiguration,
      AppBasedDeployConfig appBasedDeployConfig,
      int planIndex,
      int appIndex,
      Application singleApp,
      IInstrument instrument)
    {
      var echoSounderConfig = (EchoSounderConfig)null;
      if (appBasedDeployConfig.DeploymentConfig.EchoSounderConfig != null && appBasedDeployConfig.DeploymentConfig.EchoSounderConfig.Length > planIndex)
      {
        echoSounderConfig = appBasedDeployConfig.DeploymentConfig.EchoSounderConfig[planIndex];
      }
      if (echoSounderConfig == null)
      {
        return;
      }

      var planConfig = appBasedDeployConfig.DeploymentConfig.PlanConfig[planIndex];
      var bbpInfo = ad2cpConfiguration.BBPInfo;
      var deploymentConfig = appBasedDeployConfig.DeploymentConfig;
      var voltage = appBasedDeployConfig.BatteryCombo.Voltage;
      var ahrsInstalled = appBasedDeployConfig.AhrsInstalled;
      var burstConfig = appBasedDeployConfig.DeploymentConfig.BurstConfig[planIndex];

      var dash = $"⇐ {LocalizationHelper.GetValue("SummaryControl.Total")}";

      // group
      var group = "SummaryControl.Performance";

      if (!planConfig.ProfileEnabled)
      {
        // Only show configured and estimated total length, if it's not an alternating velocity/altimeter deployment.
        var estimatedMaxLength = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetDurationBy(appBasedDeployConfig.BatteryCombo.Volume);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), $"{appBasedDeployConfig.DeploymentDays}", appBasedDeployConfig.DeploymentDays > estimatedMaxLength ? "The specified deployment length exceeds\r\nthe estimated maximum length!" : "");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), $"{estimatedMaxLength:0.#}");
      }
      else
      {
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredLength"), dash);
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedMaxLength"), dash);
      }
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BatteryCapacity"), $"{appBasedDeployConfig.BatteryCombo.Volume}");
      var isConcurrent = ApplicationConfigHelper.IsConcurrent(appBasedDeployConfig.ApplicationConfig[planIndex].Application);
      // Burst power and memory for planIndex over DeploymentDays times 24 hours are flagged
      // against the battery volume and the recorder space, as in the other burst columns.
      var powerUsage = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetPowerUsageBurst(planIndex, 1, isConcurrent) * appBasedDeployConfig.DeploymentDays * 24;

      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerUsage"), $"{powerUsage:0.#}", powerUsage > appBasedDeployConfig.BatteryCombo.Volume ? "The required power usage exceeds\r\nthe battery capacity!" : "");
      SetTotalPowerUsage(ad2cpConfiguration, appBasedDeployConfig, group);

      var memoryUsage = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMemoryUsageBurst(planIndex, appBasedDeployConfig.DeploymentDays * 24);
      if (instrument != null)
      {
        var recorderSize = ad2cpConfiguration.RecorderState.FreeClusters * 1.0 / 1024 / 1024;
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderFreeSpace"), $"{recorderSize:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsage:0.#}", memoryUsage > recorderSize ? "The memory usage exceeds\r\nthe recorder free space!" : "");
      }
      else
      {
        var recorderCapacity = appBasedDeployConfig.RecorderItem.Capacity * 1.0 / 1024 / 1024;
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.RecorderCapacity"), $"{recorderCapacity:0.#}");
        SetRow(group, LocalizationHelper.GetValue("SummaryControl.MemoryUsage"), $"{memoryUsage:0.#}", memoryUsage > recorderCapacity ? "The memory usage exceeds\r\nthe recorder capacity!" : "");
      }

      // data sampling    
      group = "SummaryControl.DataSampling";
      var powerLevel = $"{(echoSounderConfig.Frequency1 == 0 ? "_" : echoSounderConfig.PowerLevelFreq1.ToString("0.##"))}";
      powerLevel += " / ";
      powerLevel += $"{(echoSounderConfig.Frequency2 == 0 ? "_" : echoSounderConfig.PowerLevelFreq2.ToString("0.##"))}";
      powerLevel += " / ";
      powerLevel += $"{(echoSounderConfig.Frequency3 == 0 ? "_" : echoSounderConfig.PowerLevelFreq3.ToString("0.##"))}";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PowerLevel"), $"{powerLevel}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.LongRangeMode"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Multiplexing"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfPings"), $"{burstConfig.NPings}");

      //  slanted beams    
      group = "SummaryControl.SlantedBeams";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.HorizontalPrecision"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VerticalPrecision"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.VelocityRange"), "n/a");

      //  vertical beam
      group = "SummaryControl.VerticalBeams";

      // measurement range
      var desiredRange = appBasedDeployConfig.DeploymentConfigExtensions[planIndex].EchoSounderDesiredRange;
      var measurementRange = PerformanceEstimator.With(bbpInfo, deploymentConfig, voltage, ahrsInstalled, true).GetMeasurementRangeEchoSounder(planIndex);
      group = "SummaryControl.MeasurementRange";
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.DesiredRange"), $"{desiredRange:0.###}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfigureRange"), $"{measurementRange:0.###}", desiredRange > measurementRange ? "The desired profile range exeeds\r\nthe maximum profiling range!" : "");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.EstimatedRange"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BlankingDistance"), $"{echoSounderConfig.BlankingDistance:0.###}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.CellSize"), $"{echoSounderConfig.CellSize:0.###}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfCells"), $"{echoSounderConfig.NCells}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.NumberOfBeams"), $"1");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Altimeter"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.IceDrift"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.PulseDistance"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterStart"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.AltimeterEnd"), "n/a");

      // sampling rate
      group = "SummaryControl.SamplingRate";
      // The measurement interval is the plan's burst interval, while the per-sample rows read n/a.
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.MeasurementInterval"), $"{TimeSpan.FromSeconds(planConfig.BurstInterval):hh\\:mm\\:ss}");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ConfiguredAverageInterval"), $"n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.ActualAverageInterval"), $"n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.SamplingRateHz"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.Samples"), "n/a");
      SetRow(group, LocalizationHelper.GetValue("SummaryControl.BurstDuration"), "n/a");
    }

    #endregion

    #region Events

    /// <summary>
    /// Copies the lookup's entries, in its enumeration order, into a bound collection, then empties
    /// the lookup so the next table starts fresh. The target is cleared first, so the grid sees a
    /// reset followed by one add per row. Because SetSummary and the SetConsequence methods share
    /// the lookup, each table must be flushed here before the other is filled.
    /// </summary>
    private void UpdateSource(ObservableCollection<SummaryItem> target)
    {
      target.Clear();
      foreach (var item in tempSummaryItemsLookup.Values.ToList())
      {
        target.Add(item);
      }
      tempSummaryItemsLookup.Clear();
    }

    #region ApplicationConfig Helpers

    /// <summary>
    /// True when the plan includes the burst HR extension, whether or not the plan is enabled.
    /// </summary>
    private bool IsHR(ApplicationConfig applicationConfig)
    {
      return applicationConfig.Application.HasFlag(Application.ExtBurstHR);
    }

    /// <summary>
    /// True for an enabled plan with the 4-beam or 5-beam burst and BurstHR set, regardless of
    /// BurstHR5.
    /// </summary>
    private bool IsBeam1to4HR(ApplicationConfig applicationConfig)
    {
      if (!applicationConfig.Enabled)
      {
        return false;
      }

      if (applicationConfig.Application.HasFlag(Application.Burst4Beams) || applicationConfig.Application.HasFlag(Application.Burst5Beams))
      {
        if (applicationConfig.BurstHR)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// True only for an enabled 5-beam burst with both BurstHR and BurstHR5 set.
    /// </summary>
    private bool IsBeam1to5HR(ApplicationConfig applicationConfig)
    {
      if (!applicationConfig.Enabled)
      {
        return false;
      }

      if (applicationConfig.Application.HasFlag(Application.Burst5Beams) && applicationConfig.BurstHR && applicationConfig.BurstHR5)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// True for an enabled vertical-beam, 5-beam or 5-beam wave burst with BurstHR5 set; BurstHR is
    /// not consulted.
    /// </summary>
    private bool IsBeam5HR(ApplicationConfig applicationConfig)
    {
      if (!applicationConfig.Enabled)
      {
        return false;
      }

      if (applicationConfig.Application.HasFlag(Application.BurstVerticalBeam) || applicationConfig.Application.HasFlag(Application.Burst5Beams) || applicationConfig.Application.HasFlag(Application.BurstWaves5Beams))
      {
        if (applicationConfig.BurstHR5)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// An enabled plan is full HR when it has the HR extension and at least one burst whose beams
    /// all run in HR: 4 beams with BurstHR, 5 beams with both flags, or the vertical beam with
    /// BurstHR5. For example, Burst5Beams with only BurstHR set is not full HR, so Display fills
    /// the burst column and the HR column separately.
    /// </summary>
    private bool IsFullHR(ApplicationConfig applicationConfig)
    {
      if (!applicationConfig.Enabled)
      {
        return false;
      }

      var hasFullHRBurst = false;
      var list = ApplicationConfigHelper.GetApplicationList(applicationConfig.Application);
      for (int i = 0; i < list.Count(); i++)
      {
        if (list[i] == Application.Burst4Beams && applicationConfig.BurstHR)
        {
          hasFullHRBurst = true;
        }
        if (list[i] == Application.Burst5Beams && applicationConfig.BurstHR && applicationConfig.BurstHR5)
        {
          hasFullHRBurst = true;
        }
        if (list[i] == Application.BurstVerticalBeam && applicationConfig.BurstHR5)
        {
          hasFullHRBurst = true;
        }
      }
      return IsHR(applicationConfig) & hasFullHRBurst;
    }

    #endregion

    /// <summary>
    /// Staging area shared by SetRow and every table writer, keyed by localized group plus row
    /// name. Display clears it at the start, UpdateSource empties it after each table, and
    /// SetConsequenceGroupOrder replaces it with a reordered copy.
    /// </summary>
    private Dictionary<string, SummaryItem> tempSummaryItemsLookup = new Dictionary<string, SummaryItem>();

    /// <summary>
    /// Rebuilds both tables from a plan. App columns are hidden first; then each enabled plan entry
    /// j adds one column per application k in its list, numbered App0, App1, ... by
    /// consequenceColumnCount, and the matching SetConsequence method fills it. The consequence
    /// rows are then ordered and published before SetSummary fills and publishes the summary rows.
    /// A null instrument makes every writer use plan values instead of live ones.
    /// </summary>
    private void Display(AppBasedDeployConfig appBasedDeployConfig, AD2CPConfiguration ad2CPConfiguration, IInstrument instrument = null)
    {
      tempSummaryItemsLookup.Clear();

      // Hides every App column, so columns from an earlier plan with more applications do not stay
      // visible.
      foreach (var column in ConsequenceDataGridControl.Columns)
      {
        if (column.FieldName.Contains("App"))
        {
          column.Visible = false;
        }
      }

      var consequenceColumnCount = 0;
      for (int j = 0; j < appBasedDeployConfig.ApplicationConfig.Count(); j++)
      {
        var applicationConfig = appBasedDeployConfig.ApplicationConfig[j];
        var isHR = IsHR(applicationConfig);
        var isFullHR = IsFullHR(applicationConfig);

        // name and display persist across the applications of one plan entry, so a following HR
        // extension column can take its title from the burst before it.
        var display = "";
        var name = "";

        if (applicationConfig.Enabled)
        {
          var appList = ApplicationConfigHelper.GetApplicationList(applicationConfig.Application);
          for (int k = 0; k < appList.Count(); k++)
          {
            var singleApp = appList[k];

            // Don't show the first application on alternating configuration.
            if (singleApp == Application.Avg && j > 0)
            {
              // The averaging application of any entry after the first is skipped without using up
              // a column.
              continue;
            }

            // Echo sounder instruments skip BurstHR5 entirely, also without using a column.
            if (singleApp == Application.BurstHR5 && appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder)
            {
              continue;
            }

            // Update correct column
            operatingFieldName = "App" + (consequenceColumnCount);
            // First throws if the grid has no column for this App number, so the grid must define
            // as many App columns as a plan can produce.
            var ConsequenceDataGridControlColumn = ConsequenceDataGridControl.Columns.First(x => x.FieldName == operatingFieldName);
            ConsequenceDataGridControlColumn.Visible = true;

            // Display plan data in the column
            var descriptorKey = "SummaryControl." + singleApp.GetShortDescription();
            // Bottom track titles get Slow for the first entry and Fast for later ones when the
            // plan has more than one entry.
            if (singleApp == Application.AvgBottomTrack && appBasedDeployConfig.ApplicationConfig.Count() > 1)
            {
              descriptorKey += j == 0 ? "Slow" : "Fast";
            }

            // Burst titles add the beams run in HR. name carries the 1-4, 1-5 or 5 part, and when
            // a 5-beam burst has BurstHR and BurstHR5 differing, display carries the separate
            // beam-5 part. For example, Burst5Beams with only BurstHR set gives name ending in
            // HR1-4 and display ending in 5.
            if (singleApp.IsBurstApp())
            {
              name = LocalizationHelper.GetValue(descriptorKey);
              display = name;

              if (singleApp.HasFlag(Application.Burst4Beams))
              {
                name += applicationConfig.BurstHR ? " HR1-4" : " 1-4";
              }
              else if (singleApp.HasFlag(Application.Burst5Beams) && (applicationConfig.BurstHR != applicationConfig.BurstHR5))
              {
                name += applicationConfig.BurstHR ? " HR1-4" : " 1-4";
                display += applicationConfig.BurstHR5 ? " HR5" : " 5";
              }
              else if (singleApp.HasFlag(Application.Burst5Beams))
              {
                name += applicationConfig.BurstHR && applicationConfig.BurstHR5 ? " HR1-5" : " 1-5";
              }
              else if (singleApp.HasFlag(Application.BurstVerticalBeam))
              {
                name += applicationConfig.BurstHR5 ? " HR5" : " 5";
              }
              else if (singleApp.HasFlag(Application.BurstWaves5Beams) && (applicationConfig.BurstHR != applicationConfig.BurstHR5))
              {
                name += applicationConfig.BurstHR ? " HR1-4" : " 1-4";
                display += applicationConfig.BurstHR5 ? " HR5" : " 5";
              }

              // A full-HR burst gets no visible column: its column is hidden but still counted,
              // and display takes the full name so the HR extension column that follows carries
              // it.
              if (isFullHR)
              {
                ConsequenceDataGridControlColumn.Visible = false;
                display = name;
              }
              else
              {
                ConsequenceDataGridControlColumn.Title = name;
                SetConsequenceBurst(ad2CPConfiguration, appBasedDeployConfig, j, k, singleApp, instrument);
              }
            }
            else if (singleApp == Application.ExtBurstHR) // Burst HR
            {
              // If no burst came before the HR extension in this entry, display is still empty and
              // the column gets an empty title.
              ConsequenceDataGridControlColumn.Title = display; // name = last BT or last HR - must therefore be in this order
              SetConsequenceBurst(ad2CPConfiguration, appBasedDeployConfig, j, k, singleApp, instrument);
            }
            else if (singleApp == Application.ExtBurstEchoSounder)
            {
              ConsequenceDataGridControlColumn.Title = LocalizationHelper.GetValue(descriptorKey);
              // The echo sounder application is filled as a burst on echo sounder instruments and
              // as an extension on others.
              if (appBasedDeployConfig.InstrumentId.InstrumentType == InstrumentType.EchoSounder)
              {
                SetConsequenceBurstEchoSounder(ad2CPConfiguration, appBasedDeployConfig, j, k, singleApp, instrument);
              }
              else
              {
                SetConsequenceEchoSounder(ad2CPConfiguration, appBasedDeployConfig, j, k, singleApp, instrument);
              }
            }
            else
            {
              ConsequenceDataGridControlColumn.Title = LocalizationHelper.GetValue(descriptorKey);
              SetConsequenceProfile(ad2CPConfiguration, appBasedDeployConfig, j, k, singleApp, instrument);
            }
            // Counts every application that reached this point, including a hidden full-HR burst,
            // so the column numbers match the App fields written.
            consequenceColumnCount++;
          }
        }
      }
      // Ordering and publishing the consequence rows must come before SetSummary, which reuses the
      // same lookup.
      SetConsequenceGroupOrder();
      UpdateSource(consequenceItems);

      // ... Summary ...   
      operatingFieldName = "App0";
      // The summary table is written entirely into App0 and keeps the order in which rows were
      // first written, without regrouping.
      SetSummary(ad2CPConfiguration, appBasedDeployConfig, instrument);
      UpdateSource(SummaryItemCollection);
    }

    /// <summary>
    /// Shows a plan for deployment by enabling the Deployment group, which SetSummary adds only
    /// when instrument is not null.
    /// </summary>
    public void DisplayByDeployment(IInstrument instrument, AppBasedDeployConfig appBasedDeployConfig, AD2CPConfiguration ad2cpConfiguration)
    {
      DeployMode = true;
      Display(appBasedDeployConfig, ad2cpConfiguration, instrument);
    }

    /// <summary>
    /// Shows a plan without the Deployment group; instrument may be null, in which case the offline
    /// plan values are shown.
    /// </summary>
    public void DisplayByPlan(
      IInstrument instrument,
      AppBasedDeployConfig appBasedDeployConfig,
      AD2CPConfiguration ad2cpConfiguration)
    {
      DeployMode = false;
      Display(appBasedDeployConfig, ad2cpConfiguration, instrument);
    }

    /// <summary>
    /// Group header click handler: toggles the group under the clicked header and records its new
    /// state, reading it back from the grid so the record matches what is shown. A group not seeded
    /// in the constructor gets an entry on its first click.
    /// </summary>
    private void EventSetter_OnHandler(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      var group = sender as GroupHeaderControl;
      if (group == null)
      {
        return;
      }
      DataGridContext dataGridContext = DataGridControl.GetDataGridContext(group);
      object item = dataGridContext.GetItemFromContainer(group);
      if (item != null)
      {
        CollectionViewGroup parentGroupFromItem = dataGridContext.GetParentGroupFromItem(item);
        if (parentGroupFromItem != null)
        {
          dataGridContext.ToggleGroupExpansion(parentGroupFromItem);
          string key = dataGridContext.DataGridControl.Name + parentGroupFromItem.Name;
          if (!groupExpansionStateLookup.ContainsKey(key))
          {
            groupExpansionStateLookup.Add(key, false);
          }
          groupExpansionStateLookup[key] = dataGridContext.IsGroupExpanded(parentGroupFromItem);
        }
      }
    }

    /// <summary>
    /// Expands or collapses each top-level group of the view that has a remembered state; groups
    /// never recorded are left alone.
    /// </summary>
    private void ApplyGroupExpansionState(DataGridControl dataGridControl, DataGridCollectionView collectionView)
    {
      foreach (var group in collectionView.Groups)
      {
        var collGroup = group as CollectionViewGroup;
        // The key is built exactly as in EventSetter_OnHandler, from the grid's Name and the
        // group's Name.
        var key = dataGridControl.Name + collGroup.Name;
        if (groupExpansionStateLookup.ContainsKey(key))
        {
          if (groupExpansionStateLookup[key])
          {
            dataGridControl.ExpandGroup(collGroup);
          }
          else
          {
            dataGridControl.CollapseGroup(collGroup);
          }
        }
      }
    }

    /// <summary>
    /// After the grid gets a new items source, the remembered group states are applied once, and
    /// then again each time the view reports a reset, so regrouping after the rows are refilled
    /// keeps the user's expanded groups.
    /// </summary>
    private void ConsequenceDataGridControl_OnItemsSourceChangeCompleted(object sender, EventArgs e)
    {
      
      var dataGridControl = sender as DataGridControl;
      var dataGridCollectionView = dataGridControl.ItemsSource as DataGridCollectionView;

      ApplyGroupExpansionState(dataGridControl, dataGridCollectionView);

      dataGridCollectionView.CollectionChanged += (o, args) =>
      {
        if (args.Action == NotifyCollectionChangedAction.Reset)
        {
          var collectionView = o as DataGridCollectionView;
          ApplyGroupExpansionState(dataGridControl, collectionView);
        }
      };
    }
    #endregion


    #region INotifyPropertyChanged
    public event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// Raises PropertyChanged for bound views; nothing happens when no handler is attached.
    /// </summary>
    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion

    #region Misc

    /// <summary>
    /// Snapshot of what the grids show: every consequence column title in grid order, with null
    /// titles stored as empty strings, plus copies of both row lists. Titles are stored by
    /// position, which LoadFrom relies on.
    /// </summary>
    public ExportObject GetExportObject()
    {
      return new ExportObject
      {
        ConsequenceColumnTitles = ConsequenceDataGridControl.Columns.Select(x => x.Title != null ? x.Title.ToString() : "").ToList(),
        ConsequenceItems = consequenceItems.ToList(),
        SummaryItems = summaryItems.ToList()
      };
    }
    /// <summary>
    /// Serializes that snapshot with the Newtonsoft default settings.
    /// </summary>
    public string ExportToJson()
    {
      return JsonConvert.SerializeObject(GetExportObject());
    }

    /// <summary>
    /// Deserialization errors are marked handled, so members that fail to read are skipped and the
    /// rest of the object is still loaded.
    /// </summary>
    public void ImportFromJson(string jsonStr)
    {
      var exportObject = JsonConvert.DeserializeObject(jsonStr, typeof(ExportObject), new JsonSerializerSettings
      {
        Error = (sender, args) =>
        {
          args.ErrorContext.Handled = true;
        }
      });
      // The deserialized object is passed straight to LoadFrom.
      LoadFrom((ExportObject)exportObject);
    }

    /// <summary>
    /// Restores a snapshot without recomputing anything. Titles are applied to columns by index,
    /// and App columns with a title become visible; then both row lists are replaced. The snapshot
    /// may hold no more titles than the grid has columns. Columns are only made visible here, never
    /// hidden, so App columns left visible by an earlier display stay shown.
    /// </summary>
    public void LoadFrom(ExportObject exportObject)
    {

      // Columns
      for (int i = 0; i < exportObject.ConsequenceColumnTitles.Count; i++)
      {
        var column = ConsequenceDataGridControl.Columns[i];
        column.Title = exportObject.ConsequenceColumnTitles[i];
        // Empty titles, which GetExportObject writes for untitled columns, leave a column's
        // visibility unchanged.
        if (!string.IsNullOrEmpty(column.Title.ToString()) && column.FieldName.Contains("App"))
        {
          column.Visible = true;
        }

      }
      // ConsequenceItems
      ConsequenceItemCollection.Clear();
      // Items are added as deserialized, keeping their stored value for each column.
      foreach (var item in exportObject.ConsequenceItems)
      {
        ConsequenceItemCollection.Add(item);
      }
      // Summary items
      SummaryItemCollection.Clear();
      foreach (var item in exportObject.SummaryItems)
      {
        SummaryItemCollection.Add(item);
      }
    }
    #endregion

  }
}
