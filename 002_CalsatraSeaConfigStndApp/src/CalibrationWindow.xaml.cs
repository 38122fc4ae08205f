/*
 * Calibrates a compass offset. Samples come either live from the instrument's compass channel or
 * from a recorded text file. The distinct ones are collected in dataStore, and a fitted ellipse
 * (2D, horizontal) or ellipsoid (3D) gives the offset as its negated center. Init must run before
 * Start so the instrument and fiber exist; Start zeroes the instrument offset and subscribes,
 * fiber callbacks are marshalled to the UI thread, and Stop runs the final fit and quality
 * grading. Quadrant or octant coverage and the normalized magnitude spread drive a red, yellow or
 * green LED. Update writes the offset, and closing without a successful update writes back
 * prevOffset, the value read at load or last written.
 */
using MathNet.Numerics.LinearAlgebra.Double;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.ViewControls;
using Retlang.Channels;
using Retlang.Fibers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using MathNet.Numerics.LinearAlgebra;
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Calsatra.SeaConfig.Core;
using Calsatra.SeaConfig.ViewControls.LedControl;
using Calsatra.Core.Common.Shapes;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.Driver.Instrument;
using Calsatra.Windows.Calibrator;
using Color = System.Drawing.Color;
using Point = Calsatra.Core.Common.Shapes.Point;



namespace Calsatra.SeaConfig.StndApp
{
	/// <summary>
	/// Interaction logic for CalibrationWindow.xaml
	/// </summary>
	public partial class CalibrationWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Creates the three chart controls up front but attaches none of them;
		/// Prepare2DCalibration, Prepare3DCalibration and PrepareQualityChart place them in their
		/// host panels later. Setting DataContext to the window itself lets the XAML bind to the
		/// notifying properties defined below.
		/// </summary>
		public CalibrationWindow()
		{
			this.InitializeComponent();
			this.StateChanged += new EventHandler(MainWindowStateChangeRaised);
			this.DataContext = this;
			graph3D = new Gigasoft.ProEssentials.Pe3do();
			graph2D = new Gigasoft.ProEssentials.Pesgo();
			graphQuality = new Gigasoft.ProEssentials.Pego();
		}

		#region Minimize, Maximize, Resize

		/// <summary>
		/// Every window command bound to this handler is allowed to execute in every state.
		/// </summary>
		private void CommandBinding_CanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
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
		/// Keeps the caption buttons consistent with WindowState: while maximized the Restore
		/// button shows and the border is 8 units thick, otherwise the Maximize button shows and
		/// the border is removed, so only one of the two buttons is visible at a time.
		/// </summary>
		private void MainWindowStateChangeRaised(object sender, EventArgs e)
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

		private void ParentContainer_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// _updatingGraphSize makes any SizeChanged raised while the limits below are being
			// applied return at once; the finally block clears it even if a layout call throws.
			if (_updatingGraphSize) return;
			_updatingGraphSize = true;
			try
			{
				// Keep the graph square, limited by the graph column width and the content row height
				double width = parentContainer.ColumnDefinitions[0].ActualWidth;
				double height = parentContainer.RowDefinitions[1].ActualHeight;
				if (width > 0 && height > 0)
				{
					// Example: a graph column 600 wide and a content row 450 high give size 450,
					// so the host is capped at 450 by 450. A zero dimension, as before the first
					// layout pass, leaves the previous limits in place.
					double size = Math.Min(width, height);
					GraphHost.MaxWidth = size;
					GraphHost.MaxHeight = size;
				}
			}
			finally
			{
				_updatingGraphSize = false;
			}
		}

		#endregion
		#region Private Member

		/// <summary>
		/// Set by Window_ContentRendered so its instrument check runs only on the first render.
		/// </summary>
		private bool showing = false;
		/// <summary>
		/// Null when no instrument is connected; the button handlers that talk to it check for null
		/// first, while file playback works without it.
		/// </summary>
		private IInstrument instrument;
		private readonly Pe3do graph3D;
		private readonly Pesgo graph2D;
		private readonly Pego graphQuality;
		private bool scaled;
        /// <summary>
        /// Minimum samples an octant (3D) or quadrant (2D) must hold to count as covered; the same
        /// values are the minimum totals before fits run, and minSamplesPerRegion2D also serves as
        /// the max-to-min ratio in HasBalancedCoverage.
        /// </summary>
        private const int minSamplesPerRegion2D = 20;
        private const int minSamplesPerRegion3D = 40;
        private const int minQuadrants = 4;
        private const int minOctants = 8;
		/// <summary>
		/// Cap on stored samples: both sample handlers ignore new data once dataStore holds this
		/// many, and it also sizes the chart subsets.
		/// </summary>
		private const int maxPoints = 10000;
		private const int maxIterations = 5;
        private int iterationCount = 0;
        /// <summary>
        /// Accepted samples between periodic 3D fits and octant checks; Prepare sets 100 and file
        /// playback raises it to 200.
        /// </summary>
        private int CheckInterval = 100;
		/// <summary>
		/// Per-component tolerance used by CheckConvergence, in the same units as Offset.
		/// </summary>
		private const double Threshold = 0.1;
		/// <summary>
		/// Number of axis annotation slots written by Prepare3DCalibration; the vector and octant
		/// slots are laid out after it.
		/// </summary>
		private int annotation;
		/// <summary>
		/// Syntax type the instrument had before this window forced SyntaxType.Normal; Stop and
		/// Window_Closing restore it.
		/// </summary>
		private SyntaxType syntaxType;
		/// <summary>
		/// Retlang fiber on which instrument channel callbacks run; Init starts it and
		/// Window_Closing disposes it when an instrument was given.
		/// </summary>
		private IFiber fiber = new PoolFiber();
		private CompassCont compass = new CompassCont();
		private bool isIdle = true;
		private string qualityText = "Est. magnitude error (%)";
		private string qualityValue = "---";
		private bool calibrate = true;
		/// <summary>
		/// Offset written back to the instrument if the window closes without a successful update.
		/// Window_Loaded fills it and each successful SetCompassOffset overwrites it, except the
		/// zeroing write in Start, which keeps the earlier value.
		/// </summary>
		private double[] prevOffset = new double[3];
		private string instructions = "Instructions...";
		/// <summary>
		/// Accepted samples of the current run in arrival order, after tilt compensation; emptied
		/// by ClearData and at the end of Stop.
		/// </summary>
		private readonly List<CompassCont> dataStore = new List<CompassCont>();
        private readonly List<CompassCont> dataStore2D = new List<CompassCont>();
		/// <summary>
		/// Added to raw readings throughout this class (corrected = raw + offset), which is why
		/// fits store the negated center.
		/// </summary>
		private double[] offset = new double[3];
		/// <summary>
		/// -1 means no quality figure yet; UpdateQuality then shows "---".
		/// </summary>
		private double quality = -1;
		/// <summary>
		/// Annotation slots reserved for the vector arrow between the axis annotations and the
		/// octant markers.
		/// </summary>
		private const int OctantSubsetOffset = 2;
		private int octantAnnotationStart;
		private int vectorAnnotationStart;
		private StreamWriter stream;
		private CoreContext coreContext;
		private CancellationTokenSource fileLoadCts = null;
		private bool isFilePlaybackRunning = false;
        /// <summary>
        /// Set once every quadrant (2D) or every octant, with balance (3D), holds enough samples;
        /// UpdateQuality requires it for a green LED, and Prepare resets it.
        /// </summary>
        private bool hasUniformCoverage = false;
        /// <summary>
        /// True once buttonUpdate_Click has stored the offset, so Window_Closing skips restoring
        /// prevOffset; Prepare clears it.
        /// </summary>
        private bool isUpdated;
        /// <summary>
        /// Result of the most recent SetCompassOffset call.
        /// </summary>
        private bool offsetStored;
        /// <summary>
        /// Takes effect only in 2D mode; see ApplyTiltCompensation.
        /// </summary>
        private bool tiltCompensation = false;
        /// <summary>
        /// Cache for GetFilteredData, keyed on the dataStore count and the Offset components it was
        /// built with.
        /// </summary>
        private List<Point> lastFilteredData;
        private double[] lastFilteredOffset;
        private int lastFilteredDataStoreCount = -1;
        /// <summary>
        /// Radii of the latest ellipsoid fit; unit radii until the first fit.
        /// </summary>
        private double[] fittedRadii = new double[] { 1, 1, 1 };
        private bool _updatingGraphSize;
        private IDisposable compassDataSubscriber;
        private IDisposable lineDataSubscriber;
        /// <summary>
        /// Floor, in reading units, of the movement IsMoving requires between stored samples.
        /// </summary>
        private const float MinSampleDistance = 5f;

        public bool TiltCompensation
        {
            get { return tiltCompensation; }
            set
            {
                tiltCompensation = value;
                OnPropertyChanged(nameof(TiltCompensation));
            }
        }
        /// <summary>
        /// Tilt compensation can be toggled only while idle and in 2D mode; the IsIdle and Mode3D
        /// setters raise its change notification.
        /// </summary>
        public bool IsTiltCompensationEnabled => IsIdle && !Mode3D;

        private List<Point> GetFilteredData()
        {
            // Returns the cached list when neither the sample count nor any offset component has
            // changed since it was built, so the periodic checks do not repeat the outlier pass.
            // Callers receive the same list instance and must not modify it.
            if (lastFilteredData != null
                && lastFilteredDataStoreCount == dataStore.Count
                && lastFilteredOffset != null
                && lastFilteredOffset[0] == Offset[0]
                && lastFilteredOffset[1] == Offset[1]
                && lastFilteredOffset[2] == Offset[2])
            {
                return lastFilteredData;
            }

            // Filtering depends on Offset, so each new fit yields a different surviving set;
            // InvalidateFilteredCache is called after each Offset change from a fit and by
            // ClearData.
            var raw = dataStore.Select(x => new Point(x.X, x.Y, x.Z)).ToList();
            var result = RemoveOutliers(raw, Offset);
            lastFilteredData = result;
            lastFilteredDataStoreCount = dataStore.Count;
            // The offset values are copied, not referenced, so the comparison above is by value
            // against what this list was built with.
            lastFilteredOffset = new[] { Offset[0], Offset[1], Offset[2] };
            return result;
        }

        private void InvalidateFilteredCache()
        {
            // A count of -1 can never equal a list count, so the next GetFilteredData rebuilds.
            lastFilteredData = null;
            lastFilteredDataStoreCount = -1;
            lastFilteredOffset = null;
        }

        private CompassCont ApplyTiltCompensation(CompassCont sample)
        {
            // Returns the same instance untouched in 3D mode or when compensation is off.
            if (Mode3D) return sample;
            if (!TiltCompensation) return sample;

            double[] xyz = new double[] { sample.X, sample.Y, sample.Z };
            // Rotates the vector using the sample's own pitch and roll, with PitchRollTransform's
            // default heading of 90; the result is narrowed back to float below.
            double[] aligned = PitchRollTransform(xyz, pitch: sample.Pitch, roll: sample.Roll);

            // A new instance is returned; in live capture the original, uncompensated sample is
            // still what PopulateGraph plots.
            return new CompassCont
            {
                X = Convert.ToSingle(aligned[0]),
                Y = Convert.ToSingle(aligned[1]),
                Z = Convert.ToSingle(aligned[2]),
                Heading = sample.Heading,
                Pitch = sample.Pitch,
                Roll = sample.Roll,
                AcclX = sample.AcclX,
                AcclY = sample.AcclY,
                AcclZ = sample.AcclZ,
                Acclg = sample.Acclg,
                Temperature = sample.Temperature,
                RTCTemp = sample.RTCTemp,
                Orientation = sample.Orientation
            };
        }

		#endregion
		#region Public Member

		/// <summary>
		/// Must run before Start: it stores the instrument, starts the fiber that carries channel
		/// callbacks and enables Start and Set defaults only when an instrument exists. The
		/// instrument's current syntax type is saved so Stop and Window_Closing can restore it
		/// after this window switches it to Normal.
		/// </summary>
		public void Init(IInstrument instrument, CoreContext coreContext)
		{
			SetValue(Calsatra.Windows.Common.ToolTipBehavior.ToolTipEnabledProperty, coreContext.EnableTooltips);
			fiber.Start();
			this.instrument = instrument;
			this.Calibrate = true;
			this.buttonStart.IsEnabled = instrument != null;
			this.buttonUpdate.IsEnabled = false;
			this.buttonSetDefaults.IsEnabled = instrument != null;

			this.IsIdle = true;
			// The LED starts active and red; only UpdateQuality and Check2DDistribution change its
			// color later.
			this.ledStatus.IsActive = true;
            this.ledStatus.ColorOn = Colors.Red;
			this.coreContext = coreContext;

			if (instrument != null)
			{
				this.syntaxType = instrument.SyntaxType;
				instrument.SyntaxType = SyntaxType.Normal;
			}
		}

		/// <summary>
		/// False while a live capture runs; sample callbacks that reach the UI thread after Stop
		/// see true and drop their sample.
		/// </summary>
		public bool IsIdle
		{
			get { return isIdle; }
			set
			{
				isIdle = value;
				OnPropertyChanged("IsIdle");
				OnPropertyChanged("IsTiltCompensationEnabled");
			}
		}

		/// <summary>
		/// When true, Start opens a text file and the line-data subscription writes each received
		/// line into it.
		/// </summary>
		public bool DataRecording
		{
			get { return dataRecording; }
			set
			{
				dataRecording = value;
				OnPropertyChanged("DataRecording");
			}
		}

		public string QualityText
		{
			get { return qualityText; }
			set
			{
				qualityText = value;
				OnPropertyChanged("QualityText");
			}
		}

		public string QualityValue
		{
			get { return qualityValue; }
			set
			{
				qualityValue = value;
				OnPropertyChanged("QualityValue");
			}
		}

		private bool dataRecording;

        public bool Show3D
        {
            get { return show3D; }
            set
            {
                show3D = value;
                OnPropertyChanged("Show3D");
            }
        }
        private bool show3D;

        /// <summary>
        /// Switching mode changes which chart, sample thresholds and fit are used, and re-evaluates
        /// whether tilt compensation may be toggled.
        /// </summary>
        public bool Mode3D
		{
			get { return mode3D; }
			set
			{
				mode3D = value;
				OnPropertyChanged("Mode3D");
				OnPropertyChanged("IsTiltCompensationEnabled");
			}
		}
		private bool mode3D;

		/// <summary>
		/// When true, Start zeroes the instrument offset and Stop may enable Update; when false,
		/// the current instrument offset is read and used unchanged.
		/// </summary>
		public bool Calibrate
		{
			get { return calibrate; }
			set
			{
				calibrate = value;
				OnPropertyChanged("Calibrate");
			}
		}

		public string Instructions
		{
			get { return instructions; }
			set
			{
				instructions = value;
				OnPropertyChanged("Instructions");
			}
		}

		/// <summary>
		/// The setter replaces the whole array; GetFilteredData compares component values, so a new
		/// array with equal values still hits the cache.
		/// </summary>
		public double[] Offset
		{
			get { return offset; }
			set
			{
				offset = value;
				OnPropertyChanged("Offset");
			}
		}

		public double Quality
		{
			get { return quality; }
			set
			{
				quality = value;
				OnPropertyChanged("Quality");
			}
		}

		/// <summary>
		/// Latest sample for the bindings; PopulateGraph sets it for each plotted sample.
		/// </summary>
		public CompassCont Compass
		{
			get { return compass; }
			set
			{
				compass = value;
				OnPropertyChanged("Compass");
			}
		}

		/// <summary>
		/// Builds a CoordinateTransformation from the given angles and converts the three-component
		/// vector from the XYZ system to ENU.
		/// </summary>
		public double[] PitchRollTransform(double[] xyz, double pitch, double roll, double heading = 90.0)
		{
			return new Calsatra.Core.Data.Tools.CoordinateTransformation { Heading = heading, Pitch = pitch, Roll = roll }.ToEnu(Calsatra.Core.Data.Models.CoordinateSystem.XYZ, xyz, 3);
		}

		#endregion

		#region Form Events, Control Events

		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// Closing undoes what the session changed on the instrument: a running measurement is
			// stopped, the pre-calibration offset is written back unless Update succeeded,
			// subscriptions and the fiber are released and the saved syntax type is restored.
			if (instrument != null)
			{
				if (instrument.Deployed)
					instrument.Stop(false);

				if (!isUpdated)
				{
					try
					{
						// After a calibrating run the instrument still holds the zero offset
						// written by Start; this write puts prevOffset back. A failure only
						// produces a warning, and closing continues.
						instrument.SetCompassOffset(prevOffset);
					}
					catch (Exception ex)
					{
						MessageBox.Show("Failed to restore compass offset." + Environment.NewLine + ex.Message, "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}

				if (compassDataSubscriber != null)
					compassDataSubscriber.Dispose();
				if (lineDataSubscriber != null)
					lineDataSubscriber.Dispose();
				fiber.Dispose();
				instrument.SyntaxType = syntaxType;
			}

			// The charts are disposed whether or not an instrument was attached.
			if (graph2D != null) graph2D.Dispose();

			if (graph3D != null) graph3D.Dispose();

			if (graphQuality != null) graphQuality.Dispose();
		}

		private void StartDataRecording()
		{
			// At most one file is open per run: nothing happens when a writer already exists or
			// recording is off. The name stamps the local start time, to the second, under the
			// configured online data path.
			if (stream != null || !DataRecording) return;
			string filename = Path.Combine(coreContext.OnlineDataPath, "CompCalib_" + DateTime.Now.ToString("yyyyMMddTHHmmss") + ".txt");
			stream = new StreamWriter(filename);
		}

		private void StopDataRecording()
		{
			if (stream == null || !DataRecording) return;
			stream.Close();
			stream = null;
		}

		private void DoDataRecording(string data)
		{
			if (stream == null || !DataRecording) return;
			// Lines containing "OK" are left out of the file, the same lines the playback parser
			// skips.
			if (data.Contains("OK")) return;
			stream.WriteLine(data);
		}

		private void Start()
		{
			// Live 3D fits are not attempted below this count: 40 samples in 3D, 20 in 2D.
			int minSamples = Mode3D ? minSamplesPerRegion3D : minSamplesPerRegion2D;
			using (new WaitCursor())
			{
				instrument.SyntaxType = SyntaxType.Normal;
				// Start from a zero offset so the collected samples and first fits are relative to
				// raw readings.
				Offset = new double[3];
				if (Calibrate)
				{
					// SetCompassOffset writes the zero Offset to the instrument and on success
					// copies it into prevOffset; the clone and copy-back keep prevOffset at the
					// pre-calibration value so Window_Closing can restore it.
					var savedOffset = (double[])prevOffset.Clone();
					SetCompassOffset();
					savedOffset.CopyTo(prevOffset, 0);
				}
				else
					Offset = instrument.GetCompassOffset();
				StartDataRecording();
				// Prepare resets state and charts, and its ClearData empties dataStore, so each
				// run starts with no samples.
				Prepare();

                // Channel callbacks run on the fiber; BeginInvoke moves the work to the UI thread,
                // so dataStore, the cache and the charts are only touched there. A sample is
                // dropped when idle, at the maxPoints cap, or when it has not moved far enough;
                // accepted samples are tilt compensated and stored.
                compassDataSubscriber = instrument.CompassDataChannel.Subscribe(fiber, (args) =>
				{
                    this.Dispatcher.BeginInvoke(new Action(() =>
					{
						if (!IsIdle)
						{
							if (dataStore.Count >= maxPoints) return;
							if (!IsMoving(args.CompassData)) return;

							CompassCont filteredData = ApplyTiltCompensation(args.CompassData);
							dataStore.Add(filteredData);
							// In 3D only, every CheckInterval accepted samples once minSamples is
							// reached, a fit without graph redraw moves Offset and updates the
							// LED. Example: with interval 100 and minimum 40, fits run at 100,
							// 200, 300 samples.
							if (dataStore.Count % CheckInterval == 0 && dataStore.Count >= minSamples && Mode3D)
							{
								CalculateAndShowResults(updateGraphs: false);
								UpdateQuality();
                            }
							// Called for every sample but acts only at the same multiples of
							// CheckInterval, after the fit above has moved Offset.
							Check3DDistribution();
							// The uncompensated sample is plotted; the charts redraw only on every
							// tenth stored sample.
							PopulateGraph(args.CompassData, dataStore.Count % 10 == 0);
						}
					}));
				});

				lineDataSubscriber = instrument.LineDataChannel.Subscribe(fiber, (args) =>
				{
					// Raw text lines go to the recording file until the sample cap is reached.
					if (dataStore.Count >= maxPoints) return;
					DoDataRecording(args.LineData);
				});

				instrument.StartMeasureCompass(2, "", false);
			}

			// The same button now stops the run; buttonStart_Click tells the two cases apart
			// through instrument.Deployed.
			buttonStart.Content = new AccessText { Text = Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.Stop") };
            ledStatus.ColorOn = Colors.Red;
            buttonUpdate.IsEnabled = false;
			buttonDatafile.IsEnabled = false;
			IsIdle = false;
		}

		private void Stop()
		{
			// Order matters: the instrument is halted and both subscriptions released, then IsIdle
			// is set so callbacks already queued on the dispatcher discard their samples, then the
			// file is closed. The one-second Sleep blocks the UI thread before the final fit with
			// graphs and ellipsoid and the quality update run on all stored samples.
			using (new WaitCursor())
			{
				instrument.Stop(false);
				instrument.SyntaxType = syntaxType;
				compassDataSubscriber.Dispose();
				lineDataSubscriber.Dispose();
			
				IsIdle = true;
                StopDataRecording();

				Thread.Sleep(1000);
				CalculateAndShowResults(updateGraphs: true, removeOutliers: true, showEllipsoid: true);
				UpdateQuality();

            }

			// Samples are discarded after the final fit; from here on only Offset, Quality and the
			// LED carry the result into Update.
			dataStore.Clear();
			buttonStart.Content = new AccessText { Text = Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.Start") };
			// Update is offered only for calibrating runs whose LED did not end red.
			if (Calibrate)
			{
				buttonUpdate.IsEnabled = true;
				if (ledStatus.ColorOn == Colors.Red)
				{
					buttonUpdate.IsEnabled = false;
				}
			}
			else
				buttonUpdate.IsEnabled = false;
			buttonDatafile.IsEnabled = true;
		}

		private void buttonStart_Click(object sender, EventArgs e)
		{
			if (instrument == null)
			{
				MessageBox.Show("Instrument not connected.", "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}

			// Deployed serves as the running flag: a deployed instrument is stopped and given its
			// final fit, otherwise a new capture starts.
			if (instrument.Deployed)
				Stop();
			else
				Start();
		}

		private bool CheckConvergence(double[] newOffset)
		{	// Check convergence
			// True only when each component of newOffset lies strictly within Threshold of the
			// current Offset. Example: new (10.05, -3, 0) against current (10, -3, 0.2) gives
			// differences 0.05, 0 and 0.2, so the result is false.
			var diff = new double[Offset.Length];
			bool converged = true;
			for (int i = 0; i < diff.Length; i++)
			{
				diff[i] = Math.Abs(newOffset[i] - Offset[i]);
				converged &= diff[i] < Threshold;
			}
			double normDiff = diff.Max();
			double cosTilt = Math.Cos(70 * (Math.PI / 180.0));
			return converged;
		}

        // Outlier removal: returns a filtered list of points after applying compass offset
        private List<Point> RemoveOutliers(List<Point> data, double[] offset, double sigmaThreshold = 2.5)
        {
            // The offset may be zero when calibrating, just use raw values in this case
            double[] magnitudes = data
                .Select(val =>
                {
                    // Magnitudes are taken after adding the offset, and their array index lines up
                    // with data, which the Where below relies on.
                    double offX = val.X + offset[0];
                    double offY = val.Y + offset[1];
                    double offZ = val.Z + offset[2];
                    return Math.Sqrt(offX * offX + offY * offY + offZ * offZ);
                })
                .ToArray();

            double avg = magnitudes.Average();
            // Population standard deviation (divided by n). Points are kept only when strictly
            // within sigmaThreshold deviations of the mean magnitude. Example: mean 500, deviation
            // 20, threshold 2.5 keeps magnitudes strictly between 450 and 550. An empty list makes
            // Average throw InvalidOperationException.
            double stdev = Math.Sqrt(magnitudes.Sum(m => (m - avg) * (m - avg)) / magnitudes.Length);

            return data
                .Where((val, i) => Math.Abs(magnitudes[i] - avg) < sigmaThreshold * stdev)
                .ToList();
        }

        private bool HasBalancedCoverage(int[] octants)
        {
            // Balanced means all eight octants hold at least 40 samples and the fullest holds at
            // most 20 times the emptiest. Example: emptiest 50 and fullest 1000 passes; fullest
            // 1001 fails.
            int[] populatedOctants = octants.Where(o => o >= minSamplesPerRegion3D).ToArray();
            if (populatedOctants.Length < minOctants) return false;

            int max = populatedOctants.Max();
            int min = populatedOctants.Min();
            return max <= min * minSamplesPerRegion2D;
        }

        // Check whether the compass has physically moved since the last accepted sample.
        // Rejects duplicate/near-duplicate samples that arrive when the device is stationary,
        // ensuring regression runs on genuinely distinct data.
        // Threshold is 2% of the reading magnitude, with a floor of MinSampleDistance.
        // Returns true if the new sample should be added to dataStore.
        private bool IsMoving(CompassCont newSample)
        {
            // The first sample of a run is always accepted; later ones are compared with the last
            // stored sample, which may already be tilt compensated.
            if (dataStore.Count == 0) return true;
            var last = dataStore[dataStore.Count - 1];
            float dx = newSample.X - last.X;
            float dy = newSample.Y - last.Y;
            float dz = newSample.Z - last.Z;
            double distance = Math.Sqrt(dx * dx + dy * dy + dz * dz);
            double magnitude = Math.Sqrt(newSample.X * newSample.X + newSample.Y * newSample.Y + newSample.Z * newSample.Z);
            // Example: a reading of magnitude 1000 must move at least 20 from the previous sample;
            // one of magnitude 100 must still move 5, the floor.
            double threshold = Math.Max(MinSampleDistance, magnitude * 0.02); // 2% of reading, at least MinSampleDistance
            return distance >= threshold;
        }

        private void Check3DDistribution(bool forceCheck = false)
        {
            // Used only in 3D. Counting runs at the same multiples of CheckInterval as the
            // periodic fit, or whenever forceCheck is set after playback, on the cached filtered
            // data corrected by the current Offset; the markers are refreshed from the same
            // counts.
            if (!Mode3D) return;
            int[] octants = new int[8];

            if ((dataStore.Count % CheckInterval == 0) || forceCheck)
            {
                //Apply offset and check if an ellipsoid can be fitted
                foreach (var val in GetFilteredData())
                {
                    double offX = val.X + (float)Offset[0];
                    double offY = val.Y + (float)Offset[1];
                    double offZ = val.Z + (float)Offset[2];

                    // One bit per axis, set when the corrected component is positive: bit 0 for X,
                    // bit 1 for Y, bit 2 for Z. A zero component gives Sign 0 and (0+1)/2 = 0, so
                    // it counts as negative. Example: (+, -, +) gives 1 + 0 + 4 = 5.
                    int index = (Math.Sign(offX) + 1) / 2 + (Math.Sign(offY) + 1) / 2 * 2 + (Math.Sign(offZ) + 1) / 2 * 4;
                    octants[index]++;
                }

                UpdateOctantMarkers(octants);

                // Count how many octants have at least threshold samples
                int populatedOctants = 0;
                foreach (var count in octants)
                    if (count >= minSamplesPerRegion3D)
                        populatedOctants++;

                // Check if ALL octants have at least the minimum samples AND they're sufficiently balanced
                bool hasAllOctants = (populatedOctants >= minOctants);

                // hasUniformCoverage changes only when all eight octants are populated, and then
                // takes the balance result; otherwise the earlier value stays until Prepare resets
                // it.
                if (hasAllOctants)
                {
                    hasUniformCoverage = true;
                    hasUniformCoverage = HasBalancedCoverage(octants);
                }
            }
        }

        private void UpdateOctantMarkers(int[] octants)
        {
            // Spheres sit at half the current X-axis maximum, or at 500 when no positive maximum
            // is set. Example: axes scaled to ±1300 put spheres at ±650.
            double halfRange = graph3D.PeGrid.Configure.ManualMaxX;
            if (halfRange <= 0) halfRange = 1000.0;
            float coordRange = (float)(halfRange * 0.5);

            // Markers occupy fixed slots starting at octantAnnotationStart — no Clear()+rebuild.
            // Each octant uses two slots: a diamond (Type=44) and a sphere (Type=206).
            int slot = octantAnnotationStart;
            // Octant i uses the same bit layout as Check3DDistribution, so marker colors match its
            // counts; the sixteen slots from octantAnnotationStart are overwritten on every call.
            for (int i = 0; i < 8; i++)
            {
                float x = (i & 1) == 0 ? -coordRange : coordRange;
                float y = (i & 2) == 0 ? -coordRange : coordRange;
                float z = (i & 4) == 0 ? -coordRange : coordRange;

                // Green if populated, red if empty — reset each update
                Color color = octants[i] >= minSamplesPerRegion3D
                    ? Color.FromArgb(64, 0, 200, 0)
                    : Color.FromArgb(64, 200, 0, 0);

                // Diamond at the origin (Type 44)
                graph3D.PeAnnotation.Graph.X[slot] = 0;
                // Each octant also writes a diamond at the origin in its color, so all eight
                // diamonds share that point.
                graph3D.PeAnnotation.Graph.Y[slot] = 0;
                graph3D.PeAnnotation.Graph.Z[slot] = 0;
                graph3D.PeAnnotation.Graph.Type[slot] = 44;
                graph3D.PeAnnotation.Graph.Color[slot] = color;
                graph3D.PeAnnotation.Graph.Text[slot] = "";
                slot++;

                // Sphere at octant position (Type 206)
                graph3D.PeAnnotation.Graph.X[slot] = x;
                // The sphere's graph Y receives the octant's z position and graph Z its y
                // position.
                graph3D.PeAnnotation.Graph.Y[slot] = z;
                graph3D.PeAnnotation.Graph.Z[slot] = y;
                graph3D.PeAnnotation.Graph.Type[slot] = 206;
                graph3D.PeAnnotation.Graph.Color[slot] = color;
                graph3D.PeAnnotation.Graph.Text[slot] = "";
                slot++;
            }

            // Reset makes the chart redraw with the new annotation values.
            Pe3doExtension.Reset(graph3D);
        }

        // Checks that the offset-corrected data covers all quadrants and has enough spread in X and Y
        private bool Check2DDistribution(double[] Offset)
        {
            // The Offset parameter hides the property: the quadrant test below uses the argument
            // while GetFilteredData filters with the property. CalculateAndShowResults passes the
            // property itself, so both agree there.
            var filteredData = GetFilteredData();

            // Compute the variances of X & Y
            double varX = Calsatra.Core.Common.ArrayExtensions.Var(filteredData.Select(p => p.X).ToArray());
            // Variances are taken from raw X and Y; adding a constant offset does not change a
            // variance, so the result equals that of the corrected data.
            double varY = Calsatra.Core.Common.ArrayExtensions.Var(filteredData.Select(p => p.Y).ToArray());

            int[] quadrants = new int[4];
            foreach (var val in filteredData)
            {
                double offX = val.X + (float)Offset[0];
                double offY = val.Y + (float)Offset[1];
                // Bit 0 is set for positive corrected X and bit 1 for positive corrected Y; zero
                // counts as negative, as in the octant case.
                int index = (Math.Sign(offX) + 1) / 2 + (Math.Sign(offY) + 1) / 2 * 2;
                quadrants[index]++;
            }

            int populatedQuadrants = 0;
            foreach (int count in quadrants)
                if (count >= minSamplesPerRegion2D)
                    populatedQuadrants++;
            // Coverage is recorded as soon as all four quadrants hold 20 samples, even when the
            // spread test below fails and the LED goes red.
            if (populatedQuadrants >= minQuadrants)
                hasUniformCoverage = true;

            // Both variances must exceed 10, in squared reading units.
            if ((populatedQuadrants >= minQuadrants) && varX > 10 && varY > 10)
            {
                ledStatus.ColorOn = Colors.Green;
                return true;
            }
            else
            	ledStatus.ColorOn = Colors.Red;

            return false;
        }

        private int GetOctant(float x, float y, float z)
        {
            // Same one-bit-per-axis layout as the inline octant computations.
            return (Math.Sign(x) + 1) / 2 + (Math.Sign(y) + 1) / 2 * 2 + (Math.Sign(z) + 1) / 2 * 4;
        }

        private void DrawGrid(int subset, float xmax, float ymax, float zmax)
        {
            // Draws three planes of points, each in its own subset starting at subset: z = 0
            // spanning X and Y, then y = 0 spanning X and Z, then x = 0 spanning Z and Y, stepping
            // one tenth of the full span per axis.
            for (float x = -xmax, z = 0; x <= xmax; x += xmax * 2.0f / 10.0f)
                for (float y = -ymax; y <= ymax; y += ymax * 2.0f / 10.0f)
                    Pe3doExtension.PassData(graph3D, subset, new float[] { x }, new float[] { y }, new float[] { z }, true);

            subset++;
            for (float y = 0, x = -xmax; x <= xmax; x += xmax * 2.0f / 10.0f)
                for (float z = -zmax; z <= zmax; z += zmax * 2.0f / 10.0f)
                    Pe3doExtension.PassData(graph3D, subset, new float[] { x }, new float[] { y }, new float[] { z }, true);
            subset++;
            for (float x = 0, z = -zmax; z <= zmax; z += zmax * 2.0f / 10.0f)
                for (float y = -ymax; y <= ymax; y += ymax * 2.0f / 10.0f)
                    Pe3doExtension.PassData(graph3D, subset, new float[] { x }, new float[] { y }, new float[] { z }, true);
        }

        public void PopulateGraph(CompassCont compass, bool reset = true)
		{
			// Setting Compass notifies the bindings of the current sample before it is charted.
			Compass = compass;
			float x = Compass.X;
			float y = Compass.Y;
            float z = Compass.Z;

            if (Mode3D)
            {
                double magnitude = Math.Sqrt(x * x + y * y + z * z);
                // In 3D the axes grow whenever a reading exceeds the current X maximum, to the
                // next multiple of 100 on every axis. Example: magnitude 1234 rescales to ±1300;
                // the axes never shrink here.
                if (magnitude > graph3D.PeGrid.Configure.ManualMaxX)
                {
                    double scale = Math.Ceiling(magnitude / 100.0) * 100.0;

                    // One coordinate-system call + one axis annotation update per rescale
                    Pe3doExtension.SetScaling(graph3D, -scale, scale, -scale, scale, -scale, scale);
                    Pe3doExtension.UpdateAxisAnnotations(graph3D, Color.Yellow, GraphAnnotationType.PointsXYZ, 0);
                }

                int subset = 0;
                // Subset 0 gets the point; the vector arrow overwrites its reserved annotation
                // slots and the magnitude goes to subset 0 of the quality chart.
                Pe3doExtension.PassData(graph3D, subset, new float[] { x }, new float[] { y }, new float[] { z }, true);

                // Replace in-place — no Clear() so octant diamonds are never disturbed.
                Pe3doExtension.DrawVector(graph3D, x, y, z, Color.Yellow, vectorAnnotationStart);

                float magnitude3D = (float)Math.Sqrt(x * x + y * y + z * z);
                PegoExtension.PassData(graphQuality, 0, new[] { magnitude3D }, true);

                // Charts redraw only when reset is true; the sample handlers request it for every
                // tenth stored sample.
                if (reset)
                {
                    Pe3doExtension.Reset(graph3D);
                    PegoExtension.Reset(graphQuality);
                }
            }
            else
            {
                // With an instrument the 2D scale stays at what Prepare2DCalibration chose for the
                // hardware; growth to the next multiple of 100 applies only without one, as in
                // file playback.
                if (instrument == null)
                {
                    double magnitude = Math.Sqrt(x * x + y * y + z * z);
                    if (magnitude > graph2D.PeGrid.Configure.ManualMaxX)
                    {
                        double scale = Math.Ceiling(magnitude / 100.0) * 100.0;
                        PesgoExtension.SetScaling(graph2D, -scale, scale, -scale, scale);
                    }
                }

                PesgoExtension.PassData(graph2D, 0, new[] { x }, new[] { y }, true);

                // The 2D magnitude ignores Z.
                float magnitude2D = (float)Math.Sqrt(x * x + y * y);
                PegoExtension.PassData(graphQuality, 0, new[] { magnitude2D }, true);

                if (reset)
                {
                    PesgoExtension.Reset(graph2D);
                    PegoExtension.Reset(graphQuality);
                }
            }

            scaled = true;
        }

        public void SetScaling(int subset, float x, float y, float z)
        {
            // Scales symmetric axes to three times the vector's magnitude, rounded. Example: (100,
            // 0, 0) gives ±300. Nothing changes if the target subset holds no points.
            if (Mode3D)
            {
                if (Pe3doExtension.Count(graph3D, subset) == 0) return;
                double range = Math.Sqrt(x * x + y * y + z * z);
                range = Math.Round(range + 2 * range);
                Pe3doExtension.SetScaling(graph3D, -range, range, -range, range, -range, range);
                return;
            }

            if (PesgoExtension.Count(graph2D, subset) == 0) return;
            double range2D = Math.Sqrt(x * x + y * y);
            range2D = Math.Round(range2D + 2 * range2D);
            PesgoExtension.SetScaling(graph2D, -range2D, range2D, -range2D, range2D);
        }

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Each load starts in 2D mode. The instrument's current offset becomes the baseline in
			// prevOffset that Window_Closing restores; without an instrument the baseline is the
			// zero array.
			Mode3D = false;
			if (instrument != null)
			{
				Offset = instrument.GetCompassOffset();
			}
			Offset.CopyTo(prevOffset, 0);
		}

		private void Prepare2DCalibration()
		{
			QualityText = "Est. magnitude error (%)";
			var value = Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.Instructions");
			// The localized text holds the escape sequence as literal backslash characters, which
			// are replaced with real line breaks.
			Instructions = value.Replace("\\r\\n", Environment.NewLine);
			labelZoffset.Visibility = Visibility.Collapsed;
			valueZoffset.Visibility = Visibility.Collapsed;

			// Only one of the two plot controls is hosted at a time; the other is removed first.
			GraphPanel.Controls.Remove(graph3D);
			GraphPanel.Controls.Add(graph2D);
			graph2D.Dock = System.Windows.Forms.DockStyle.Fill;
			graph2D.Location = new System.Drawing.Point(3, 3);
			graph2D.Name = "graph";
			graph2D.Size = new System.Drawing.Size(428, 411);
			graph2D.TabIndex = 1;
			graph2D.Text = "graph";
			graph2D.PeColor.Desk = System.Drawing.Color.Empty;

			PesgoExtension.Initialize2D(graph2D, 2, maxPoints);
			// Default axes are ±500, widened to ±3000 when IsAhrsInstalled reports true and to
			// ±10000 when the first character of the sensor board revision is 'J' or later; the
			// last matching rule wins.
			PesgoExtension.SetScaling(graph2D, -500, 500, -500, 500);

			if (instrument != null)
			{
				if (instrument.IsAhrsInstalled()) // AHRS
					PesgoExtension.SetScaling(graph2D, -3000, 3000, -3000, 3000);
				if (instrument.Configuration.BBPInfo.Hardware.SensorBoardRev[0] >= 'J')
					PesgoExtension.SetScaling(graph2D, -10000, 10000, -10000, 10000);
			}

			// Subset 0 holds the samples as points, subset 1 the fitted ellipse as a line.
			PesgoExtension.SetSubsetProperties(graph2D, 0, Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.Mxyz"), Color.CornflowerBlue, SGraphPlottingMethods.Point, PointType.DotSolid, LineType.MediumSolid);
			PesgoExtension.SetSubsetProperties(graph2D, 1, Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.EllipseFit"), Color.LimeGreen, SGraphPlottingMethods.Line, PointType.DotSolid, LineType.MediumSolid);
			PesgoExtension.Reset(graph2D);
		}

		private void Prepare3DCalibration()
		{
			QualityText = "Est. magnitude error (%)";
			Instructions = "1. Press Start.\r\n2. Move and rotate slowly\r\n   in all directions.\r\n3. Press Stop.\r\n4. Press Update to save offsets.\r\n";
			// The Z offset fields are shown in 3D, where the fit sets all three components.
			labelZoffset.Visibility = Visibility.Visible;
			valueZoffset.Visibility = Visibility.Visible;

			GraphPanel.Controls.Remove(graph2D);
			GraphPanel.Controls.Add(graph3D);
			graph3D.Dock = System.Windows.Forms.DockStyle.Fill;
			graph3D.Location = new System.Drawing.Point(3, 3);
			graph3D.Name = "graph";
			graph3D.Size = new System.Drawing.Size(428, 411);
			graph3D.TabIndex = 1;
			graph3D.Text = "graph";
			graph3D.PeColor.Desk = System.Drawing.Color.Empty;

			Pe3doExtension.Initialize(graph3D, 2, maxPoints, true);
			Pe3doExtension.SetSubsetProperties(graph3D, 0, Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.Mxyz"), Color.CornflowerBlue, ThreeDGraphPlottingMethods.One, PointType.DotSolid, LineType.MediumSolid);
			Pe3doExtension.SetSubsetProperties(graph3D, 1, Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.EllipsoidFit"), Color.LimeGreen, ThreeDGraphPlottingMethods.One, PointType.DotSolid, LineType.ThinSolid);

			graph3D.PeFont.SizeLegendCntl = 1.2f;
			Pe3doExtension.SetScaling(graph3D, -500, 500, -500, 500, -500, 500);

			graph3D.PeFunction.Reinitialize();

			// Axis annotations come first; the vector arrow uses the slots that follow.
			annotation = Pe3doExtension.UpdateAxisAnnotations(graph3D, Color.Yellow, GraphAnnotationType.PointsXYZ, 0);
			// Example: if the axis annotations take slots 0 to 5, the vector uses slots 6 and 7
			// and the octant markers 8 to 23.
			vectorAnnotationStart = annotation; // filled in PopulateGraph

			// Octant markers follow the vector slots — each octant uses 2 slots (diamond + sphere).
			// These slots are never touched by ClearSubset() and never cleared by PopulateGraph.
			octantAnnotationStart = annotation + OctantSubsetOffset;
			var octants = new int[8];
			// Writing all markers with zero counts shows every octant red before sampling starts.
			UpdateOctantMarkers(octants); // populate all 16 slots once
			Pe3doExtension.Reset(graph3D);
		}

		private void PrepareQualityChart()
		{
			// Removing before adding keeps the chart hosted exactly once however often Prepare
			// runs.
			QualityPanel.Controls.Remove(graphQuality);
			QualityPanel.Controls.Add(graphQuality);
			graphQuality.Dock = System.Windows.Forms.DockStyle.Fill;
			graphQuality.Location = new System.Drawing.Point(3, 3);
			graphQuality.Name = "graph";
			graphQuality.Size = new System.Drawing.Size(428, 411);
			graphQuality.TabIndex = 1;
			graphQuality.Text = "graph";

			PegoExtension.InitializeQuality(graphQuality, 2, maxPoints);
			// Subset 0 shows the normalized raw magnitudes and subset 1 the normalized corrected
			// ones, as filled by CalculateNormals2D and CalculateNormals3D.
			PegoExtension.SetScaling(graphQuality, -10, 10, true);
			PegoExtension.SetSubsetProperties(graphQuality, 0, Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.Normals"), Color.Red, GraphPlottingMethods.Line, PointType.DotSolid, LineType.MediumSolid);
			PegoExtension.SetSubsetProperties(graphQuality, 1, Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.CorrectedNormals"), Color.CornflowerBlue, GraphPlottingMethods.Line, PointType.DotSolid, LineType.MediumSolid);
			PegoExtension.Reset(graphQuality);
		}

		private void Prepare()
		{
			// Puts every per-run value back to its start; the interval of 100 undoes the 200 left
			// by a file playback, and clearing isUpdated means a close after this run restores
			// prevOffset unless Update succeeds again.
			Quality = -1;
			QualityValue = "---";
			ledStatus.ColorOn = Colors.Red;
            iterationCount = 0;
            CheckInterval = 100;
            hasUniformCoverage = false;
            isUpdated = false;


            // The mode-specific setup runs before ClearData, which clears the subsets of whichever
            // plot the current mode uses.
            if (Mode3D)
			{
				Prepare3DCalibration();
			}
			else
			{
				Prepare2DCalibration();
			}
			PrepareQualityChart();

			ClearData();

            scaled = false;
		}

		private void radioButton_Checked(object sender, EventArgs e)
		{
			// A mode change rebuilds the charts and discards collected samples.
			Prepare();
		}

		private void radioButton3D_Checked(object sender, EventArgs e)
		{
			MessageBox.Show("3D compass calibration should only be used in special cases.\r\n\r\nUse the standard 2D calibration unless Calsatra has specifically advised you to perform a 3D calibration.", "Compass Calibration", MessageBoxButton.OK, MessageBoxImage.Warning);
			Prepare();
		}

		private void ClearData()
		{
			// Samples and the filtered cache are cleared together; only subsets 0 and 1 of the
			// active plot are emptied, so the 3D axis, vector and octant annotations stay.
			dataStore.Clear();
			InvalidateFilteredCache();

			if (Mode3D)
			{
				Pe3doExtension.ClearSubset(graph3D, 0);
				Pe3doExtension.ClearSubset(graph3D, 1);
			}
			else
			{
				PesgoExtension.ClearSubset(graph2D, 0);
				PesgoExtension.ClearSubset(graph2D, 1);
			}

			PegoExtension.Clear(graphQuality);
		}

		private void UpdateQuality()
		{
			// Above 6 % is red, below 2 % with uniform coverage is green, anything else yellow.
			// Example: 1.5 with coverage is green, 1.5 without coverage or 4 is yellow, 7 is red.
			if (Quality > 6)
			{
				ledStatus.ColorOn = Colors.Red;
			}
			else if (hasUniformCoverage == true && Quality < 2)
			{
				ledStatus.ColorOn = Colors.Green;
			}
			else
			{
				ledStatus.ColorOn = Colors.Yellow;
			}
			// A non-positive quality, such as the -1 set by Prepare, shows "---".
			QualityValue = Quality > 0 ? Quality.ToString("0.##") : "---";
		}

        // Compute the quality indicator; the quality graph is only redrawn when updateGraph is true.
        private void CalculateNormals2D(EllipseFit ellipse, List<Point> filteredData, bool updateGraph = true)
        {
            // Raw horizontal magnitudes are divided by their mean, so their mean becomes 1 and
            // stdAll is their relative spread; no offset is applied to these values.
            float[] normAll = filteredData.Select(val => (float)Math.Sqrt(val.X * val.X + val.Y * val.Y)).ToArray();

            float avgAll = normAll.Average();
            double ratioAll = 1.0 / avgAll;
            float[] normsAll = normAll.Select(val => val * (float)ratioAll).ToArray();

            avgAll = normsAll.Average();
            float stdAll = (float)(Math.Sqrt(normsAll.Sum(val => (val - avgAll) * (val - avgAll)) / normsAll.Length));

            List<float> pcorr = new List<float>();
            // The corrected spread comes from the points of the fitted ellipse: each column of
            // RotatedEllipse gives x in row 0 and y in row 1, measured from the ellipse center.
            for (int i = 0; i < ellipse.RotatedEllipse.GetLength(1); i++)
            {
                double dx = ellipse.RotatedEllipse[0, i] - ellipse.Center[0];
                double dy = ellipse.RotatedEllipse[1, i] - ellipse.Center[1];
                pcorr.Add((float)Math.Sqrt(dx * dx + dy * dy));
            }

            float corravg = pcorr.Average();
            double ratio = 1.0 / corravg;
            float[] norms = pcorr.Select(val => val * (float)ratio).ToArray();

            corravg = norms.Average();
            float std = (float)(Math.Sqrt(norms.Sum(val => (val - corravg) * (val - corravg)) / norms.Length));
            // Quality is twice the relative standard deviation, in percent. Example: a normalized
            // spread of 0.012 gives 2.4.
            Quality = std * 2 * 100;

            QualityValue = Quality.ToString("0.##");

            // Quality and its label are always updated; the chart and its table only when
            // updateGraph is true.
            if (updateGraph)
            {
                PegoExtension.Clear(graphQuality);
                PegoExtension.PassData(graphQuality, 0, normsAll.ToArray(), false);
                PegoExtension.PassData(graphQuality, 1, norms.ToArray(), false);
                PegoExtension.SetTableAnnotation(graphQuality, avgAll, stdAll, corravg, std);
            }
        }

        private void CalculateNormals3D(List<Point> filteredData, bool updateGraph = true)
        {
            // Same normalization as in 2D, but the corrected magnitudes are the filtered samples
            // with the current Offset added, not points of the fit.
            float[] normAll = filteredData.Select(val => (float)Math.Sqrt(val.X * val.X + val.Y * val.Y + val.Z * val.Z)).ToArray();

            float avgAll = normAll.Average();
            double ratioAll = 1.0 / avgAll;
            float[] normsAll = normAll.Select(val => val * (float)ratioAll).ToArray();

            avgAll = normsAll.Average();
            float stdAll = (float)(Math.Sqrt(normsAll.Sum(val => (val - avgAll) * (val - avgAll)) / normsAll.Length));

            float[] pcorr = filteredData.Select(val =>
            {
                double dx = val.X + Offset[0];
                double dy = val.Y + Offset[1];
                double dz = val.Z + Offset[2];
                return (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }).ToArray();

            float corravg = pcorr.Average();
            double ratio = 1.0 / corravg;
            float[] norms = pcorr.Select(val => val * (float)ratio).ToArray();

            corravg = norms.Average();
            float std = (float)(Math.Sqrt(norms.Sum(val => (val - corravg) * (val - corravg)) / norms.Length));
            Quality = std * 2 * 100;

            QualityValue = Quality.ToString("0.##");


            if (updateGraph)
            {
                PegoExtension.Clear(graphQuality);
                PegoExtension.Reset(graphQuality);
                PegoExtension.PassData(graphQuality, 0, normsAll, false);
                PegoExtension.PassData(graphQuality, 1, norms, false);
                PegoExtension.SetTableAnnotation(graphQuality, avgAll, stdAll, corravg, std);
            }
        }

        // Run the ellipse/ellipsoid fit on current data. With updateGraphs = false the quality graph is not redrawn.
        private bool CalculateAndShowResults(bool updateGraphs = true, bool removeOutliers = false, bool showEllipsoid = false)
        {
            // raw is built from dataStore in order, so raw[i] and dataStore[i] are the same
            // sample; the 2D branch relies on this to pair points with attitudes.
            List<Point> raw = dataStore.Select(x => new Point(x.X, x.Y, x.Z)).ToList();
			var calibrator = new CompassCalibrator(raw);
            bool fitSuccess = false;
            if (Mode3D)
            {
                // 3D needs at least 9 samples; fewer returns false with nothing changed.
                if (raw.Count < 9) return false;

                // Outliers are judged against the offset in effect before this fit.
                raw = RemoveOutliers(raw, Offset);
                var ellipsoid = new EllipsoidFit();
                ellipsoid.Fit(raw);
                fitSuccess = true;

                iterationCount++;
                double avgRadius = (ellipsoid.radii[0] + ellipsoid.radii[1] + ellipsoid.radii[2]) / 3;
                double maxRelDeviation = Math.Max(Math.Max(
                    Math.Abs(ellipsoid.radii[0] - avgRadius),
                    Math.Abs(ellipsoid.radii[1] - avgRadius)),
                    Math.Abs(ellipsoid.radii[2] - avgRadius)) / avgRadius;

                // The fitted surface is drawn into subset 1 only when showEllipsoid is set, as in
                // Stop and at the end of playback.
                if (fitSuccess && showEllipsoid)
                {
                    Pe3doExtension.SetSubsetProperties(graph3D, 1, "Ellipsoid Fit", Color.LimeGreen, ThreeDGraphPlottingMethods.One, PointType.DotSolid, LineType.ThinSolid);
                    var eqres = new Ellipsoid(new Point(ellipsoid.center[0], ellipsoid.center[1], ellipsoid.center[2]), new Point(ellipsoid.radii[0], ellipsoid.radii[1], ellipsoid.radii[2]));
                    Pe3doExtension.MakeScatterEllipsoid(graph3D, 1, eqres);
                    Pe3doExtension.Reset(graph3D);
                }

                // The offset is the negated center, so raw + Offset moves the fitted center to the
                // origin. Example: center (120, -40, 15) gives Offset (-120, 40, -15).
                Offset = new[] { -ellipsoid.center[0], -ellipsoid.center[1], -ellipsoid.center[2] };
                fittedRadii = new[] { ellipsoid.radii[0], ellipsoid.radii[1], ellipsoid.radii[2] };
                // Offset changed, so the cached list is stale; the GetFilteredData call below
                // filters against the new center.
                InvalidateFilteredCache();

				// Retrieve filtered data after radii update
				raw = GetFilteredData();

                if (fitSuccess)
                {
                    // Compute quality with offset-corrected coordinates:
                    // GetFilteredData() returns absolute X/Y/Z; the graph subset uses
                    // (X + Offset[0], Y + Offset[1], Z + Offset[2]) — match that here.
                    bool doReset = updateGraphs || isFilePlaybackRunning && hasUniformCoverage;
                    CalculateNormals3D(raw, updateGraphs);
                    if(doReset)
                        PegoExtension.Reset(graphQuality);
                }
            }
            else
            {
                // 2D needs at least 8 samples; fewer returns false with nothing changed.
                if (raw.Count < 8) return false;

                // Outliers are removed inline rather than through RemoveOutliers so each kept
                // point keeps its heading, pitch and roll at the same position in headPitchRoll.
                // The same 2.5-deviation rule applies, to three-component magnitudes with the
                // current Offset.
                double[] magnitudes = raw.Select(val =>
                {
                    double x = val.X + Offset[0];
                    double y = val.Y + Offset[1];
                    double z = val.Z + Offset[2];
                    return Math.Sqrt(x * x + y * y + z * z);
                }).ToArray();

                double avg = magnitudes.Average();
                double stdev = Math.Sqrt(magnitudes.Sum(m => (m - avg) * (m - avg)) / magnitudes.Length);

                List<Point> filtered = new List<Point>();
                List<Attitude> headPitchRoll = new List<Attitude>();
                for (int i = 0; i < raw.Count; i++)
                {
                    if (Math.Abs(magnitudes[i] - avg) < 2.5 * stdev)
                    {
                        filtered.Add(raw[i]);
                        headPitchRoll.Add(new Attitude(dataStore[i].Heading, dataStore[i].Pitch, dataStore[i].Roll));
                    }
                }

                raw = filtered;
                try
                {
                    EllipseFit ellipse = new EllipseFit();
                    // A failed fit shows an error and returns false with Offset unchanged.
                    fitSuccess = ellipse.Fit(raw, headPitchRoll);
					if (!fitSuccess)
					{
						MessageBox.Show("Insufficient calibration data.\r\n\r\nPlease rerun the calibration.", "Compass Calibration", MessageBoxButton.OK, MessageBoxImage.Error);
						return false;
					}

                    // Only X and Y come from the ellipse center; Z keeps the prevOffset value, so
                    // a 2D run preserves the stored vertical offset.
                    Offset = new[] { -ellipse.Center[0], -ellipse.Center[1], prevOffset[2] };
                    InvalidateFilteredCache();
                    // The coverage check runs against the new offset and sets the LED; on failure
                    // Offset already holds the new values when false is returned.
                    if (!Check2DDistribution(Offset))
                    {
                        MessageBox.Show("Incomplete calibration data.\r\n\r\nPlease rerun the calibration.", "Compass Calibration", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }

						// Fetch filtered data used for final analysis
						raw = GetFilteredData();
                    // Quality uses the data filtered against the new offset.
                    CalculateNormals2D(ellipse, raw, updateGraphs);
                    PegoExtension.Reset(graphQuality);

                    // The fitted ellipse goes into subset 1 after each successful 2D fit.
                    PesgoExtension.MakeEllipse(graph2D, 1, ellipse.Ellipse);

                        PesgoExtension.Reset(graph2D);

				}
                catch (System.Exception)
                {
                }
            }

            return fitSuccess;
        }

        private void buttonUpdate_Click(object sender, EventArgs e)
		{
			// Any LED color but green asks for confirmation first.
			if (ledStatus.ColorOn != Colors.Green)
			{
				if (MessageBox.Show("Please be aware that the calibration\r\nresult is not optimal.\r\n\r\nAre you sure you want to update?", "Compass calibration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No)
					return;
			}
			Mouse.OverrideCursor = Cursors.Wait;
			SetCompassOffset();
			// isUpdated follows the write result, so after a failed write Window_Closing still
			// restores prevOffset.
			isUpdated = offsetStored;
			Mouse.OverrideCursor = null;
			if (!offsetStored) return;
			buttonUpdate.IsEnabled = false;
			// Offsets are shown rounded to whole numbers.
			string msg = $"Xoffset = {Offset[0]:0}, Yoffset = {Offset[1]:0}, Zoffset = {Offset[2]:0}";
			MessageBox.Show("Compass offset values saved to instrument.\r\n\r\n" + msg, "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        
        private void SetCompassOffset()
		{
			// Cleared first so callers see false after any early return or error.
			offsetStored = false;
			if (instrument == null)
			{
				MessageBox.Show("No instrument connected.", "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}
			try
			{
				instrument.SetCompassOffset(Offset);
				// After a successful write prevOffset matches the instrument, so a later close
				// writes back this same value.
				Offset.CopyTo(prevOffset, 0);
				offsetStored = true;
			}
			catch (System.Exception ex)
			{
				string msg = ex.Message;
				// An error text mentioning SETDEFAULT,ALL or SETDEFAULT,CONFIG offers to reset and
				// save all instrument settings to defaults and retry the write; an exception from
				// the retry is not caught here and reaches the caller. Other errors only produce a
				// warning.
				if (msg.Contains("SETDEFAULT,ALL") || msg.Contains("SETDEFAULT,CONFIG"))
				{
					if (MessageBox.Show(msg + Environment.NewLine + ex.Message + Environment.NewLine + "Do you want set default configuration and try again?" + Environment.NewLine, "Compass calibration", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
					{
						instrument.GetBaseDriver<IBBPDriver>().Cmd.SetDefault(SettingType.ALL);
						instrument.GetBaseDriver<IBBPDriver>().Cmd.Save(SettingType.ALL);
						instrument.SetCompassOffset(Offset);
						Offset.CopyTo(prevOffset, 0);
						offsetStored = true;
					}
				}
				else
					MessageBox.Show(msg + Environment.NewLine + ex.Message, "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}

		// Async file playback: parses CompassCont lines directly (field order X Y Z, Heading, Pitch, Roll, AcclX..., RTCTemp, Orientation).
		// Task.Delay(1) is awaited every 10 accepted samples so the UI thread can process input events.
		public async Task<bool> LoadCompassContDataAsync(string filename, CancellationToken cancellationToken)
		{
			// Same thresholds as live capture: 40 samples in 3D, 20 in 2D.
			int minSamples = Mode3D ? minSamplesPerRegion3D : minSamplesPerRegion2D;
			// Fields are parsed with en-US rules, so '.' is the decimal separator whatever the
			// user's locale.
			var ci = new CultureInfo("en-US", false);
			// Lines with more than 13 fields carry one leading field that is skipped
			int idx = 0;
			try
			{
				using (StreamReader file = new StreamReader(filename))
				{
					// Check the calibration data each 200 records
					CheckInterval = 200;
					string line;
					while ((line = file.ReadLine()) != null)
					{
						// Allow cooperative cancellation between lines
						if (cancellationToken.IsCancellationRequested)
							break;

						// Empty lines and lines containing "%" or "OK" are skipped; any remaining
						// field that is not a number makes float.Parse throw, which ends the whole
						// load through the catch below.
						if (line.Contains("%") || line.Contains("OK") || line.Length == 0) continue;
						var values = line.Split(' ');

                        // Once a line with more than 13 fields has been seen, idx stays 1 for the
                        // rest of the file; lines with fewer than idx + 13 fields are ignored.
                        if (values.Length > 13)
                            idx = 1;
                        if (values.Length >= idx + 13)
						{
							var compass = new CompassCont
							{
                                
								X              = float.Parse(values[0 + idx], ci),
								Y              = float.Parse(values[1 + idx], ci),
								Z              = float.Parse(values[2 + idx], ci),
								Heading        = float.Parse(values[3 + idx], ci),
								Pitch          = float.Parse(values[4 + idx], ci),
								Roll           = float.Parse(values[5 + idx], ci),
								AcclX          = float.Parse(values[6 + idx], ci),
								AcclY          = float.Parse(values[7 + idx], ci),
								AcclZ          = float.Parse(values[8 + idx], ci),
								Acclg          = float.Parse(values[9 + idx], ci),
								Temperature    = float.Parse(values[10 + idx], ci),
								RTCTemp        = float.Parse(values[11 + idx], ci),
								Orientation    = float.Parse(values[12 + idx], ci)
							};

                            // Samples pass the same movement filter and tilt compensation as live
                            // data before being stored.
                            if (IsMoving(compass))
                            {
                                compass = ApplyTiltCompensation(compass);
                                dataStore.Add(compass);
                                // Run the ellipsoid fit every CheckInterval samples for 3D sensors (without redrawing graphs)
                                if (dataStore.Count % CheckInterval == 0 && dataStore.Count >= minSamples && Mode3D)
                                {
                                    // In 3D a silent fit runs every CheckInterval (200) samples,
                                    // followed by the octant check, which acts because the count
                                    // is a multiple of the interval.
                                    CalculateAndShowResults(updateGraphs: false);
                                    Check3DDistribution();
                                }

                                // In 3D the LED and quality label refresh on every sample once the
                                // minimum is reached, using the last periodic fit.
                                if( (dataStore.Count >= minSamples) && (Mode3D))
                                    UpdateQuality();

                                // The stored, compensated sample is plotted, with a redraw every
                                // tenth sample.
                                PopulateGraph(dataStore.Last(), dataStore.Count % 10 == 0); // update plot

                                // Yield every 10 samples so the WPF Dispatcher can process input events
                                // (e.g. clicking Stop mid-playback).
                                if (dataStore.Count % 10 == 0)
                                    await Task.Delay(1);
                            }
                        }
                    }

                    // Run a full fit for both 2D and 3D sensors after loading all data.
                    if (dataStore.Count >= minSamples)
                    {
                        // After the loop, also after a cancellation, a full fit with graphs runs
                        // when enough samples were read; 3D also draws the ellipsoid and forces a
                        // final octant check.
                        if (Mode3D)
                        {
                            CalculateAndShowResults(updateGraphs: true, removeOutliers: true, showEllipsoid: true);
                            Check3DDistribution(true);
                        }
                        else
                        {
                            CalculateAndShowResults(updateGraphs: true, removeOutliers: false, showEllipsoid: false);
                        }
                        UpdateQuality();
                    }

                    // Fewer than minSamples: plot raw data without fitting (nothing to fit yet)
                    if (dataStore.Count > 0 && dataStore.Count < minSamples)
                        PopulateGraph(dataStore.Last(), reset: true);
                }
			}
			catch (Exception ex)
			{
				// A read or parse error ends the load with a message and false; samples already
				// stored stay in dataStore.
				MessageBox.Show("Unable to read data file.\r\n\r\nDetails: " + ex.Message, "Compass Calibration",
				    MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
            return true;
		}

		public async Task<bool> TestCalculationsAsync()
		{
			// Playback works with or without an instrument.
			var dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Multiselect = false;
			if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				return false;

			// A zero offset and a fresh Prepare make playback independent of the previous run.
			Offset = new double[3];
			Prepare();
			// While playback runs, the data-file button acts as Stop; buttonDatafile_Click cancels
			// through fileLoadCts.
			buttonDatafile.Content = new AccessText { Text = Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.Stop") };
			isFilePlaybackRunning = true;
			fileLoadCts = new CancellationTokenSource();

			// On failure the button and flags are restored and false is returned without touching
			// the LED.
			if (!await LoadCompassContDataAsync(dlg.FileName, fileLoadCts.Token))
			{
				// Error already shown inside LoadCompassContDataAsync
				buttonDatafile.Content = new AccessText { Text = Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.LoadDataFile") };
				isFilePlaybackRunning = false;
				fileLoadCts.Dispose();
				fileLoadCts = null;
				buttonDatafile.IsEnabled = true;
				return false;
			}

			isFilePlaybackRunning = false;
			fileLoadCts.Dispose();
			fileLoadCts = null;
			buttonDatafile.Content = new AccessText { Text = Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.LoadDataFile") };
			buttonDatafile.IsEnabled = true;

			// A forced octant check, which returns at once in 2D, and a quality update settle the
			// LED; Update becomes available only with a connected instrument.
			Check3DDistribution(true);
			UpdateQuality();
			buttonUpdate.IsEnabled = instrument != null;

			return true;
		}
		#endregion

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// Raises PropertyChanged only when there is at least one subscriber.
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			// The check below runs only on the first render.
			if (showing) return;
			showing = true;

			try
			{
				if (instrument == null)
					return;

				// Only an instrument reporting measurement mode is interrupted: it is powered down
				// and, after a six-second wait on the UI thread, a break is sent; then Start is
				// enabled and the window is idle. Any exception is swallowed and leaves the
				// controls as they were.
				if (instrument.GetBaseDriver<IBBPDriver>().InquireState() != BBPState.MeasurementMode)
					return;

				Mouse.OverrideCursor = Cursors.Wait;
				instrument.GetBaseDriver<IBBPDriver>().Cmd.PowerDown();
				Thread.Sleep(6000);
				instrument.GetBaseDriver<IBBPDriver>().Cmd.Break();
				Mouse.OverrideCursor = null;
				buttonStart.IsEnabled = true;
				IsIdle = true;
			}
			catch (Exception)
			{
				// DO NOTHING
			}
		}

		private async void buttonDatafile_Click(object sender, RoutedEventArgs e)
		{
			// If data load is running, cancel it and let the async method finalize UI
			if (isFilePlaybackRunning)
			{
				// While playback runs this click only requests cancellation; the loader stops at
				// its next line, still runs its final fit, and TestCalculationsAsync restores the
				// button.
				fileLoadCts?.Cancel();
				return;
			}

			// Otherwise a new playback starts.
			await TestCalculationsAsync();
		}

		private void buttonSetDefaults_Click(object sender, EventArgs e)
		{
			if (instrument == null)
			{
				MessageBox.Show("No instrument connected.", "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Warning);
				return;
			}

			// 3D resets all three offsets; 2D resets X and Y and keeps the current Z.
			if (MessageBox.Show(Mode3D ? "This will reset the compass offset to zero.\r\n\r\nAre you sure?" : "This will reset the horizontal compass offsets to zero.\r\n\r\nAre you sure?", "Compass calibration", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				return;

			Mouse.OverrideCursor = Cursors.Wait;
			Offset = Mode3D ? new double[3] : new double[] { 0, 0, Offset[2] };
			SetCompassOffset();
			Mouse.OverrideCursor = null;
			// isUpdated is not set here, but SetCompassOffset has already made prevOffset equal to
			// the written values, so a later close writes back the same offsets.
			if (!offsetStored) return;
			string msg = $"Xoffset = {Offset[0]:0}, Yoffset = {Offset[1]:0}, Zoffset = {Offset[2]:0}";
			MessageBox.Show("Compass offset values updated.\r\n\r\n" + msg, "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Information);
		}
	}

}
