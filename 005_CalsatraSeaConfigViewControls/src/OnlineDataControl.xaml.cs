/*
 * Shows live instrument samples in a WPF control. Each OnNewData call adds a profile and sensor
 * record to a bounded cache, refreshes the per-cell table, redraws the latest profile against
 * distance, appends time-series points and rebuilds the heatmaps. Init must run first: it stores
 * the settings that the other methods read, and builds the table columns, chart wrappers and tab
 * visibility. A shared time window, held in windowTimeStart and windowTimeEnd and exposed as
 * SharedXVisibleRange, scrolls with incoming data while auto time shift is on. Combo and menu
 * handlers rebuild charts from the cache under the same lock as OnNewData, and the nested
 * HeatmapDataProvider keeps per-beam matrices capped at fifo samples.
 */
using Common.Logging;
using Calsatra.Core.Data;
using Calsatra.Core.Data.AD2CP;
using Calsatra.Core.Data.Models;
using Calsatra.SeaConfig.Core;
using Calsatra.SeaConfig.Core.ViewModel;
using Calsatra.SeaConfig.ViewControls;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Model.DataSeries.Heatmap2DArrayDataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// Interaction logic for OnlineDataControl.xaml
    /// </summary>
    public partial class OnlineDataControl : UserControl, INotifyPropertyChanged
    {
        private readonly ILog log = LogManager.GetLogger<OnlineDataControl>();

        /// <summary>
        /// Accepted samples in arrival order, trimmed in OnNewData to the newest fifo entries. The
        /// selection handlers replay it to rebuild charts, and HeatmapDataProvider.Init rebuilds
        /// from it when the selected beam changes.
        /// </summary>
        private List<ADCPData> dataSourceCache = new List<ADCPData>();

        /// <summary>
        /// Set by Init and null until then, so most members below require Init to have run.
        /// </summary>
        private OnlineDataSettings onlineDataSettings;

        /// <summary>
        /// Chart wrappers created in Init. The DateTime-keyed ones plot values over time; the
        /// double-keyed ones plot a single profile against distance from the instrument.
        /// </summary>
        private LineChartControl<DateTime, double> velTimeBeamBasedChartControl;
        private LineChartControl<DateTime, double> ampTimeBeamBasedChartControl;
        private LineChartControl<DateTime, double> corTimeBeamBasedChartControl;
        private LineChartControl<double, double> velCellBeamBasedChartControl;
        private LineChartControl<double, double> ampCellBeamBasedChartControl;
        private LineChartControl<double, double> corCellBeamBasedChartControl;
        private LineChartControl<double, double> echoCellBeamBasedChartControl;
        private LineChartControl<DateTime, double> ampCellRangeTimeBasedChartControl;

        /// <summary>
        /// Sensor and altimeter time series, fed in OnNewData with NaN wherever a reading is
        /// missing.
        /// </summary>
        private LineChartControl<DateTime,float> tiltTimeLineChartControl;
        private LineChartControl<DateTime,float> tempPresTimeLineChartControl;
        private LineChartControl<DateTime,float> batterTimeLineChartControl;
        private LineChartControl<DateTime, float> accelTimeLineChartControl;
        private LineChartControl<DateTime, float> magTimeLineChartControl;
        private LineChartControl<DateTime, float> altimeterTimeLineChartControl; 
        private LineChartControl<DateTime, float> altimeterQualityTimeLineChartControl;

        /// <summary>
        /// Maximum number of samples kept in dataSourceCache and in the heatmap matrices; it is
        /// also passed to each time-based chart wrapper.
        /// </summary>
        private int fifo = 1000;

        /// <summary>
        /// Width of the visible time window, changed by the time-scale menu through
        /// ChangeTimeScale. Start and end stay null until the first sample arrives.
        /// </summary>
        private TimeSpan windowTimeSpan = TimeSpan.FromMinutes(5);
        private DateTime? windowTimeStart;
        private DateTime? windowTimeEnd;

        /// <summary>
        /// Fraction of the window that ShiftTimeXIfNeeded places before the newest sample; 0.5 puts
        /// that sample in the middle of the new window.
        /// </summary>
        private double windowShiftTimeFraction = 0.5;

        /// <summary>
        /// Rows of the profile table, one per cell, rebuilt on every sample. Access is synchronized
        /// with dataGridProfileItemsLock, which is registered in the constructor.
        /// </summary>
        public ObservableCollection<DataGridProfileItem> DataGridProfileItems { get; set; } = new ObservableCollection<DataGridProfileItem>();

        private ObservableCollection<DataGridColumn> profileDataColumns = new ObservableCollection<DataGridColumn>();
        public ObservableCollection<DataGridColumn> ProfileDataColumns
        {
            get { return profileDataColumns; }
            set
            {
                profileDataColumns = value;
                OnPropertyChanged("ProfileDataColumns");
            }
        }

        /// <summary>
        /// Filled by Init with "Cell 1" to "Cell N". The selected index is 0-based, so the profile
        /// getters receive index + 1.
        /// </summary>
        private ObservableCollection<string> cellOptions = new ObservableCollection<string>();

        public ObservableCollection<string> CellOptions
        {
            get { return cellOptions; }
            set
            {
                cellOptions = value;
                OnPropertyChanged("CellOptions");
            }
        }

        /// <summary>
        /// Filled by Init with "1" to "N". CellRangeFirstIndex and CellRangeLastIndex are 0-based
        /// positions in this list.
        /// </summary>
        private ObservableCollection<string> cellRangeOptions = new ObservableCollection<string>();

        public ObservableCollection<string> CellRangeOptions
        {
            get { return cellRangeOptions; }
            set
            {
                cellRangeOptions = value;
                OnPropertyChanged("CellRangeOptions");
            }
        }

        private SensorDataViewModel sensorDataViewModel = new SensorDataViewModel();

        /// <summary>
        /// Builds a new collection on each read from the beam-coordinate series names. It reads the
        /// settings stored by Init, so it cannot be read before Init.
        /// </summary>
        public ObservableCollection<string> BeamOptions
        {
            get
            {
                ObservableCollection<string> beamOptions = new ObservableCollection<string>();
                
                foreach (var definition in GenerateDataSeriesDefinesFrom())
                {
                    beamOptions.Add(definition.DataSeriesName);
                }

                return beamOptions;
            }
        }

        public SensorDataViewModel SensorDataViewModel
        {
            get {return sensorDataViewModel; }
            set
            {
                sensorDataViewModel = value;
                OnPropertyChanged("SensorDataViewModel");
            }
        }

        /// <summary>
        /// 0-based beam shown in the velocity, amplitude and correlation heatmaps. OnNewData
        /// compares it with the provider's beam to choose between a full rebuild and an append.
        /// </summary>
        private int beamSelectedIndex;

        public int BeamOptionSelectedIndex
        {
            get { return beamSelectedIndex; }
            set
            {
                beamSelectedIndex = value;
                OnPropertyChanged("BeamOptionSelectedIndex");
            }
        }

        /// <summary>
        /// 0-based cell plotted in the cell-by-time charts.
        /// </summary>
        private int cellSelectedIndex;

        public int CellOptionsSelectedIndex
        {
            get { return cellSelectedIndex; }
            set
            {
                cellSelectedIndex = value;
                OnPropertyChanged("CellOptionsSelectedIndex");
            }
        }

        /// <summary>
        /// Bounds of the summed cell range. They may be set in either order because
        /// SumOfCellRangeAmp sorts them.
        /// </summary>
        private int cellRangeFirstIndex;

        public int CellRangeFirstIndex
        {
            get { return cellRangeFirstIndex; }
            set
            {
                cellRangeFirstIndex = value;
                OnPropertyChanged("CellRangeFirstIndex");
            }
        }

        private int cellRangeLastIndex;

        public int CellRangeLastIndex
        {
            get { return cellRangeLastIndex; }
            set
            {
                cellRangeLastIndex = value;
                OnPropertyChanged("CellRangeLastIndex");
            }
        }

        /// <summary>
        /// Ordered, 0-based copies of the range, written by SumOfCellRangeAmp. RefreshTables passes
        /// them as firstCell+1 and lastCell+1 to the sensor view model.
        /// </summary>
        private int firstCell = 1;
        private int lastCell = 1;

        /// <summary>
        /// Sums echo levels over the selected cell range in linear power and converts the total
        /// back to dB. Each value is treated as decibels and raised as 10^(dB/10); the values are
        /// added, then 10*log10 is taken. Example: two cells at 60 dB give 1e6 + 1e6 = 2e6, about
        /// 63.0 dB. Cells with no echo value are skipped. If none contribute, the result is 0
        /// rather than the logarithm of zero.
        /// </summary>
        private double SumOfCellRangeAmp(ProfileData profileData)
        {
            double sum = 0;

            // Sorting lets the user pick the range ends in either order. The sorted values also
            // feed the range label shown through RefreshTables.
            firstCell = Math.Min(cellRangeFirstIndex, cellRangeLastIndex);
            lastCell = Math.Max(cellRangeFirstIndex, cellRangeLastIndex);

            for (int i = firstCell; i <= lastCell; i ++ )
            {
                // Range indices are 0-based, while the profile's cell numbers are 1-based.
                float? amp = profileData.GetEcho(i + 1);
                if (amp != null)
                {
                    sum += Math.Pow(10, amp.Value.ToDouble() / 10);
                }
            }

            double sumDb = 0;
            if (sum > 0)
            {
                sumDb = 10 * Math.Log10(sum);
            }

            return sumDb;
        }
                
        /// <summary>
        /// Passed to EnableCollectionSynchronization in the constructor, so WPF takes this lock
        /// when it enumerates DataGridProfileItems while RefreshTables rebuilds the rows.
        /// </summary>
        private object dataGridProfileItemsLock = new object();

        /// <summary>
        /// Paged scrolling. Nothing moves until the newest sample reaches the window end. The
        /// window then jumps so the sample sits windowShiftTimeFraction of a span after the start.
        /// With a 5-minute window and fraction 0.5, shiftRange is 300 * 0.5 = 150 s, so the new
        /// start is the sample time minus 150 s and the end is the sample time plus 150 s. Does
        /// nothing before InitTimeXRange has set the end.
        /// </summary>
        private void ShiftTimeXIfNeeded(DateTime lastProfileTime)
        {
            if (windowTimeEnd != null)
            {
                // Example: with a window of 0 to 300 s, a sample at 300 s moves the window to 150
                // to 450 s.
                if (lastProfileTime >= windowTimeEnd)
                {
                    var shiftRange = windowTimeSpan.TotalSeconds * windowShiftTimeFraction;
                    windowTimeStart = lastProfileTime.AddSeconds(-shiftRange);
                    windowTimeEnd = windowTimeStart.Value.Add(windowTimeSpan);
                    SharedXVisibleRange = new DateRange(windowTimeStart.Value, windowTimeEnd.Value);
                }
            }
        }

        /// <summary>
        /// Continuous scrolling, used for the echo sounder. Once the newest sample is more than one
        /// span past the start, the window is pinned so its right edge is the newest sample. While
        /// the data still fits, the window set by InitTimeXRange stays put.
        /// </summary>
        private void ShiftTimeLastSample(DateTime lastProfileTime)
        {
            if (windowTimeStart != null)
            {
                // Example: a 5-minute window starting at t=0 s; a sample at t=301 s moves the
                // window to 1 to 301 s.
                if (lastProfileTime - windowTimeStart.Value > windowTimeSpan)
                {
                    windowTimeEnd = lastProfileTime;
                    // Subtracting from a nullable DateTime yields a nullable, hence the null check
                    // before the casts.
                    windowTimeStart = windowTimeEnd - windowTimeSpan;
                    if (windowTimeStart != null) SharedXVisibleRange = new DateRange((DateTime)windowTimeStart, (DateTime)windowTimeEnd);
                }
            }
        }

        /// <summary>
        /// Called for the first cached sample. The window opens at that timestamp and extends one
        /// span ahead, so data fills it from the left.
        /// </summary>
        private void InitTimeXRange(DateTime lastProfileTime)
        {
            windowTimeStart = lastProfileTime;
            windowTimeEnd = windowTimeStart.Value.Add(windowTimeSpan);
            SharedXVisibleRange = new DateRange(windowTimeStart.Value, windowTimeEnd.Value);
        }

        /// <summary>
        /// Keeps the current end and recomputes the start from the current span; used when auto
        /// shift is switched back on. Does nothing before the first sample.
        /// </summary>
        private void ResetTimeXRange()
        {
            if (windowTimeEnd != null)
            {
                windowTimeStart = windowTimeEnd - windowTimeSpan;
                if (windowTimeStart != null) SharedXVisibleRange = new DateRange((DateTime)windowTimeStart, (DateTime)windowTimeEnd);
            }
        }

        /// <summary>
        /// Order matters here. InitializeComponent creates the named charts and tabs that
        /// BuildContextMenuItem stores, and DataContext = this lets the XAML bind to this control's
        /// own properties.
        /// </summary>
        public OnlineDataControl()
        {
            InitializeComponent();
            DataContext = this;
            // Lets RefreshTables clear and refill the collection off the UI thread, as long as it
            // holds the same lock.
            BindingOperations.EnableCollectionSynchronization(DataGridProfileItems, dataGridProfileItemsLock);
            // Suppresses binding trace messages below Critical level.
            PresentationTraceSources.DataBindingSource.Switch.Level = SourceLevels.Critical;
            BuildContextMenuItem();
        }

        /// <summary>
        /// Shared by every column added below; each column's key travels as the converter
        /// parameter.
        /// </summary>
        private RowIndexConverter dataGridRowIndexConverter = new RowIndexConverter();

        /// <summary>
        /// The binding has no path, so it passes the whole row item to the converter, which returns
        /// the value stored under the column key. A width of NaN makes the GridView column size to
        /// its content.
        /// </summary>
        private void AddListViewColumn(GridView gridView, string header, string path)
        {
            gridView.Columns.Add(new GridViewColumn
            {
                Header = header,
                DisplayMemberBinding = new Binding
                {
                    ConverterParameter = path,
                    Converter = dataGridRowIndexConverter
                },
                Width = Double.NaN
            });
        }
        
        /// <summary>
        /// Same binding scheme as AddListViewColumn, applied to a DataGrid column.
        /// </summary>
        private void AddDataGridColumn(DataGrid dataGrid, string header, string path)
        {
            dataGrid.Columns.Add(new DataGridTextColumn()
            {
                Header = header,
                Binding = new Binding()
                {
                    ConverterParameter = path,
                    Converter = dataGridRowIndexConverter
                }
            });
        }

        /// <summary>
        /// Builds one series definition per beam, named for the coordinate system. BEAM gives "Beam
        /// 1" to "Beam N" with stroke i, except that a single beam is named "Beam 5" with stroke 4.
        /// XYZ and ENU map indices 0 to 4 to X, Y, Z, Z2, Vert. beam (or E, N, U, U2, Vert. beam).
        /// The third is renamed Z1 or U1 when there are more than three beams. Beyond index 4 the
        /// name stays "not set".
        /// </summary>
        private DataSeriesDefine[] GenerateDataSeriesDefinesFrom(CoordinateSystem coordinateSystem = CoordinateSystem.BEAM)
        {
            List<DataSeriesDefine> result = new List<DataSeriesDefine>();
            for (int i = 0; i < onlineDataSettings.NBeams; i++)
            {
                switch (coordinateSystem)
                {
                    case CoordinateSystem.BEAM:
                        {
                            string seriesName = (onlineDataSettings.NBeams == 1) ? "Beam 5" : "Beam " + (i + 1);
                            Color seriesColor = (onlineDataSettings.NBeams == 1) ? ChartControl.Strokes[4] : ChartControl.Strokes[i];
                            result.Add(new DataSeriesDefine(seriesName, seriesColor));
                            break;
                        }
                    case CoordinateSystem.XYZ:
                        {
                            string dataSeriesName = "not set";
                            if (i == 0)
                                dataSeriesName = "X";
                            if (i == 1)
                                dataSeriesName = "Y";
                            if (i == 2)
                            {
                                dataSeriesName = "Z";

                                if (onlineDataSettings.NBeams > 3)
                                    dataSeriesName = "Z1";
                            }
                            if (i == 3)
                                dataSeriesName = "Z2";
                            if (i == 4)
                                dataSeriesName = "Vert. beam";

                            result.Add(new DataSeriesDefine(dataSeriesName, ChartControl.Strokes[i]));

                            break;
                        }
                    case CoordinateSystem.ENU:
                        {
                            string dataSeriesName = "not set";
                            if (i == 0)
                                dataSeriesName = "E";
                            if (i == 1)
                                dataSeriesName = "N";
                            if (i == 2)
                            {
                                dataSeriesName = "U";

                                if (onlineDataSettings.NBeams > 3)
                                    dataSeriesName = "U1";
                            }
                            if (i == 3)
                                dataSeriesName = "U2";
                            if (i == 4)
                                dataSeriesName = "Vert. beam";

                            result.Add(new DataSeriesDefine(dataSeriesName, ChartControl.Strokes[i]));

                            break;
                        }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Splits the list width evenly over the columns plus one spare share, never going below
        /// the list's MinWidth. Example: 800 px wide with 7 columns gives 800 / 8 = 100 px per
        /// column. Reacts only to width changes.
        /// </summary>
        private void listView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged)
            {
                GridView gridView = listView_profileData.View as GridView;
                double width = Math.Max(listView_profileData.ActualWidth / (gridView.Columns.Count + 1), listView_profileData.MinWidth);
                foreach (var column in gridView.Columns)
                {
                    column.Width = width;
                }
            }
        }

        /// <summary>
        /// Prepares the control for one instrument configuration; it must run before OnNewData or
        /// any handler that reads the settings. It fills the cell lists, creates the heatmap
        /// provider, the table columns and every chart wrapper, and sets tab visibility. The option
        /// lists are appended to rather than cleared. The selected indices are written to their
        /// fields without change notifications.
        /// </summary>
        public void Init(OnlineDataSettings onlineDataSettings)
        {
            this.onlineDataSettings = onlineDataSettings;
            
            beamSelectedIndex = 0;

            for (int i = 1; i <= onlineDataSettings.NCells; i++)
            {
                cellOptions.Add("Cell " + i);
            }

            cellSelectedIndex = 0;

            for (int i = 1; i <= onlineDataSettings.NCells; i++)
            {
                cellRangeOptions.Add(i.ToString());
            }

            // The provider starts with empty matrices and beam 0; its cell positions come from
            // these settings.
            heatmapDataProvider = new HeatmapDataProvider(onlineDataSettings, fifo);

            dataSourceCache.Clear();

            // Columns are Cell and Dist, then either Echo alone for an echo sounder or Vel, Amp
            // and Corr once per beam with 1-based suffixes. Example: 4 beams give 2 + 3 * 4 = 14
            // columns. Header and key are the same string, and RefreshTables writes rows under
            // exactly these keys.
            GridView gridView = new GridView();
            gridView.AllowsColumnReorder = false;
            AddListViewColumn(gridView, GridDataType.Cell.ToString(), GridDataType.Cell.ToString());
            AddListViewColumn(gridView, GridDataType.Dist.ToString(), GridDataType.Dist.ToString());
            if (onlineDataSettings.EchoSounder)
            {
                AddListViewColumn(gridView, GridDataType.Echo.ToString(), GridDataType.Echo.ToString());
            }
            else
            {
                GridDataType[] keys =
                {
                    GridDataType.Vel,
                    GridDataType.Amp,
                    GridDataType.Corr
                };

                foreach (var key in keys)
                {
                    for (int i = 0; i < onlineDataSettings.NBeams; ++i)
                    {
                        AddListViewColumn(gridView, key + (i + 1).ToString(), key + (i + 1).ToString());
                    }
                }
            }
            listView_profileData.View = gridView;

            // The rollover label styles are taken from resources reachable from cellTimeTab.
            Style rolloverLabelTemplate = cellTimeTab.FindResource("RolloverLabelTemplate") as Style;
            Style timeSeriesRollerLabelTemplate = cellTimeTab.FindResource("TimeSeriesRollerLabelTemplate") as Style;

            // Distance axis from 0 to the far edge of the last cell. Example: 20 cells of 1.0 m
            // with 0.5 m blanking give 0 to 20.5. The same formula places cell n at n * CellSize +
            // BlankingDistance.
            DoubleRange distanceXRange = new DoubleRange(0, onlineDataSettings.CellSize * onlineDataSettings.NCells + onlineDataSettings.BlankingDistance);
            
            SharedDistanceVisibleRange = distanceXRange;

            velCellChart.YAxis.VisibleRange = new DoubleRange(-onlineDataSettings.VelocityRange, onlineDataSettings.VelocityRange);
            velCellChart.XAxis.VisibleRange = distanceXRange;
            // Velocity series are named after the configured coordinate system; amplitude,
            // correlation and echo always use beam names.
            velCellBeamBasedChartControl = new LineChartControl<double, double>(velCellChart, GenerateDataSeriesDefinesFrom(onlineDataSettings.CoordinateSystem), rolloverLabelTemplate);
            ampCellChart.XAxis.VisibleRange = distanceXRange;
            ampCellBeamBasedChartControl = new LineChartControl<double, double>(ampCellChart, GenerateDataSeriesDefinesFrom(), rolloverLabelTemplate);
            corCellChart.XAxis.VisibleRange = distanceXRange;
            corCellBeamBasedChartControl = new LineChartControl<double, double>(corCellChart, GenerateDataSeriesDefinesFrom(), rolloverLabelTemplate);
            echoCellChart.XAxis.VisibleRange = distanceXRange;
            echoCellBeamBasedChartControl = new LineChartControl<double, double>(echoCellChart, GenerateDataSeriesDefinesFrom(), rolloverLabelTemplate);
            // Plots the cell-range sum, which OnNewData appends as series 0.
            ampCellRangeTimeBasedChartControl = new LineChartControl<DateTime, double>(ampCellRangeTimeChart, GenerateDataSeriesDefinesFrom(), timeSeriesRollerLabelTemplate, fifo);

            velTimeChart.YAxis.VisibleRange = new DoubleRange(-onlineDataSettings.VelocityRange, onlineDataSettings.VelocityRange);
            // Pads the velocity axis by 10% above and below.
            velTimeChart.YAxis.GrowBy = new DoubleRange(0.1, 0.1);
            velTimeBeamBasedChartControl =
              new LineChartControl<DateTime, double>(velTimeChart, GenerateDataSeriesDefinesFrom(onlineDataSettings.CoordinateSystem), timeSeriesRollerLabelTemplate, fifo);
            ampTimeBeamBasedChartControl =
              new LineChartControl<DateTime, double>(ampTimeChart, GenerateDataSeriesDefinesFrom(), timeSeriesRollerLabelTemplate, fifo);
            corTimeBeamBasedChartControl =
              new LineChartControl<DateTime, double>(corTimeChart, GenerateDataSeriesDefinesFrom(), timeSeriesRollerLabelTemplate, fifo);
            
            // Velocity heatmap colours span the same ±VelocityRange as the velocity line charts.
            velHeatmapRenderableSeries.ColorMap.Minimum = -onlineDataSettings.VelocityRange;
            velHeatmapRenderableSeries.ColorMap.Maximum = onlineDataSettings.VelocityRange;

            // The heatmap Y axes show distance, so they reuse the profile distance range.
            velHeatMapChartSurface.YAxis.VisibleRange = distanceXRange;
            ampHeatMapChartSurface.YAxis.VisibleRange = distanceXRange;
            corrHeatMapChartSurface.YAxis.VisibleRange = distanceXRange;

            // Heading is assigned to the right-hand Y axis and pitch and roll to the left;
            // temperature and pressure are split the same way below.
            tiltTimeLineChartControl =
               new LineChartControl<DateTime, float>(tiltChart
                   , new DataSeriesDefine[]
                     {
                        new DataSeriesDefine("Pitch", ChartControl.Strokes[0], "LeftYAxis")
                         , new DataSeriesDefine("Roll", ChartControl.Strokes[1], "LeftYAxis")
                         , new DataSeriesDefine("Heading", ChartControl.Strokes[2], "RightYAxis")
                     }
                   , timeSeriesRollerLabelTemplate, fifo);
            tempPresTimeLineChartControl =
                new LineChartControl<DateTime, float>(tempPreChart
                    , new DataSeriesDefine[]
                    {
                        new DataSeriesDefine("Pressure", ChartControl.Strokes[0], "LeftYAxis")
                        , new DataSeriesDefine("Temperature", ChartControl.Strokes[2], "RightYAxis")
                    }, timeSeriesRollerLabelTemplate, fifo);
            batterTimeLineChartControl = new LineChartControl<DateTime, float>(batTimeChart
                , new DataSeriesDefine[]
                    {
                        new DataSeriesDefine("Battery", ChartControl.Strokes[0])
             }, timeSeriesRollerLabelTemplate, fifo);

            accelTimeLineChartControl = new LineChartControl<DateTime, float>(accelTimeChart
               , new DataSeriesDefine[]
                   {
                        new DataSeriesDefine("X", ChartControl.Strokes[0])
                        , new DataSeriesDefine("Y", ChartControl.Strokes[1])
                        , new DataSeriesDefine("Z", ChartControl.Strokes[2])
            }, timeSeriesRollerLabelTemplate, fifo);

            magTimeLineChartControl = new LineChartControl<DateTime, float>(magTimeChart
              , new DataSeriesDefine[]
                  {
                        new DataSeriesDefine("X", ChartControl.Strokes[0])
                        , new DataSeriesDefine("Y", ChartControl.Strokes[1])
                        , new DataSeriesDefine("Z", ChartControl.Strokes[2])
            }, timeSeriesRollerLabelTemplate, fifo);

            // Altimeter distances and pressure share one chart. The quality chart below takes two
            // series, fed from the LE and AST quality values in OnNewData.
            altimeterTimeLineChartControl = new LineChartControl<DateTime, float>(altimeterTimeChart
                , new DataSeriesDefine[]
                {
                    new DataSeriesDefine("LE", ChartControl.Strokes[0])
                    ,new DataSeriesDefine("AST", ChartControl.Strokes[1])
                    ,new DataSeriesDefine("Pressure", ChartControl.Strokes[2])
                },timeSeriesRollerLabelTemplate,fifo);

            altimeterQualityTimeLineChartControl = new LineChartControl<DateTime, float>(altimeterQualityTimeChart
                , new DataSeriesDefine[]
                {
                    new DataSeriesDefine("LE", ChartControl.Strokes[0])
                    ,new DataSeriesDefine("Z", ChartControl.Strokes[1])
                },timeSeriesRollerLabelTemplate,fifo);

            // Special case for echo sounder, beam based profile is not needed
            if (onlineDataSettings.EchoSounder)
            {
                // Selects the tab at position 3 directly and hides the beam profile tabs. The
                // other branch hides the cell-range and echogram tabs instead, and also the
                // altimeter tab unless an altimeter is configured.
                tabControl_Chart.SelectedIndex = 3;
                TabProfileByCellVisible = Visibility.Collapsed;
                TabCellByTimeVisible = Visibility.Collapsed;
                TabProfileByTimeVisible = Visibility.Collapsed;
                TabAltimeterByTimeVisible = Visibility.Collapsed;
            }
            else
            {
                TabCellRangeByTimeVisible = Visibility.Collapsed;
                TabEchogramVisible = Visibility.Collapsed;

                if (!onlineDataSettings.Altimeter)
                {
                    TabAltimeterByTimeVisible = Visibility.Collapsed;
                }
            }
        }

        #region TAB VISIBILITY

        /// <summary>
        /// Tab visibility flags for binding. Init sets them once from the settings; a flag left
        /// untouched keeps the default Visible value.
        /// </summary>
        private Visibility _tabProfileByCellVisible;

        public Visibility TabProfileByCellVisible
        {
            get { return _tabProfileByCellVisible; }
            set
            {
                _tabProfileByCellVisible = value;
                OnPropertyChanged("TabProfileByCellVisible");
            }
        }

        private Visibility _tabCellByTimeVisible;
        public Visibility TabCellByTimeVisible
        {
            get
            {
                return _tabCellByTimeVisible;
            }
            set
            {
                _tabCellByTimeVisible = value;
                OnPropertyChanged("TabCellByTimeVisible");
            }
        }

        private Visibility _tabCellRangeByTimeVisible;
        public Visibility TabCellRangeByTimeVisible
        {
            get
            {
                return _tabCellRangeByTimeVisible;
            }
            set
            {
                _tabCellRangeByTimeVisible = value;
                OnPropertyChanged("TabCellRangeByTimeVisible");
            }
        }

        private Visibility _tabProfileByTimeVisible;
        public Visibility TabProfileByTimeVisible
        {
            get
            {
                return _tabProfileByTimeVisible;
            }
            set 
            {
                _tabProfileByTimeVisible = value;
                OnPropertyChanged("TabProfileByTimeVisible");
            }
        }

        private Visibility _tabSensorByTimeVisible;
        public Visibility TabSensorByTimeVisible
        {
            get
            {
                return _tabSensorByTimeVisible;
            }
            set
            {
                _tabSensorByTimeVisible = value;
                OnPropertyChanged("TabSensorByTimeVisible");
            }
        }

        private Visibility _tabAccelMagnByTimeVisible;
        public Visibility TabAccelMagnByTimeVisible
        {
            get
            {
                return _tabAccelMagnByTimeVisible;
            }
            set
            {
                _tabAccelMagnByTimeVisible = value;
                OnPropertyChanged("TabAccelMagnByTimeVisible");
            }
        }

        private Visibility _tabAltimeterByTimeVisible;
        public Visibility TabAltimeterByTimeVisible
        {
            get
            {
                return _tabAltimeterByTimeVisible;
            }
            set
            {
                _tabAltimeterByTimeVisible = value;
                OnPropertyChanged("TabAltimeterByTimeVisible");
            }
        }

        private Visibility _tabEchogramVisible;
        public Visibility TabEchogramVisible
        {
            get
            {
                return _tabEchogramVisible;
            }
            set
            {
                _tabEchogramVisible = value;
                OnPropertyChanged("TabEchogramVisible");
            }
        }


        /// <summary>
        /// Tab index set by Combo_OnCellRangeSelectionChanged to bring the cell-range tab forward.
        /// </summary>
        private int _tabControlSelected;

        public int TabControlSelected
        {
            get { return _tabControlSelected; }
            set
            {
                _tabControlSelected = value;
                OnPropertyChanged("TabControlSelected");
            }
        }

        #endregion

        /// <summary>
        /// String-keyed row used by the profile table. The getter throws for a key never set, such
        /// as Echo in a row with no echo value; RowIndexConverter absorbs that.
        /// </summary>
        public class DataGridProfileItem
        {
            public object this[string index]
            {
                get
                {
                    return _data[index];
                }
                set
                {
                    _data[index] = value;
                }
            }

            Dictionary<string, object> _data = new Dictionary<string, object>();
        }

        /// <summary>
        /// Looks up the row value for the column key passed as the converter parameter. If the
        /// value is not a row, it is returned as is. If the key is missing, the exception is
        /// swallowed and the row object itself is returned. One-way only: ConvertBack throws.
        /// </summary>
        public class RowIndexConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                DataGridProfileItem dataGridProfileItem = value as DataGridProfileItem;

                string columnName = parameter as string;

                if (dataGridProfileItem != null)
                {
                    try
                    {
                        return dataGridProfileItem[columnName];
                    }
                    catch (Exception)
                    {
                    }
                }

                // Catch exceptions by returning original value
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter,
                System.Globalization.CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Pairs the profile and sensor records from one OnNewData call.
        /// </summary>
        private class ADCPData
        {
            public ProfileData ProfileData { get; set; }
            public SensorData SensorData { get; set; }
        }

        /// <summary>
        /// Rebuilds all table rows from the newest profile, one per cell. Distance, velocity and
        /// echo are formatted to two decimals, amplitude in dB to one, and correlation as stored.
        /// Values the profile lacks are not written. The sensor view model is then updated through
        /// the dispatcher at background priority.
        /// </summary>
        private void RefreshTables(ProfileData profileData, SensorData sensorData)
        {
            lock (dataGridProfileItemsLock)
            {
                DataGridProfileItems.Clear();

                // Row i is cell i + 1. The profile getters take (beam, cell) with a 0-based beam
                // and a 1-based cell.
                for (int i = 0; i < onlineDataSettings.NCells; i++)
                {
                    DataGridProfileItem profileItem = new DataGridProfileItem();
                    profileItem[GridDataType.Cell.ToString()] = i + 1;
                    // Example: cell 3 with 2.0 m cells and 0.5 m blanking shows "6.50".
                    profileItem[GridDataType.Dist.ToString()] = $"{(i + 1) * onlineDataSettings.CellSize + onlineDataSettings.BlankingDistance:0.00}";

                    for (int j = 0; j < onlineDataSettings.NBeams; ++j)
                    {
                        var vel = profileData.GetVelocity(j, i + 1);
                        var amp = profileData.GetAmplitude(j, i + 1);
                        var cor = profileData.GetCorrelation(j, i + 1);

                        if (vel != null)
                        {
                            profileItem[GridDataType.Vel.ToString() + (j + 1).ToString()] = $"{vel.Value:0.00}";
                        }
                        if (amp != null)
                        {
                            profileItem[GridDataType.Amp.ToString() + (j + 1).ToString()] = $"{RawDataConverter.RawAmpToDb(amp.Value):0.0}";
                        }
                        if (cor != null)
                        {
                            profileItem[GridDataType.Corr.ToString() + (j + 1).ToString()] = cor.Value.ToString();
                        }
                    }

                    var echo = profileData.GetEcho(i + 1);
                    if (echo != null)
                    {
                        profileItem[GridDataType.Echo.ToString()] = $"{echo.Value:0.00}";
                    }


                    DataGridProfileItems.Add(profileItem);
                }
            }

            // Queued rather than run now. The lambda reads echoSounderAmpSum, firstCell and
            // lastCell when it executes, and OnNewData sets them after calling this method.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                sensorDataViewModel.PopulateFrom(sensorData);
                sensorDataViewModel.PopulateFrom(profileData);

                // Stays null until an echo-sounder sample has been summed, so the range sum is
                // only passed on in echo-sounder mode.
                if (echoSounderAmpSum != null)
                {
                    sensorDataViewModel.PopulateFrom(echoSounderAmpSum, firstCell+1, lastCell+1);
                }

            }), DispatcherPriority.Background);
        }

        #region Set shared range across charts
        /// <summary>
        /// Time range exposed for binding. The setter ignores a range equal to the current one and
        /// any range narrower than one second.
        /// </summary>
        IRange _sharedXVisibleRange = new DateRange();
        public IRange SharedXVisibleRange
        {
            get
            {
                return _sharedXVisibleRange;
            }
            set
            {
                // The span is computed before the equality test. Ranges under one second are
                // dropped, for example when both ends are the same instant.
                TimeSpan range = value.Diff.ToTimeSpan();
                if (_sharedXVisibleRange.Equals(value) || range < TimeSpan.FromSeconds(1))
                {
                    return;
                }

                _sharedXVisibleRange = value;
                OnPropertyChanged("SharedXVisibleRange");
            }
        }

        /// <summary>
        /// Distance range exposed for binding; Init sets it to the profile distance range. Setting
        /// an equal range raises no notification.
        /// </summary>
        IRange _sharedDistanceVisibleRange = new DateRange();
        public IRange SharedDistanceVisibleRange
        {
            get
            {
                return _sharedDistanceVisibleRange;
            }
            set
            {
                if (_sharedDistanceVisibleRange.Equals(value))
                {
                    return;
                }

                _sharedDistanceVisibleRange = value;
                OnPropertyChanged("SharedDistanceVisibleRange");
            }
        }
        #endregion

        /// <summary>
        /// Zoom and pan flags for binding; each raises a change notification only when its value
        /// actually changes.
        /// </summary>
        private bool zoomEnabled;
        public bool ZoomEnabled
        {
            get
            {
                return zoomEnabled;
            }

            set
            {
                if (zoomEnabled == value)
                {
                    return;
                }

                zoomEnabled = value;
                OnPropertyChanged("ZoomEnabled");
            }
        }

        private bool panEnabled;
        public bool PanEnabled
        {
            get
            {
                return panEnabled;
            }

            set
            {
                if (panEnabled == value)
                {
                    return;
                }

                panEnabled = value;
                OnPropertyChanged("PanEnabled");
            }
        }

        /// <summary>
        /// Timestamp of the profile last written to the table.
        /// </summary>
        private DateTime lastTableRefreshTime = DateTime.MinValue;
     
        /// <summary>
        /// Held by OnNewData and by the handlers that rebuild charts from dataSourceCache, so a
        /// rebuild never interleaves with a new sample.
        /// </summary>
        private object refreshLock = new object();
        private HeatmapDataProvider heatmapDataProvider;

        /// <summary>
        /// Last cell-range sum in dB, narrowed to float and shown through the sensor view model.
        /// </summary>
        private float? echoSounderAmpSum = null;

        /// <summary>
        /// When on, OnNewData scrolls the time window. Turning it back on realigns the window to
        /// end where it last ended.
        /// </summary>
        private bool autoTimeshiftEnabled = true;
        public bool AutoTimeshiftEnabled
        {
            get => autoTimeshiftEnabled;
            set
            {
                if (autoTimeshiftEnabled == value)
                {
                    return;
                }

                autoTimeshiftEnabled = value;
                OnPropertyChanged("AutoTimeshiftEnabled");

                if (autoTimeshiftEnabled)
                {
                    ResetTimeXRange();
                }
            }
        }

        /// <summary>
        /// Entry point for each live sample; requires Init. Under refreshLock it validates the
        /// sample, adds it to the cache, and updates the heatmap provider and time window. It then
        /// refreshes the table and every chart. Each chart is wrapped in SuspendUpdates so it
        /// redraws once after all its series change.
        /// </summary>
        public void OnNewData(ProfileData profileData, SensorData sensorData)
        {
            lock (refreshLock) 
            { 
                // reject the profile data with different beam numbers.
                if (profileData.NBeams != onlineDataSettings.NBeams)
                {
                    return;
                }

                // Reject the out of order timestamps
                var lastData = dataSourceCache.LastOrDefault();
                if (lastData != null)
                {
                    // Equal timestamps pass; only a strictly older profile or sensor time is
                    // dropped, so the cache stays in non-decreasing time order.
                    if (profileData.Timestamp < lastData.ProfileData.Timestamp || sensorData.Timestamp < lastData.SensorData.Timestamp)
                    {
                        return;
                    }
                }

                var adcpData = new ADCPData()
                {
                    ProfileData = profileData,
                    SensorData = sensorData
                };

                dataSourceCache.Add(adcpData);

                // The provider holds matrices for one beam. If the selected beam differs from the
                // one it was built for, it is rebuilt from the whole cache, which already holds
                // this sample. Otherwise only this sample is appended. Example: the first sample
                // finds both at beam 0 and is appended.
                if (heatmapDataProvider.BeamIndex != beamSelectedIndex)
                {
                    heatmapDataProvider.Init(dataSourceCache, beamSelectedIndex);
                }
                else
                {
                    heatmapDataProvider.Append(adcpData);
                }

                // The first cached sample opens the time window.
                if (dataSourceCache.Count == 1)
                {
                    InitTimeXRange(profileData.Timestamp);
                }

                // Trims the oldest entries so at most fifo samples remain; the provider also caps
                // itself at fifo.
                if (dataSourceCache.Count > fifo)
                {
                    dataSourceCache.RemoveRange(0, dataSourceCache.Count - fifo);
                }

                // Echo-sounder mode scrolls continuously with the newest sample at the right edge;
                // other modes page forward by a fraction of the window.
                if (autoTimeshiftEnabled)
                {
                    if (onlineDataSettings.EchoSounder)
                    {
                        ShiftTimeLastSample(profileData.Timestamp);
                    }
                    else
                    {
                        ShiftTimeXIfNeeded(profileData.Timestamp);
                    }
                }
                
                RefreshTables(profileData, sensorData);
                lastTableRefreshTime = profileData.Timestamp;

                // Vel & Amp & Cor value for Cell
                using (velCellChart.SuspendUpdates())
                using (ampCellChart.SuspendUpdates())
                using (corCellChart.SuspendUpdates())
                {
                    // Use the last values for profile
                    velCellBeamBasedChartControl.ClearData();
                    ampCellBeamBasedChartControl.ClearData();
                    corCellBeamBasedChartControl.ClearData();
                
                    for (int i = 0; i < onlineDataSettings.NBeams; i++)
                    {
                        for (int j = 0; j < onlineDataSettings.NCells; j++)
                        {
                            // The profile charts are cleared and refilled each time, so they show
                            // only this sample. x is the cell distance; for example, cell 1 sits
                            // at CellSize + BlankingDistance.
                            float distance = (j + 1) * onlineDataSettings.CellSize + onlineDataSettings.BlankingDistance;

                            var vel = profileData.GetVelocity(i, j + 1);
                            var amp = profileData.GetAmplitude(i, j + 1);
                            var cor = profileData.GetCorrelation(i, j + 1);

                            if (vel != null)
                            {
                                velCellBeamBasedChartControl.AppendData(i,
                                    distance, 
                                    vel.Value);
                            }
                            if (amp != null)
                            {
                                ampCellBeamBasedChartControl.AppendData(i,
                                    distance, 
                                    RawDataConverter.RawAmpToDb(amp.Value));
                            }
                            if (cor != null)
                            {
                                corCellBeamBasedChartControl.AppendData(i,
                                    distance, 
                                    cor.Value);
                            }
                        }
                    }
                }
                
                // Echo cell value for profile
                using (echoCellChart.SuspendUpdates())
                {
                    echoCellBeamBasedChartControl.ClearData();

                    for (int i = 0; i < onlineDataSettings.NBeams; i++)
                    {
                        for (int j = 0; j < onlineDataSettings.NCells; j++)
                        {
                            float distance = (j + 1) * onlineDataSettings.CellSize + onlineDataSettings.BlankingDistance;
                            
                            // The echo value depends only on the cell, so each beam series
                            // receives the same echo profile.
                            var echo = profileData.GetEcho(j + 1);
                            if (echo != null)
                            {
                                echoCellBeamBasedChartControl.AppendData(i,
                                    distance,
                                   echo.Value);
                            }
                        }
                    }
                }
                
                // Velocity & Amp & Cor data series
                using (velTimeChart.SuspendUpdates())
                using (ampTimeChart.SuspendUpdates())
                using (corTimeChart.SuspendUpdates())
                {
                    // The time charts keep their history and gain one point per beam for the
                    // selected cell.
                    for (int i = 0; i < onlineDataSettings.NBeams; i ++)
                    {
                        var vel = profileData.GetVelocity(i, cellSelectedIndex + 1);
                        var amp = profileData.GetAmplitude(i, cellSelectedIndex + 1);
                        var cor = profileData.GetCorrelation(i, cellSelectedIndex + 1);

                        if (vel != null)
                        {
                            velTimeBeamBasedChartControl.AppendData(i, profileData.Timestamp, vel.Value);
                        }

                        if (amp != null)
                        {
                            ampTimeBeamBasedChartControl.AppendData(i, profileData.Timestamp, RawDataConverter.RawAmpToDb(amp.Value));
                        }

                        if (cor != null)
                        {
                            corTimeBeamBasedChartControl.AppendData(i, profileData.Timestamp, cor.Value);
                        }
                    }
                }

                // Echo-sounder mode draws the echogram and the cell-range sum; other modes redraw
                // the three beam heatmaps.
                if (onlineDataSettings.EchoSounder)
                {
                    RefreshEchoHeatmap();

                    using (ampCellRangeTimeChart.SuspendUpdates())
                    {
                        double sum = SumOfCellRangeAmp(profileData);
                        echoSounderAmpSum = (float)sum;

                        // Appended as series 0, the only series of this chart that this method
                        // feeds.
                        ampCellRangeTimeBasedChartControl.AppendData(0, profileData.Timestamp, sum);
                    }
                }
                else
                {
                    RefreshHeatmap();
                }

                using (tiltChart.SuspendUpdates())
                using (tempPreChart.SuspendUpdates())
                using (batTimeChart.SuspendUpdates())
                using (accelTimeChart.SuspendUpdates())
                using (magTimeChart.SuspendUpdates())
                {
                    // Missing pitch, roll, heading, pressure, temperature or battery readings are
                    // plotted as NaN, so each series still gets a point at this timestamp.
                    tiltTimeLineChartControl.AppendData(sensorData.Timestamp, new float[]
                        {
                            sensorData.Pitch ?? float.NaN
                            ,sensorData.Roll ?? float.NaN
                            ,sensorData.Heading ?? float.NaN
                        });

                    tempPresTimeLineChartControl.AppendData(sensorData.Timestamp, new float[]
                        {
                            sensorData.Pressure ?? float.NaN
                            ,sensorData.Temperature ?? float.NaN
                        });

                    batterTimeLineChartControl.AppendData(sensorData.Timestamp, new float[]
                    {
                        sensorData.Battery ?? float.NaN
                    });

                    // Accelerometer and magnetometer points are skipped when the vector is absent.
                    // Otherwise its first three elements are plotted as X, Y and Z.
                    if (sensorData.Acceleration != null)
                    {
                        accelTimeLineChartControl.AppendData(sensorData.Timestamp, new float[]
                        {
                            sensorData.Acceleration[0],
                            sensorData.Acceleration[1],
                            sensorData.Acceleration[2],
                        });
                    }

                    if (sensorData.MagneticFlux != null)
                    {
                        magTimeLineChartControl.AppendData(sensorData.Timestamp, new float[]
                        {
                            sensorData.MagneticFlux[0],
                            sensorData.MagneticFlux[1],
                            sensorData.MagneticFlux[2],
                        });
                    }
                }

                using (altimeterTimeChart.SuspendUpdates())
                using (altimeterQualityTimeChart.SuspendUpdates())
                {
                    // Altimeter points are added only when the LE distance (or LE quality) is
                    // present. A missing AST distance or pressure becomes NaN, and quality values
                    // are scaled by 0.001 before plotting.
                    if (profileData.AltimeterDistanceLE != null) altimeterTimeLineChartControl.AppendData(profileData.Timestamp, new float[] { profileData.AltimeterDistanceLE ?? float.NaN, profileData.AltimeterDistanceAST ?? float.NaN, profileData.AltimeterPressure ?? float.NaN });
                    if (profileData.AltimeterQualityLE != null) altimeterQualityTimeLineChartControl.AppendData(profileData.Timestamp, new float[] { 0.001f * (float)profileData.AltimeterQualityLE, 0.001f * (float)profileData.AltimeterQualityAST });

                }
            }
        }

        /// <summary>
        /// Replaces the three heatmap series with new ones wrapping the provider's current
        /// matrices, laid out [cell, sample]. The x mapper returns the sample time and the y mapper
        /// the cell distance. For the index one past the end, they return the last time plus 1 ms
        /// and the last distance plus one cell size, which gives the final column and row an outer
        /// edge.
        /// </summary>
        private void RefreshHeatmap()
        {
            using (velHeatMapChartSurface.SuspendUpdates())
            using (ampHeatMapChartSurface.SuspendUpdates())
            using (corrHeatMapChartSurface.SuspendUpdates())
            {
                float[,] velocityData = heatmapDataProvider.VelData;
                DateTime[] timeSeries = heatmapDataProvider.DateTimes;
                float[,] corrData = heatmapDataProvider.CorData;
                float[,] ampData = heatmapDataProvider.AmpData;
                float[] pos = heatmapDataProvider.Positions;
                
                velHeatmapRenderableSeries.DataSeries = new NonUniformHeatmapDataSeries<DateTime, float, float>(velocityData
                    , (ix) => ix < timeSeries.Length ? timeSeries[ix] : timeSeries[timeSeries.Length - 1] + TimeSpan.FromMilliseconds(1)
                    , (iy) => iy < pos.Length ? pos[iy] : pos[pos.Length - 1] + onlineDataSettings.CellSize)
                { SeriesName = "Velocity" };

                ampHeatmapRenderableSeries.DataSeries = new NonUniformHeatmapDataSeries<DateTime, float, float>(ampData
                    , (ix) => ix < timeSeries.Length ? timeSeries[ix] : timeSeries[timeSeries.Length - 1] + TimeSpan.FromMilliseconds(1)
                    , (iy) => iy < pos.Length ? pos[iy] : pos[pos.Length - 1] + onlineDataSettings.CellSize)
                { SeriesName = "Amplitude" };
                
                corrHeatmapRenderableSeries.DataSeries = new NonUniformHeatmapDataSeries<DateTime, float, float>(corrData
                    , (ix) => ix < timeSeries.Length ? timeSeries[ix] : timeSeries[timeSeries.Length - 1] + TimeSpan.FromMilliseconds(1)
                    , (iy) => iy < pos.Length ? pos[iy] : pos[pos.Length - 1] + onlineDataSettings.CellSize)
                { SeriesName = "Correlation" };
            }
        }

        /// <summary>
        /// Same scheme as RefreshHeatmap, applied to the echogram. It uses the amplitude matrix,
        /// which holds echo values wherever the profile supplied them.
        /// </summary>
        private void RefreshEchoHeatmap()
        {
            using (echoHeatMapChartSurface.SuspendUpdates())
            {
                float[,] ampData = heatmapDataProvider.AmpData;
                DateTime[] timeSeries = heatmapDataProvider.DateTimes;
                float[] pos = heatmapDataProvider.Positions;

                echoHeatmapRenderableSeries.DataSeries = new NonUniformHeatmapDataSeries<DateTime, float, float>(ampData
                    , (ix) => ix < timeSeries.Length ? timeSeries[ix] : timeSeries[timeSeries.Length - 1] + TimeSpan.FromMilliseconds(1)
                    , (iy) => iy < pos.Length ? pos[iy] : pos[pos.Length - 1] + onlineDataSettings.CellSize)
                { SeriesName = "Echo" };
            }
        }

        #region Heatmap DATA PROVIDER
        /// <summary>
        /// Keeps velocity, amplitude and correlation matrices for one beam over the last fifo
        /// samples, plus their timestamps and cell distances. Matrices are laid out [cell, sample].
        /// Each update allocates new arrays rather than writing into the old ones, so series
        /// already built from earlier arrays are left unchanged.
        /// </summary>
        private class HeatmapDataProvider
        {
            private OnlineDataSettings onlineDataSettings;
            private int fifo;

            /// <summary>
            /// Empty until the first Init or Append.
            /// </summary>
            private float[,] velData = new float[0, 0];
            private float[,] ampData = new float[0, 0];
            private float[,] corrData = new float[0, 0];

            /// <summary>
            /// Cell distances computed once from the settings, using the same formula as the table
            /// and profile charts.
            /// </summary>
            private readonly float[] pos;

            private DateTime[] timeSeries = new DateTime[0];

            /// <summary>
            /// Beam the matrices were built for; 0 until Init sets another.
            /// </summary>
            private int beam;

            public HeatmapDataProvider(OnlineDataSettings onlineDataSettings, int fifo)
            {
                this.fifo = fifo;
                this.onlineDataSettings = onlineDataSettings;
                
                pos = new float[onlineDataSettings.NCells];
                for (int i = 0; i < onlineDataSettings.NCells; ++i)
                {
                    pos[i] = (i + 1) * onlineDataSettings.CellSize + onlineDataSettings.BlankingDistance;
                }
            }

            public int BeamIndex
            {
                get
                {
                    return beam;
                }
            }

            /// <summary>
            /// Rebuilds every matrix for the given beam from the newest fifo entries of dataList.
            /// Cells without a value stay 0. Where a profile has an echo value, it overwrites the
            /// amplitude in ampData; the echogram reads echo data from there.
            /// </summary>
            public void Init(List<ADCPData> dataList, int beam)
            {
                int cnt = dataList.Count;
                
                // Example: 1001 cached samples with fifo 1000 keep entries 1 to 1000, so cnt never
                // exceeds fifo.
                if (cnt > fifo)
                {
                    cnt = fifo;
                    dataList = dataList.GetRange(dataList.Count - fifo, fifo);
                }

                this.beam = beam;

                velData = new float[onlineDataSettings.NCells, cnt];
                ampData = new float[onlineDataSettings.NCells, cnt];
                corrData = new float[onlineDataSettings.NCells, cnt];

                timeSeries = new DateTime[cnt];

                for (int i = 0; i < cnt; ++i)
                {
                    var profileData = dataList[i].ProfileData;
                    timeSeries[i] = profileData.Timestamp;

                    for (int j = 0; j < onlineDataSettings.NCells; ++j)
                    {
                        var vel = profileData.GetVelocity(beam, j + 1);
                        var amp = profileData.GetAmplitude(beam, j + 1);
                        var cor = profileData.GetCorrelation(beam, j + 1);

                        var echo = profileData.GetEcho(j + 1);

                        if (vel != null)
                        {
                            velData[j, i] = vel.Value;
                        }

                        if (amp != null)
                        {
                            ampData[j, i] = (float)RawDataConverter.RawAmpToDb(amp.Value);
                        }

                        if (cor != null)
                        {
                            corrData[j, i] = cor.Value;
                        }

                        if (echo != null)
                        {
                            ampData[j, i] = echo.Value;
                        }
                    }
                }
            }

            /// <summary>
            /// Adds one sample at the end and drops the oldest once fifo columns exist. With fifo
            /// 1000 and 999 columns: delta is 1, cnt 1000 and startIndex 0, so old columns 0 to 998
            /// are copied and the new sample becomes column 999. With 1000 columns: delta is 0 and
            /// startIndex 1, so columns 1 to 999 shift to 0 to 998 and the new sample again lands
            /// at 999. An empty provider yields a single column.
            /// </summary>
            public void Append(ADCPData adcpData)
            {
                int originalLen = timeSeries.Length;
                int delta = fifo - originalLen;

                int cnt = originalLen + 1;
                int startIndex = 0;

                if (delta <= 0)
                {
                    startIndex = Math.Abs(delta) + 1;
                    cnt = fifo;
                }

                float[,] velocityData = new float[onlineDataSettings.NCells, cnt];
                float[,] ampData = new float[onlineDataSettings.NCells, cnt];
                float[,] corrData = new float[onlineDataSettings.NCells, cnt];
                DateTime[] refreshedTimeSeries = new DateTime[cnt];

                for (int i = 0; i < cnt; i++)
                {
                    int originalIndex = i + startIndex;
                    // Every column except the last comes from the old arrays; the last, whose
                    // source index reaches originalLen, is filled from the new sample.
                    bool fromCache = originalIndex < originalLen;

                    if (fromCache)
                    {
                        refreshedTimeSeries[i] = timeSeries[i+startIndex];
                    }
                    else
                    {
                        refreshedTimeSeries[i] = adcpData.ProfileData.Timestamp;
                    }

                    for (int j = 0; j < onlineDataSettings.NCells; j++)
                    {
                        if (fromCache)
                        {
                            velocityData[j, i] = this.velData[j, originalIndex];
                            ampData[j, i] = this.ampData[j, originalIndex];
                            corrData[j, i] = this.corrData[j, originalIndex];
                        }
                        else
                        {
                            var vel = adcpData.ProfileData.GetVelocity(beam, j + 1);
                            var amp = adcpData.ProfileData.GetAmplitude(beam, j + 1);
                            var cor = adcpData.ProfileData.GetCorrelation(beam, j + 1);

                            var echo = adcpData.ProfileData.GetEcho(j + 1);

                            if (vel != null)
                            {
                                velocityData[j, i] = vel.Value;
                            }
                            if (amp != null)
                            {
                                ampData[j, i] = (float)RawDataConverter.RawAmpToDb(amp.Value);
                            }
                            if (cor != null)
                            {
                                corrData[j, i] = cor.Value;
                            }

                            // As in Init, an echo value replaces the amplitude for that cell.
                            if (echo != null)
                            {
                                ampData[j, i] = echo.Value;
                            }
                        }
                    }
                }

                // The fields are swapped only after the new arrays are complete.
                this.velData = velocityData;
                this.ampData = ampData;
                this.corrData = corrData;
                this.timeSeries = refreshedTimeSeries;
            }

            public float[] Positions => pos;
            public DateTime[] DateTimes => timeSeries;
            public float[,] AmpData => this.ampData;
            public float[,] VelData => this.velData;
            public float[,] CorData => this.corrData;
        }
        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when there is a subscriber.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        /// <summary>
        /// Replays the whole cache into the cell-by-time charts for the newly selected cell,
        /// replacing their history. The null check covers the event firing before the named chart
        /// exists. For each sample, the echo value is appended to the amplitude series after that
        /// sample's raw amplitude.
        /// </summary>
        private void Combo_OnCellSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (velTimeChart == null)
            {
                return;
            }
            // Same lock as OnNewData, so a new sample cannot be appended partway through the
            // replay.
            lock (refreshLock)
            {
                using (velTimeChart.SuspendUpdates())
                using (ampTimeChart.SuspendUpdates())
                using (corTimeChart.SuspendUpdates())
                {
                    velTimeBeamBasedChartControl.ClearData();
                    ampTimeBeamBasedChartControl.ClearData();
                    corTimeBeamBasedChartControl.ClearData();

                    foreach (var data in dataSourceCache)
                    {
                        for (int i = 0; i < onlineDataSettings.NBeams; i++)
                        {
                            var vel = data.ProfileData.GetVelocity(i, cellSelectedIndex + 1);
                            var amp = data.ProfileData.GetAmplitude(i, cellSelectedIndex + 1);
                            var cor = data.ProfileData.GetCorrelation(i, cellSelectedIndex + 1);

                            var echo = data.ProfileData.GetEcho(cellSelectedIndex + 1);

                            if (vel != null)
                            {
                                velTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, vel.Value);
                            }
                            if (amp != null)
                            {
                                ampTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, RawDataConverter.RawAmpToDb(amp.Value));
                            }
                            if (cor != null)
                            {
                                corTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, cor.Value);
                            }
                            if (echo != null)
                            {
                                ampTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, echo.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Brings forward the first tab whose header contains "cell range" (case-insensitive), via
        /// TabControlSelected. It then replays the cache into the cell-by-time charts for the
        /// selected single cell, as Combo_OnCellSelectionChanged does. SumOfCellRangeAmp reads the
        /// new range on later samples; points already in the cell-range chart keep their earlier
        /// sums.
        /// </summary>
        private void Combo_OnCellRangeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (velTimeChart == null)
            {
                return;
            }

            int tabIndex = 0;
            foreach (var item in tabControl_Chart.Items.OfType<TabItem>().ToList())
            {
                if (item.Header.ToString().ToLower().Contains("cell range"))
                {
                    TabControlSelected = tabIndex;
                    break;
                }
                tabIndex++;
            }

            lock (refreshLock)
            {
                using (velTimeChart.SuspendUpdates())
                using (ampTimeChart.SuspendUpdates())
                using (corTimeChart.SuspendUpdates())
                {
                    velTimeBeamBasedChartControl.ClearData();
                    ampTimeBeamBasedChartControl.ClearData();
                    corTimeBeamBasedChartControl.ClearData();

                    foreach (var data in dataSourceCache)
                    {
                        for (int i = 0; i < onlineDataSettings.NBeams; i++)
                        {
                            var vel = data.ProfileData.GetVelocity(i, cellSelectedIndex + 1);
                            var amp = data.ProfileData.GetAmplitude(i, cellSelectedIndex + 1);
                            var cor = data.ProfileData.GetCorrelation(i, cellSelectedIndex + 1);

                            var echo = data.ProfileData.GetEcho(cellSelectedIndex + 1);

                            if (vel != null)
                            {
                                velTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, vel.Value);
                            }
                            if (amp != null)
                            {
                                ampTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, RawDataConverter.RawAmpToDb(amp.Value));
                            }
                            if (cor != null)
                            {
                                corTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, cor.Value);
                            }
                            if (echo != null)
                            {
                                ampTimeBeamBasedChartControl.AppendData(i, data.ProfileData.Timestamp, echo.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the three heatmaps from the provider's current matrices when the cache is not
        /// empty. The provider is rebuilt for the new beam in OnNewData, where its beam is compared
        /// with the selection.
        /// </summary>
        private void Selector_OnBeamSelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
            lock (refreshLock)
            {
                if (dataSourceCache.Count == 0)
                {
                    return;
                }
                
                RefreshHeatmap();
            }
        }

        #region Time range selection
        /// <summary>
        /// Changes the window width while keeping its start. windowTimeSpan already holds the new
        /// span when the position ratio is computed, so the start is reproduced. Example: start at
        /// t=0 s, newest sample at t=180 s and a new span of 60 s give a ratio of 180/60 = 3, so
        /// the start is 180 - 60*3 = 0 s and the end 60 s. With no start yet, the ratio is 0 and
        /// the window opens at the newest sample. Without cached data, only the span is stored.
        /// </summary>
        private void ChangeTimeScale(TimeSpan timespan)
        {
            windowTimeSpan = timespan;

            if (dataSourceCache.Count == 0)
            {
                return;
            }

            DateTime lastTime = dataSourceCache.Last().ProfileData.Timestamp;
            double relativeTimeRangePosition = ((lastTime - windowTimeStart) ?? TimeSpan.Zero).TotalSeconds / windowTimeSpan.TotalSeconds;
            
            windowTimeSpan = timespan;
            windowTimeStart = lastTime.AddSeconds(-1 * windowTimeSpan.TotalSeconds * relativeTimeRangePosition);
            windowTimeEnd = windowTimeStart.Value.Add(windowTimeSpan);
            SharedXVisibleRange = new DateRange(windowTimeStart.Value, windowTimeEnd.Value);
        }

        /// <summary>
        /// Report whether the current span equals each menu option.
        /// </summary>
        public bool TimeScale1Min => windowTimeSpan == TimeSpan.FromMinutes(1);
        public bool TimeScale5Min => windowTimeSpan == TimeSpan.FromMinutes(5);
        public bool TimeScale30Min => windowTimeSpan == TimeSpan.FromMinutes(30);
        public bool TimeScale1Hour => windowTimeSpan == TimeSpan.FromHours(1);

        private void MenuItem_TimeScaleSelection_1min_OnChecked(object sender, RoutedEventArgs e)
        {
            ChangeTimeScale(TimeSpan.FromMinutes(1));
        }

        private void MenuItem_TimeScaleSelection_5min_OnChecked(object sender, RoutedEventArgs e)
        {
            ChangeTimeScale(TimeSpan.FromMinutes(5));
        }

        private void MenuItem_TimeScaleSelection_30min_OnChecked(object sender, RoutedEventArgs e)
        {
            ChangeTimeScale(TimeSpan.FromMinutes(30));
        }

        private void MenuItem_TimeScaleSelection_1hour_OnChecked(object sender, RoutedEventArgs e)
        {
            ChangeTimeScale(TimeSpan.FromHours(1));
        }

        #endregion

        #region Charts visibility
        /// <summary>
        /// Links a checkable menu item to the chart it shows and to the grid whose rows hold that
        /// tab's charts.
        /// </summary>
        public class MenuItem_Chart
        {
            public Grid Container;
            public MenuItem Item;
            public SciChartSurface Chart;

            public MenuItem_Chart(MenuItem item, SciChartSurface chart, Grid chartContainer)
            {
                this.Item = item;
                this.Chart = chart;
                this.Container = chartContainer;
            }
        }

        /// <summary>
        /// Per tab, the ordered chart entries. List position j is also the grid row index that
        /// ReorganizeCharts resizes.
        /// </summary>
        Dictionary<TabItem, List<MenuItem_Chart>> contextMenuItemLookup = new Dictionary<TabItem, List<MenuItem_Chart>>();

        /// <summary>
        /// Creates checkable menu items for each chart tab, all starting checked, and wires both
        /// Checked and Unchecked to ReorganizeCharts for that tab's list. Runs from the constructor
        /// after InitializeComponent, since it stores the named charts and grids.
        /// </summary>
        private void BuildContextMenuItem()
        {
            // Time chart
            {
                RoutedEventHandler reorganize = (d, e) =>
                {
                    ReorganizeCharts(contextMenuItemLookup[cellTimeTab]);
                };
                MenuItem item1 = new MenuItem { Header = "Velocity", IsCheckable = true, IsChecked = true };
                item1.Checked += reorganize;
                item1.Unchecked += reorganize;

                MenuItem item2 = new MenuItem { IsCheckable = true, Header = "Amplitude", IsChecked = true };
                item2.Checked += reorganize;
                item2.Unchecked += reorganize;

                MenuItem item3 = new MenuItem { IsCheckable = true, Header = "Correlation", IsChecked = true };
                item3.Checked += reorganize;
                item3.Unchecked += reorganize;

                contextMenuItemLookup.Add(cellTimeTab, new List<MenuItem_Chart>() {
                    new MenuItem_Chart(item1, velTimeChart, celltimeGrid)
                    , new MenuItem_Chart(item2, ampTimeChart, celltimeGrid)
                    , new MenuItem_Chart(item3, corTimeChart, celltimeGrid)
                });
            }

            // Profile Time
            {
                RoutedEventHandler reorganize = (d, e) =>
                {
                    ReorganizeCharts(contextMenuItemLookup[tabItem_ProfileTime]);
                };
                MenuItem item1 = new MenuItem { Header = "Velocity", IsCheckable = true, IsChecked = true };
                item1.Checked += reorganize;
                item1.Unchecked += reorganize;

                MenuItem item2 = new MenuItem { Header = "Amplitude", IsCheckable = true, IsChecked = true };
                item2.Checked += reorganize;
                item2.Unchecked += reorganize;

                MenuItem item3 = new MenuItem { Header = "Correlation", IsCheckable = true, IsChecked = true };
                item3.Checked += reorganize;
                item3.Unchecked += reorganize;

                contextMenuItemLookup.Add(tabItem_ProfileTime, new List<MenuItem_Chart>() {
                    new MenuItem_Chart( item1, velHeatMapChartSurface, tabItem_ProfileTime.Content as Grid)
                    , new MenuItem_Chart(item2, ampHeatMapChartSurface, tabItem_ProfileTime.Content as Grid)
                    , new MenuItem_Chart(item3, corrHeatMapChartSurface, tabItem_ProfileTime.Content as Grid)
                });
            }

            // Sensor Time
            {
                RoutedEventHandler reorganize = (d, e) =>
                {
                    ReorganizeCharts(contextMenuItemLookup[tabItem_SensorsTime]);
                };

                MenuItem item1 = new MenuItem { Header = "Tilt", IsCheckable = true, IsChecked = true };
                item1.Checked += reorganize;
                item1.Unchecked += reorganize;

                MenuItem item2 = new MenuItem { Header = "Pressure\\Temperature", IsCheckable = true, IsChecked = true };
                item2.Checked += reorganize;
                item2.Unchecked += reorganize;

                MenuItem item3 = new MenuItem { Header = "Battery", IsCheckable = true, IsChecked = true };
                item3.Checked += reorganize;
                item3.Unchecked += reorganize;
                contextMenuItemLookup.Add(tabItem_SensorsTime, new List<MenuItem_Chart>() {
                    new MenuItem_Chart(item1, tiltChart, tabItem_SensorsTime.Content as Grid)
                    , new MenuItem_Chart(item2, tempPreChart, tabItem_SensorsTime.Content as Grid)
                    , new MenuItem_Chart(item3, batTimeChart, tabItem_SensorsTime.Content as Grid)
                });
            }

            // Accel & Mag Time
            {
                RoutedEventHandler reorganize = (d, e) =>
                {
                    ReorganizeCharts(contextMenuItemLookup[tabItem_MagAccTime]);
                };

                MenuItem item1 = new MenuItem { Header = "Accelerometer", IsCheckable = true, IsChecked = true };
                item1.Checked += reorganize;
                item1.Unchecked += reorganize;

                MenuItem item2 = new MenuItem { Header = "Magnetometer", IsCheckable = true, IsChecked = true };
                item2.Checked += reorganize;
                item2.Unchecked += reorganize;
                contextMenuItemLookup.Add(tabItem_MagAccTime, new List<MenuItem_Chart>() {
                    new MenuItem_Chart(item1, accelTimeChart, tabItem_MagAccTime.Content as Grid)
                    , new MenuItem_Chart(item2, magTimeChart, tabItem_MagAccTime.Content as Grid)
                });
            }

            // Altimeter Time
            {
                RoutedEventHandler reorganize = (d, e) =>
                {
                    ReorganizeCharts(contextMenuItemLookup[tabItem_AltimeterTime]);
                };

                MenuItem item1 = new MenuItem { Header = "Altimeter", IsCheckable = true, IsChecked = true };
                item1.Checked += reorganize;
                item1.Unchecked += reorganize;

                MenuItem item2 = new MenuItem { Header = "Altimeter Quality", IsCheckable = true, IsChecked = true };
                item2.Checked += reorganize;
                item2.Unchecked += reorganize;

                contextMenuItemLookup.Add(tabItem_AltimeterTime, new List<MenuItem_Chart>() {
                    new MenuItem_Chart(item1,
                    altimeterTimeChart, tabItem_AltimeterTime.Content as Grid)
                    , new MenuItem_Chart(item2,
                    
                    altimeterQualityTimeChart, tabItem_AltimeterTime.Content as Grid)
                });
            }
        }

        /// <summary>
        /// Collapses the grid row of each unchecked chart to zero height and gives each checked
        /// chart an equal star share. X-axis labels are turned off everywhere, then drawn only on
        /// the last checked chart, so stacked charts show a single time axis. Expects entry j to
        /// sit in grid row j and each chart's X axis to be a DateTimeAxis.
        /// </summary>
        private void ReorganizeCharts(List<MenuItem_Chart> chartContainer)
        {
            int selectedIndex = -1;
            for (var j = 0; j < chartContainer.Count; j++)
            {
                ((chartContainer[j].Chart.XAxis as DateTimeAxis) as AxisCore).DrawLabels = false;

                var container = chartContainer[j];

                if (container.Item.IsChecked)
                {
                    selectedIndex = j;
                    container.Container.RowDefinitions[j].Height = new GridLength(1, GridUnitType.Star);
                }
                else
                {
                    container.Container.RowDefinitions[j].Height = new GridLength(0);
                }
            }

            if (selectedIndex != -1)
            {
                ((chartContainer[selectedIndex].Chart.XAxis as DateTimeAxis) as AxisCore).DrawLabels = true;
            }
        }

        /// <summary>
        /// Refills the last item of the TimeChartContextMenu resource with the chart toggles for
        /// the selected tab; tabs without an entry in contextMenuItemLookup leave it empty.
        /// Clearing first matters because the same MenuItem objects are re-added on every switch,
        /// and a WPF element can belong to only one parent.
        /// </summary>
        private void TabControl_ChartTabChanged_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ContextMenu context = tabControl_Chart.FindResource("TimeChartContextMenu") as ContextMenu;
            var menu = context.Items[context.Items.Count - 1] as MenuItem;
            menu.Items.Clear();

            if (cellTimeTab.IsSelected)
            {
                foreach (var item in contextMenuItemLookup[cellTimeTab])
                {
                    menu.Items.Add(item.Item);
                }
            }
            else if (tabItem_ProfileTime.IsSelected)
            {
                foreach (var item in contextMenuItemLookup[tabItem_ProfileTime])
                {
                    menu.Items.Add(item.Item);
                }
            }
            else if (tabItem_SensorsTime.IsSelected)
            {
                foreach (var item in contextMenuItemLookup[tabItem_SensorsTime])
                {
                    menu.Items.Add(item.Item);
                }
            }
            else if (tabItem_MagAccTime.IsSelected)
            {
                foreach (var item in contextMenuItemLookup[tabItem_MagAccTime])
                {
                    menu.Items.Add(item.Item);
                }
            }
            else if (tabItem_AltimeterTime.IsSelected)
            {
                foreach (var item in contextMenuItemLookup[tabItem_AltimeterTime])
                {
                    menu.Items.Add(item.Item);
                }
            }
        }
        #endregion
    }
}
