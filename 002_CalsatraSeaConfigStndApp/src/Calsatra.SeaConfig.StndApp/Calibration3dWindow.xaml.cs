/*
 * Runs a compass hard-iron calibration window. It streams magnetometer samples from an instrument,
 * or loads them from a file, and plots them. It fits an ellipse (2D) or an ellipsoid (3D) to the
 * samples and turns the negated fit centre into X/Y/Z offsets that the user can write back to the
 * instrument. Init must run first: it supplies the instrument, starts the fiber and saves the
 * instrument's syntax type, which is restored on stop and on close. Samples arrive on the fiber,
 * are marshalled to the UI thread and collected in dataStore, which feeds the plots, the coverage
 * checks, the fit and the quality chart. The status LED colour carries the quality verdict: it
 * decides whether Update is enabled after a stop and whether Update asks for confirmation.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using MathNet.Numerics.LinearAlgebra;
using Calsatra.Core.Common;
using Calsatra.Core.Common.Shapes;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.Driver.Instrument;
using Calsatra.Windows.Calibrator;
using Calsatra.SeaConfig.Core;
using Retlang.Fibers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SysMath = System.Math;
using Color = System.Drawing.Color;
using Point = Calsatra.Core.Common.Shapes.Point;

namespace Calsatra.SeaConfig.StndApp
{
	public partial class Calibration3dWindow : Window, INotifyPropertyChanged
	{
		/// <summary>
		/// Set on the first ContentRendered so the instrument power-down check runs only once per
		/// window.
		/// </summary>
		private bool showing;
		/// <summary>
		/// Number of samples between 3D coverage checks. A run starts at 100, drops to 50 after the
		/// first successful check, and file loading sets it to 200.
		/// </summary>
		private int CheckInterval = 100;
		/// <summary>
		/// A 3D octant counts as covered once it holds at least this many samples.
		/// </summary>
		private const int minSamples = 1;
		/// <summary>
		/// Number of covered octants needed before a 3D check fits and grades the data. It starts
		/// at all 8 and is relaxed to 2 once that has been reached, so later checks refit more
		/// often.
		/// </summary>
		private int minOctants = 8;
		/// <summary>
		/// Cap on stored samples; both subscriptions ignore data once dataStore holds this many,
		/// and the graphs are initialised with this capacity.
		/// </summary>
		private const int maxPoints = 5000;
		/// <summary>
		/// Declared as an iteration cap; the iteration counter below is only incremented by the 3D
		/// fit and is reset on each start.
		/// </summary>
		private const int maxIterations = 5;
		private int iterationCount;
		/// <summary>
		/// Per-axis change in offset below which CheckConvergence treats a component as converged.
		/// </summary>
		private const double Threshold = 0.1;
		/// <summary>
		/// Annotation handle returned by the 3D graph and passed back on the next DrawVector call,
		/// so each call replaces the previous vector instead of adding one.
		/// </summary>
		private int annotation;
		private IInstrument instrument;
		/// <summary>
		/// Syntax type the instrument had when Init ran; restored when measuring stops and when the
		/// window closes.
		/// </summary>
		private SyntaxType syntaxType;
		/// <summary>
		/// Open recording file; non-null only between StartDataRecording and StopDataRecording.
		/// </summary>
		private StreamWriter stream;
		private CompassCont compass = new CompassCont();
		private CoreContext coreContext;
		private readonly Pe3do graph3D;
		private readonly Pesgo graph2D;
		private readonly Pego graphQuality;
		/// <summary>
		/// Subscription callbacks run on this fiber, not on the UI thread, so they must marshal
		/// through the Dispatcher before touching dataStore's contents or the graphs.
		/// </summary>
		private IFiber fiber = new PoolFiber();
		/// <summary>
		/// Cleared before each run or file load; PopulateGraph uses it to scale the graph only from
		/// the first sample.
		/// </summary>
		private bool scaled;
		private bool isIdle = true;
		private bool dataRecording;
		private bool show3D;
		private bool mode3D;
		private bool calibrate;
		private string qualityText = "Est. error (deg)";
		private string qualityValue = "---";
		private string instructions = "Instructions...";
		/// <summary>
		/// Offsets added to raw X/Y/Z readings to centre them. They are the negated centre of the
		/// last fit, or the values read from the instrument.
		/// </summary>
		private double[] offset = new double[3];
		/// <summary>
		/// Every sample of the current run or loaded file, in arrival order; cleared on start, on
		/// stop and in ClearData.
		/// </summary>
		private readonly List<CompassCont> dataStore = new List<CompassCont>();
		/// <summary>
		/// -1 means no estimate yet. CheckDistribution compares it with 20 degrees, so an unset
		/// value does not block the first 3D fit.
		/// </summary>
		private double headingError = -1;
		private IDisposable compassDataSubscriber;
		private IDisposable lineDataSubscriber;
		/// <summary>
		/// Set only when the last SetCompassOffset call reached the instrument without an error;
		/// buttonUpdate_Click shows the success message only when it is true.
		/// </summary>
		private bool offsetStored;

		// ----------------------------------------------------------------------------
		public Calibration3dWindow()
		{
			this.InitializeComponent();
			this.DataContext = this;
			this.graph3D = new Pe3do();
			this.graph2D = new Pesgo();
			this.graphQuality = new Pego();
		}

		// ----------------------------------------------------------------------------
		public void Init(IInstrument instrument, CoreContext coreContext)
		{
			// Copies the tooltip setting from the shared context onto this window before anything
			// else reads coreContext.
			this.SetValue(Calsatra.Windows.Common.ToolTipBehavior.ToolTipEnabledProperty, coreContext.EnableTooltips);

			// The fiber must be running before buttonStart_Click subscribes to the instrument
			// channels with it.
			this.fiber.Start();
			this.instrument = instrument;
			this.Calibrate = true;
			// Without an instrument only file-based testing through the data-file button is
			// possible.
			this.buttonStart.IsEnabled = (instrument != null);
			this.buttonUpdate.IsEnabled = false;
			this.IsIdle = true;
			this.ledStatus.IsActive = true;
			// Red is the "not yet acceptable" state; on stop, buttonUpdate stays disabled while
			// the LED is red.
			this.ledStatus.ColorOn = Colors.Red;
			this.coreContext = coreContext;
			if (instrument != null)
			{
				// Avoid that we are writing syntax files
				this.syntaxType = instrument.SyntaxType;
				// Each Start sets Normal again, and the saved value is put back on Stop and in
				// Window_Closing.
				instrument.SyntaxType = SyntaxType.Normal;
			}
		}

		// ----------------------------------------------------------------------------
		public bool IsIdle
		{
			get { return this.isIdle; }
			set
			{
				this.isIdle = value;
				this.OnPropertyChanged("IsIdle");
			}
		}

		// ----------------------------------------------------------------------------
		public bool DataRecording
		{
			get { return this.dataRecording; }
			set
			{
				this.dataRecording = value;
				this.OnPropertyChanged("DataRecording");
			}
		}

		// ----------------------------------------------------------------------------
		public string QualityText
		{
			get { return this.qualityText; }
			set
			{
				this.qualityText = value;
				this.OnPropertyChanged("QualityText");
			}
		}

		// ----------------------------------------------------------------------------
		public string QualityValue
		{
			get { return this.qualityValue; }
			set
			{
				this.qualityValue = value;
				this.OnPropertyChanged("QualityValue");
			}
		}

		// ----------------------------------------------------------------------------
		public bool Show3D
		{
			get { return this.show3D; }
			set
			{
				this.show3D = value;
				this.OnPropertyChanged("Show3D");
			}
		}

		// ----------------------------------------------------------------------------
		public bool Mode3D
		{
			get { return this.mode3D; }
			set
			{
				this.mode3D = value;
				this.OnPropertyChanged("Mode3D");
			}
		}

		public bool Calibrate
		{
			get { return this.calibrate; }
			set
			{
				this.calibrate = value;
				this.OnPropertyChanged("Calibrate");
			}
		}

		// ----------------------------------------------------------------------------
		public string Instructions
		{
			get { return this.instructions; }
			set
			{
				this.instructions = value;
				this.OnPropertyChanged("Instructions");
			}
		}

		// ----------------------------------------------------------------------------

		public double[] Offset
		{
			get { return this.offset; }
			set
			{
				this.offset = value;
				this.OnPropertyChanged("Offset");
			}
		}

		// ----------------------------------------------------------------------------
		public double HeadingError
		{
			get { return this.headingError; }
			set
			{
				this.headingError = value;
				this.OnPropertyChanged("HeadingError");
			}
		}

		// ----------------------------------------------------------------------------
		public CompassCont Compass
		{
			get { return this.compass; }
			set
			{
				this.compass = value;
				this.OnPropertyChanged("Compass");
			}
		}

		// ----------------------------------------------------------------------------
		private void Window_Closing(object sender, CancelEventArgs e)
		{
			// The stop, unsubscribe, fiber dispose and syntax restore steps run only with an
			// instrument; the graphs are disposed in every case.
			if (this.instrument != null)
			{
				if (this.instrument.Deployed)
				{
					// A deployed instrument is still measuring, so it is stopped before the
					// subscriptions are torn down.
					this.instrument.Stop(false);
				}
				if (this.compassDataSubscriber != null) compassDataSubscriber.Dispose();
				if (this.lineDataSubscriber != null) lineDataSubscriber.Dispose();
				this.fiber.Dispose();
				this.instrument.SyntaxType = syntaxType;
			}
			if (this.graph2D != null) this.graph2D.Dispose();
			if (this.graph3D != null) this.graph3D.Dispose();
			if (this.graphQuality != null) this.graphQuality.Dispose();
		}

		// ----------------------------------------------------------------------------
		private void StartDataRecording()
		{
			// Opens the file only once per run, and only when the user enabled recording. The name
			// carries the local start time to the second, for example
			// CompCalib_20240101T120000.txt.
			if (this.stream != null || !this.DataRecording) return;
			string path = System.IO.Path.Combine(this.coreContext.OnlineDataPath,
				"CompCalib_" + DateTime.Now.ToString("yyyyMMddTHHmmss") + ".txt");
			this.stream = new StreamWriter(path);
		}

		// ----------------------------------------------------------------------------
		private void StopDataRecording()
		{
			// Closes and forgets the stream only while recording is still enabled.
			if (this.stream == null || !this.DataRecording) return;
			this.stream.Close();
			this.stream = null;
		}

		// ----------------------------------------------------------------------------
		private void DoDataRecording(CompassCont data)
		{
			if (this.stream == null || !this.DataRecording) return;
			// Writes one semicolon-separated line using the current culture's number format.
			// LoadCsvData reads back the first six fields of this layout.
			this.stream.WriteLine(data.X.ToString() + ";" +
				data.Y.ToString() + ";" +
				data.Z.ToString() + ";" +
				data.Heading.ToString() + ";" +
				data.Pitch.ToString() + ";" +
				data.Roll.ToString() + ";" +
				data.Orientation.ToString()
			);
		}

		// ----------------------------------------------------------------------------
		private void DoDataRecording(string data)
		{
			if (this.stream == null || !this.DataRecording) return;
			// Raw line data containing "OK" is left out of the recording.
			if (data.Contains("OK")) return;
			this.stream.WriteLine(data);
		}

		// ----------------------------------------------------------------------------
		private void buttonStart_Click(object sender, EventArgs e)
		{
			if (this.instrument == null)
			{
				MessageBox.Show("Instrument not connected.", "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Hand);
				return;
			}
			// The button toggles: a deployed instrument means a run is in progress and this click
			// stops it, otherwise the click starts a run.
			if (this.instrument.Deployed) // stop it
			{
				this.instrument.Stop(false);
				this.instrument.SyntaxType = this.syntaxType;
				this.compassDataSubscriber.Dispose();
				this.lineDataSubscriber.Dispose();
				// In 2D the fit runs only once, at stop; in 3D it has already run during
				// CheckDistribution.
				if (!this.Mode3D)
				{
					this.CalculateAndShowResults();
				}
				// The samples are dropped after the results are computed, so the graphs keep their
				// last state but a new fit needs new data.
				this.dataStore.Clear();
				this.buttonStart.Content = "Start";
				// Update is offered only in calibrate mode and only when the result left the LED
				// yellow or green.
				if (this.Calibrate)
				{
					this.buttonUpdate.IsEnabled = true;
					if (this.ledStatus.ColorOn == Colors.Red)
					{
						this.buttonUpdate.IsEnabled = false;
					}
				}
				else
				{
					this.buttonUpdate.IsEnabled = false;
				}
				this.buttonDatafile.IsEnabled = true;
				this.IsIdle = true;
				this.StopDataRecording();
			}
			else // start it
			{
				this.instrument.SyntaxType = SyntaxType.Normal;

				// A run starts from zero offsets. In calibrate mode these zeros are written to the
				// instrument. Otherwise the instrument's stored offsets are read back and used to
				// centre the samples.
				this.Offset = new double[3];
				if (this.Calibrate)
				{
					this.SetCompassOffset();
				}
				else
				{
					this.Offset = this.instrument.GetCompassOffset();
				}

				this.StartDataRecording();

				this.QualityValue = "---";
				this.ledStatus.ColorOn = Colors.Red;

				this.iterationCount = 0;
				// Restores the 3D coverage thresholds that an earlier successful check relaxed.
				this.CheckInterval = 100;
				this.minOctants = 8;

				this.ClearData();
				this.scaled = false;
				// The maxPoints check runs twice: first on the fiber to avoid queuing needless UI
				// work, then on the UI thread because queued callbacks may already have filled the
				// store. The graph is redrawn only on every 10th sample.
				this.compassDataSubscriber = instrument.CompassDataChannel.Subscribe(this.fiber, args =>
				{
					if (dataStore.Count >= maxPoints) return;
					this.Dispatcher.BeginInvoke(new Action(() =>
					{
						if (dataStore.Count >= maxPoints) return;
						dataStore.Add(args.CompassData);
						this.CheckDistribution();
						this.PopulateGraph(args.CompassData, (dataStore.Count % 10) == 0);
					}));
				});
				// Line data is only written to the recording file; it adds nothing to dataStore.
				this.lineDataSubscriber = instrument.LineDataChannel.Subscribe(this.fiber, args =>
				{
					if (dataStore.Count >= maxPoints) return;
					DoDataRecording(args.LineData);
				});

				this.instrument.StartMeasureCompass((byte)2, "", false);
				this.buttonStart.Content = "Stop";
				this.ledStatus.ColorOn = Colors.Red;
				this.buttonUpdate.IsEnabled = false;
				this.buttonDatafile.IsEnabled = false;
				this.IsIdle = false;
			}

		}

		// ----------------------------------------------------------------------------
		private bool CheckConvergence(double[] newOffset)
		{
			double[] deltaOffset = new double[this.Offset.Length];
			bool allConverged = true;
			for (int ii = 0; ii < deltaOffset.Length; ii++)
			{
				deltaOffset[ii] = SysMath.Abs(newOffset[ii] - this.Offset[ii]);
				// A single axis at or above Threshold makes the whole result unconverged.
				allConverged &= (deltaOffset[ii] < Threshold);
			}

			// When a change in the instrument's hard-iron offsets only caused the compass bias error to change by this much:
			double biasChange = deltaOffset.Max() * 5;
			// Take the left-over error as coming from the soft iron distortion, which is the lower bound of the achievable accuracy, 
			// i.e. we figure out the error supposing the soft iron correction is perfect.
			// The reasoning is if the soft iron is not perfect, then the ambiguity from the bias and the soft iron correction increases the error.
			// 
			// The geometry used here was determined by observations. Each CCW rotation of 90 deg away 
			// from the ideal measurement circle yeilded 550 counts change in measurement magnitude (at least around the North/224 compass direction).
			double gainError = 550.0 * SysMath.Cos(70d * SysMath.PI / 180d);
			HeadingError = SysMath.Sqrt(2) * biasChange / gainError * 180 / SysMath.PI;

			QualityValue = "---";
			// Values above 20 and below 2 are shown only as bounds. A value of exactly 0 or less
			// leaves "---".
			if (HeadingError > 20d) QualityValue = "> 20";
			else if (HeadingError < 2d) QualityValue = "< 2"; // only low values shown
			else if (HeadingError > 0d) QualityValue = HeadingError.ToString("0.#");
			return allConverged;
		}

		// ----------------------------------------------------------------------------
		private void CheckDistribution()
		{
			if (!this.Mode3D) return;

			int[] octants = new int[8];
			// With 100 samples between checks, the check runs at 100, 200 and so on, and rescans
			// the whole store each time.
			if ((dataStore.Count % this.CheckInterval) == 0)
			{
				foreach (CompassCont kk in dataStore)
				{
					float x = kk.X + (float)this.Offset[0];
					float y = kk.Y + (float)this.Offset[1];
					float z = kk.Z + (float)this.Offset[2];
					int octant = GetOctant(x, y, z);
					octants[octant]++;
				}
				int kount = 0;
				foreach (int oc in octants)
				{
					if (oc >= minSamples)
					{
						kount++;
					}
				}
				if (kount >= minOctants)
				{
					if (HeadingError > 20d)
					{
						this.ledStatus.ColorOn = Colors.Red;
					}
					else
					{
						// This decision is not primary, only status indicator now!
						bool allConverged = CalculateAndShowResults();
						this.ledStatus.ColorOn = allConverged ? Colors.Green : Colors.Yellow;
					}

					// After the first full-coverage pass the bar is lowered, so later checks refit
					// every 50 samples with only 2 covered octants needed.
					this.minOctants = 2;
					this.CheckInterval = 50;
				}
			}
		}

		// ----------------------------------------------------------------------------
		private bool Check2DDistribution(double[] Offset)
		{
			List<Point> points = dataStore.Select(x => new Point(x.X, x.Y, x.Z)).ToList();
			double xvar = points.Select(p => p.X).ToArray().Var();
			double yvar = points.Select(p => p.Y).ToArray().Var();
			int[] quadrants = new int[4];
			foreach (CompassCont kk in dataStore)
			{
				float x = kk.X + (float)Offset[0];
				float y = kk.Y + (float)Offset[1];

				// Maps signs to 0..3 with X as bit 0 and Y as bit 1. Integer division makes a zero
				// coordinate count as negative; for example x=5, y=0 gives 1+0 = quadrant 1.
				int quad = ((Math.Sign(x) + 1) / 2) + ((Math.Sign(y) + 1) / 2) * 2;
				quadrants[quad]++;
			}
			int kount = 0;
			// These locals shadow the class fields of the same names with 2D-specific limits.
			int minOctants = 4;
			int minSamples = 10;
			foreach (int oc in quadrants)
			{
				if (oc >= minSamples)
				{
					kount++;
				}
			}
			if (kount >= minOctants && xvar > 10.0 && yvar > 10.0)
			{
				this.ledStatus.ColorOn = Colors.Green;
				return true;
			}
			else
			{
				this.ledStatus.ColorOn = Colors.Red;
				return false;
			}
		}

		// ----------------------------------------------------------------------------
		private int GetOctant(float x, float y, float z)
		{
			int octant = ((Math.Sign(x) + 1) / 2) + ((Math.Sign(y) + 1) / 2) * 2 +
				((Math.Sign(z) + 1) / 2) * 4;
			return octant;
		}

		// ----------------------------------------------------------------------------
		private void DrawGrid(int subset, float xmax, float ymax, float zmax)
		{
			// XY plane
			float z = 0.0f;
			float x = -xmax;
			while (x <= xmax)
			{
				float y = -ymax;
				while (y <= ymax)
				{
					this.graph3D.PassData(subset, new float[] { x }, new float[] { y }, new float[] { z },
						true);
					y += ymax * 2 / 10;
				}
				x += xmax * 2 / 10;
			}
			// YZ
			subset++;
			float y1 = 0.0f;
			x = -xmax;
			while (x <= xmax)
			{
				z = -zmax;
				while (z <= zmax)
				{
					this.graph3D.PassData(subset, new float[] { x }, new float[] { y1 }, new float[] { z },
						true);
					z += zmax * 2 / 10;
				}
				x += xmax * 2 / 10;
			}
			// XZ
			subset++;
			float x1 = 0.0f;
			z = -zmax;
			while (z <= zmax)
			{
				float y = -ymax;
				while (y <= ymax)
				{
					this.graph3D.PassData(subset, new float[] { x1 }, new float[] { y }, new float[] { z },
						true);
					y += ymax * 2 / 10;
				}
				z += zmax * 2 / 10;
			}
		}

		// ----------------------------------------------------------------------------
		public void PopulateGraph(CompassCont compass, bool reset = true)
		{
			this.Compass = compass;
			float x = this.Compass.X;
			float y = this.Compass.Y;
			float z = this.Compass.Z;

			if (this.Mode3D)
			{
				if (!this.scaled)
				{
					// Scaling happens only for the first sample after a clear, because scaled is
					// set to true at the end of this method.
					this.SetScaling(0, x, y, z);
				}
				int subset = 0;
				this.graph3D.PassData(subset, new float[] { x }, new float[] { y }, new float[] { z },
					true);
				this.annotation = this.graph3D.DrawVector(x, y, z, System.Drawing.Color.Red, this.annotation);
				if (reset)
				{
					this.graph3D.Reset();
				}
			}
			else
			{
				// With a live instrument the 2D scale set in Prepare2DCalibration is kept. Without
				// one (file testing), the first sample picks ±3000 when its magnitude exceeds 500
				// and ±500 otherwise.
				if (this.instrument == null && !this.scaled)
				{
					if (Math.Sqrt(x * x + y * y + z * z) > 500)
					{
						this.graph2D.SetScaling(-3000, 3000, -3000, 3000);
					}
					else
					{
						this.graph2D.SetScaling(-500, 500, -500, 500);
					}
				}
				this.graph2D.PassData(0, new float[] { x }, new float[] { y },
					true);
				if (reset) this.graph2D.Reset();
			}
			this.scaled = true;
			// The quality trace is the magnitude divided by 100, so a 300-count vector plots as 3
			// on a chart scaled to ±10.
			float qual = (0.01f) * (float)Math.Sqrt(x * x + y * y + z * z);
			this.graphQuality.PassData(0, new float[] { qual }, true);
			if (reset) this.graphQuality.Reset();
		}

		// ----------------------------------------------------------------------------
		public double[] PitchRollTransform(double[] xyz, double pitch, double roll)
		{
			CoordinateTransformation transformer = new CoordinateTransformation();
			transformer.Heading = 90;
			transformer.Pitch = pitch;
			transformer.Roll = roll;
			return transformer.ToEnu(CoordinateSystem.Xyz, xyz, 3);
		}

		// ----------------------------------------------------------------------------
		public void SetScaling(int subset, float x, float y, float z)
		{
			// Returns without scaling while the subset is empty. Otherwise the range is three
			// times the horizontal magnitude: x=300, y=400 gives 500 and then ±1500.
			if (this.graph3D.Count(subset) == 0) return;
			double scale = Math.Sqrt(x*x + y*y);
			scale = Math.Round(scale + 2*scale);
			if (this.Mode3D)
			{
				this.graph3D.SetScaling(-scale, scale, -scale, scale, -scale, scale);
			}
			else
			{
				this.graph2D.SetScaling(-scale, scale, -scale, scale);
			}
		}

		// ----------------------------------------------------------------------------
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			// Loading always starts in 2D. The instrument's stored offsets are then read so the
			// display shows what is currently saved.
			this.Mode3D = false; // 3D calibration disabled for now
			if (this.instrument != null)
			{
				this.Offset = this.instrument.GetCompassOffset();
			}
		}

		// ----------------------------------------------------------------------------
		private void Prepare2DCalibration()
		{
			// tune texts, positions and instructions
			this.QualityText = "Est. error (deg)";
			this.Instructions = "1. Press Start.\r\n" +
				"2. Rotate slowly at least\r\n" +
				"   360 degrees around the Z-axis.\r\n" +
				"3. Press Stop.\r\n" +
				"4. Press Update to save offsets.\r\n";
			this.labelZoffset.Visibility = Visibility.Collapsed;
			this.valueZoffset.Visibility = Visibility.Collapsed;

			// configure graph
			this.GraphPanel.Controls.Remove(this.graph3D);
			this.GraphPanel.Controls.Add(this.graph2D);
			this.graph2D.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graph2D.Location = new System.Drawing.Point(3, 3);
			this.graph2D.Name = "graph";
			this.graph2D.Size = new System.Drawing.Size(428, 411);
			this.graph2D.TabIndex = 1;
			this.graph2D.Text = "graph";

			this.graph2D.Initialize2D(2, maxPoints);
			// With an AHRS installed the plot is scaled to ±3000, otherwise to ±500.
			if (this.instrument != null && this.instrument.IsAhrsInstalled())
			{
				this.graph2D.SetScaling(-3000, 3000, -3000, 3000);
			}
			else
			{
				this.graph2D.SetScaling(-500, 500, -500, 500);
			}
			this.graph2D.SetSubsetProperties(0, "Mxyz", Color.CornflowerBlue,
				SGraphPlottingMethods.Point,
				PointType.DotSolid, LineType.MediumSolid);
			this.graph2D.SetSubsetProperties(1, "Ellipse Fit", Color.LimeGreen,
				SGraphPlottingMethods.Line,
				PointType.DotSolid, LineType.MediumSolid);
			this.graph2D.Reset();
		}

		// ----------------------------------------------------------------------------
		private void Prepare3DCalibration()
		{
			// tune texts, positions and instructions
			this.QualityText = "Est. error (deg)";
			this.Instructions = "1. Press Start.\r\n" +
				"2. Move and rotate slowly\r\n" +
				"   in all directions.\r\n" +
				"3. Press Stop.\r\n" +
				"4. Press Update to save offsets.\r\n";
			this.labelZoffset.Visibility = Visibility.Visible;
			this.valueZoffset.Visibility = Visibility.Visible;

			// configure graph
			this.GraphPanel.Controls.Remove(this.graph2D);
			this.GraphPanel.Controls.Add(this.graph3D);
			this.graph3D.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graph3D.Location = new System.Drawing.Point(3, 3);
			this.graph3D.Name = "graph";
			this.graph3D.Size = new System.Drawing.Size(428, 411);
			this.graph3D.TabIndex = 1;
			this.graph3D.Text = "graph";

			this.graph3D.Initialize(2, maxPoints, true);
			this.graph3D.SetSubsetProperties(0, "Mxyz", Color.CornflowerBlue,
				ThreeDGraphPlottingMethods.One,
				PointType.DotSolid, LineType.MediumSolid);
			this.graph3D.SetSubsetProperties(1, "Ellipsoid Fit", Color.LimeGreen,
				ThreeDGraphPlottingMethods.One,
				PointType.DotSolid, LineType.ThinSolid);
			this.graph3D.SetScaling(-1000, 1000, -1000, 1000, -1000, 1000);
			this.graph3D.PeFunction.Reinitialize();
			// Stores the annotation handle that PopulateGraph later passes to DrawVector.
			this.annotation = this.graph3D.UpdateAxisAnnotations(
				Color.Yellow, (GraphAnnotationType)39, 0);
			this.graph3D.Reset();
		}

		// ----------------------------------------------------------------------------
		private void PrepareQualityChart()
		{
			// configure graph
			this.QualityPanel.Controls.Remove(this.graphQuality);
			this.QualityPanel.Controls.Add(this.graphQuality);
			this.graphQuality.Dock = System.Windows.Forms.DockStyle.Fill;
			this.graphQuality.Location = new System.Drawing.Point(3, 3);
			this.graphQuality.Name = "graph";
			this.graphQuality.Size = new System.Drawing.Size(428, 411);
			this.graphQuality.TabIndex = 1;
			this.graphQuality.Text = "graph";

			// Subset 0 receives raw magnitudes from PopulateGraph. Subset 1 receives
			// offset-corrected magnitudes from CalculateCorrectedNormals.
			this.graphQuality.InitializeQuality(2, maxPoints);
			this.graphQuality.SetScaling(-10, 10, true);
			this.graphQuality.SetSubsetProperties(0, "Normals", Color.Red,
				GraphPlottingMethods.Line,
				PointType.DotSolid, LineType.MediumSolid);
			this.graphQuality.SetSubsetProperties(1, "Corrected Normals", Color.Blue,
				GraphPlottingMethods.Line,
				PointType.DotSolid, LineType.MediumSolid);
			this.graphQuality.Reset();
		}

		// ----------------------------------------------------------------------------
		private void Prepare()
		{
			if (this.Mode3D)
			{
				this.Prepare3DCalibration();
			}
			else
			{
				this.Prepare2DCalibration();
			}
			this.PrepareQualityChart();
		}

		// ----------------------------------------------------------------------------
		private void radioButton_Checked(object sender, EventArgs e)
		{
			this.Prepare();
		}

		// ----------------------------------------------------------------------------
		private void ClearData()
		{
			this.dataStore.Clear();
			if (this.Mode3D)
			{
				this.graph3D.ClearSubset(0);
				this.graph3D.ClearSubset(1);
			}
			else
			{
				this.graph2D.ClearSubset(0);
				this.graph2D.ClearSubset(1);
			}
			this.graphQuality.ClearSubset(0);
			this.graphQuality.ClearSubset(1);
		}

		// ----------------------------------------------------------------------------
		private void CalculateCorrectedNormals()
		{
			float[] qual = dataStore
				.Select(x => new Calsatra.Core.Common.Shapes.Point(
					x.X + this.Offset[0],
					x.Y + this.Offset[1],
					x.Z + this.Offset[2]))
				.Select(p => 0.01f * (float)Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z))
				.ToArray();
			this.graphQuality.PassData(1, qual, false);
		}

		// ----------------------------------------------------------------------------
		private bool CalculateAndShowResults()
		{
			// Taking care of the practical outcome of ellipses/ellipsoids being fit to our points, instead of strictly confessing to data.
			// We don't want to pass the heading based on something when we have insufficient vector fill.
			List<Calsatra.Core.Common.Shapes.Point> points = dataStore.Select(x => new Calsatra.Core.Common.Shapes.Point(x.X, x.Y, x.Z)).ToList();
			// This calibrator instance is not used further below.
			CompassCalibrator compassCalibrator = new CompassCalibrator(points);

			bool allConverged = false;
			// Fewer than 8 samples gives no fit and a false result.
			if (points.Count < 8) return false;
			if (this.Mode3D)
			{
				EllipsoidFit fit = new EllipsoidFit();
                fit.Fit(points);
                this.iterationCount++;
                double[] newOffset = new double[]{ -fit.center[0], -fit.center[1], -fit.center[2] };
                // Convergence is measured against the previous Offset, which is replaced only a
                // few lines later.
                allConverged = CheckConvergence(newOffset);

                this.graph3D.SetSubsetProperties(1, "Ellipsoid Fit", Color.LimeGreen,
                                ThreeDGraphPlottingMethods.One,
                                PointType.DotSolid, LineType.ThinSolid);
                Ellipsoid ell = new Ellipsoid(new Calsatra.Core.Common.Shapes.Point(fit.center[0], fit.center[1], fit.center[2]),
                                                new Calsatra.Core.Common.Shapes.Point(fit.radii[0], fit.radii[1], fit.radii[2]));
                this.graph3D.MakeScatterEllipsoid(1, ell);
                this.graph3D.Reset();
                // The offset is the negated fitted centre, so adding it to a reading moves the
                // ellipsoid centre to the origin.
                this.Offset = new double[] { -fit.center[0], -fit.center[1], -fit.center[2] };

                CalculateCorrectedNormals();
            }
            else  //-----------------------------------------------------------------------
            {
                List<Calsatra.Core.Common.Shapes.Attitude> attitudes = dataStore.Select(x => new Attitude(x.Heading, x.Pitch, x.Roll)).ToList();

                try
                {
                    EllipseFit fit = new EllipseFit();
                    // The 2D fit also takes each sample's heading, pitch and roll; its return
                    // value is the convergence result.
                    allConverged = fit.Fit(points, attitudes);

                    this.ledStatus.ColorOn = allConverged ? Colors.Green : Colors.Yellow;

                    this.QualityValue = "---";
                    this.HeadingError = fit.HeadingError;
                    // In 2D the bound is 10 degrees, which also forces the LED red; values from 2
                    // up to 10 are shown with one decimal.
                    if (this.HeadingError > 10d)
                    {
                        this.ledStatus.ColorOn = Colors.Red;
                        this.QualityValue = "> 10";
                    }
                    else if (this.HeadingError < 2d) this.QualityValue = "< 2"; // only low values shown
                    else if (this.HeadingError > 0d) this.QualityValue = this.HeadingError.ToString("0.#");

                    // Only X and Y are fitted in 2D, so the Z offset is set to zero.
                    this.Offset = new double[] { -fit.Center[0], -fit.Center[1], 0 };
                    CalculateCorrectedNormals();
                    this.graph2D.MakeEllipse(1, fit.Ellipse);
                    this.graph2D.Reset();
                    // A fit with poor quadrant coverage reports false even when EllipseFit
                    // converged.
                    if (!Check2DDistribution(this.Offset)) return false;
                }
                catch (Exception) { }
            }
            return allConverged;
        }

        // ----------------------------------------------------------------------------
        private void buttonUpdate_Click(object sender, EventArgs e)
        {
            // Yellow or red results can still be saved, but only after the user confirms.
            if (this.ledStatus.ColorOn != Colors.Green)
            {
                if (MessageBox.Show("Please be aware that the calibration\r\nresult is not optimal.\r\n\r\n" +
                    "Are you sure you want to update?", "Compass calibration",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.No) return;
            }
            Mouse.OverrideCursor = Cursors.Wait;
            this.SetCompassOffset();
            Mouse.OverrideCursor = null;
            // When writing failed or the user declined the default reset, the button stays enabled
            // and no success message appears.
            if (!this.offsetStored) return;
            this.buttonUpdate.IsEnabled = false;
            string message = string.Format("Xoffset = {0:0}, Yoffset = {1:0}, Zoffset = {2:0}",
                    this.Offset[0], this.Offset[1], this.Offset[2]);
            MessageBox.Show("Compass offset values saved to instrument.\r\n\r\n" + message,
                "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // ----------------------------------------------------------------------------
        private void SetCompassOffset()
        {
            this.offsetStored = false;
            try
            {
                this.instrument.SetCompassOffset(this.Offset);
                this.offsetStored = true;
            }
            catch (Exception ex)
            {
                string excpMessage = ex.Message;
                if (excpMessage.Contains("SETDEFAULT,ALL") || excpMessage.Contains("SETDEFAULT,CONFIG"))
                {
                    if (MessageBox.Show(excpMessage + Environment.NewLine + ex.Message + Environment.NewLine +
                        "Do you want set default configuration and try again?" + Environment.NewLine, "Compass calibration",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        this.instrument.GetBaseDriver<IBBPDriver>().Cmd.SetDefault(SettingType.ALL);
                        this.instrument.GetBaseDriver<IBBPDriver>().Cmd.Save(SettingType.ALL);
                        this.instrument.SetCompassOffset(this.Offset);
                        this.offsetStored = true;
                    }
                }
                else
                {
                    MessageBox.Show(excpMessage + Environment.NewLine + ex.Message,
                        "Compass calibration", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        // ----------------------------------------------------------------------------
        public void LoadData(string filename)
        {
            CultureInfo ci = new CultureInfo("en-US", false);
            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] split = line.Split((char)9);

                        this.dataStore.Add(new CompassCont()
                        {
                            X = float.Parse(split[3], ci),
                            Y = float.Parse(split[4], ci),
                            Z = float.Parse(split[5], ci),
                            Heading = float.Parse(split[6], ci),
                            Pitch = float.Parse(split[7], ci),
                            Roll = float.Parse(split[8], ci),
                            AcclX = float.Parse(split[9], ci),
                            AcclY = float.Parse(split[10], ci),
                            AcclZ = float.Parse(split[11], ci),
                            Acclg = float.Parse(split[12], ci),
                            Temperature = float.Parse(split[13], ci)
                        });
                    }
                }
            }
            catch (Exception) { }
        }

        // ----------------------------------------------------------------------------
        /// <summary>
        /// Allow load the data like DTNAV processing program.
        /// </summary>
        public void LoadCsvData(string filename)
        {
            CultureInfo ci = new CultureInfo("en-US", false);
            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] split = line.Split(';');

                        dataStore.Add(new CompassCont()
                        {
                            X = float.Parse(split[0], ci),
                            Y = float.Parse(split[1], ci),
                            Z = float.Parse(split[2], ci),
                            Heading = split.Count() > 3 ? float.Parse(split[3], ci) : 0,
                            Pitch = split.Count() > 4 ? float.Parse(split[4], ci) : 0,
                            Roll = split.Count() > 5 ? float.Parse(split[5], ci) : 0,
                            AcclX = 0,
                            AcclY = 0,
                            AcclZ = 0,
                            Acclg = 0,
                            Temperature = 0
                        });
                        CheckDistribution();
                        this.PopulateGraph(dataStore.Last(), true);
                    }
                }
            }
            catch (Exception) { }
        }

        // ------------------------------------------------------------------------------
        public bool LoadCompassContData(string filename)
        {
            CultureInfo ci = new CultureInfo("en-US", false); //Running with xx-XX CultureInfo will fail!
            int offset = 0;
            try
            {
                using (StreamReader reader = new StreamReader(filename))
                {
                    this.CheckInterval = 200; // less data so need less frequent check
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Contains("%")) continue;
                        if (line.Contains("OK")) continue;
                        if (line.Length == 0) continue;

                        string[] split = line.Split((char)32);
                        // Lines with more than 13 fields carry one leading column, so fields shift
                        // by one: a 14-field line is read from indexes 1 to 13. Once set, the
                        // shift stays for the rest of the file.
                        if (split.Length > 13) offset = 1;

                        dataStore.Add(new CompassCont()
                        {
                            X = float.Parse(split[offset + 0], ci),
                            Y = float.Parse(split[offset + 1], ci),
                            Z = float.Parse(split[offset + 2], ci),
                            Heading = float.Parse(split[offset + 3], ci),
                            Pitch = float.Parse(split[offset + 4], ci),
                            Roll = float.Parse(split[offset + 5], ci),
                            AcclX = float.Parse(split[offset + 6], ci),
                            AcclY = float.Parse(split[offset + 7], ci),
                            AcclZ = float.Parse(split[offset + 8], ci),
                            Acclg = float.Parse(split[offset + 9], ci),
                            Temperature = float.Parse(split[offset + 10], ci),
                            RTCTemp = float.Parse(split[offset + 11], ci),
                            Orientation = float.Parse(split[offset + 12], ci)
                        });
                        CheckDistribution();
                        this.PopulateGraph(dataStore.Last(), (dataStore.Count % 10) == 0);
                    }
                    this.PopulateGraph(dataStore.Last());
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unable to read data file.\r\n\r\nDetails: " + ex.Message,
                    "Compass Calibration", MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }
            return true;
        }

        // ----------------------------------------------------------------------------
        public bool TestCalculations()
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Multiselect = false;

            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return false;
            }
            this.Prepare();
            this.ClearData();
            this.scaled = false;
            using (ViewControls.WaitCursor wc = new ViewControls.WaitCursor())
            {
                this.buttonDatafile.IsEnabled = false;
                if (!LoadCompassContData(dlg.FileName))
                {
                    this.buttonDatafile.IsEnabled = true;
                    return false;
                }
                this.buttonDatafile.IsEnabled = true;
            }
            // The fit runs before CheckDistribution so that the 3D check can see the HeadingError
            // it produces.
            this.CalculateAndShowResults();
            this.CheckDistribution();
            this.buttonUpdate.IsEnabled = true;
            return true;
        }

        // ----------------------------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        // ----------------------------------------------------------------------------
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            if (this.showing) return;
            this.showing = true;

            // Always make sure the instrument is asleep to avoid unwanted data deliverance(s)!
            try
            {
                if (this.instrument.GetBaseDriver<IBBPDriver>().InquireState() == BBPState.MeasurementMode)
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                    this.instrument.GetBaseDriver<IBBPDriver>().Cmd.PowerDown();
                    // The sleep blocks the UI thread for six seconds while the wait cursor shows.
                    Thread.Sleep(6000); //5 +1 s to ensure the instrument has time to initialize
                    this.instrument.GetBaseDriver<IBBPDriver>().Cmd.Break();
                    Mouse.OverrideCursor = null;

                    this.buttonStart.IsEnabled = true;
                    this.IsIdle = true;
                }
            }
            catch (Exception) { /* no console or wrong echo configuration ==> just ignore*/ }
        }

        // ----------------------------------------------------------------------------
        private void buttonDatafile_Click(object sender, RoutedEventArgs e)
        {
            this.TestCalculations();
        }
    }
}
