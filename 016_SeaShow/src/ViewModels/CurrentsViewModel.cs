/*
 * Builds the Currents page from a CurrentSurface that is created once, the first time Reload finds
 * an instrument configuration. Reload loads the profiles of the selected time span. Compose then
 * asks the surface for the component named by the selected option, renders it as a heat map, and
 * refreshes the readout and the coupled charts. Changing the option only recomposes, while a new
 * time span or new ProfileData reloads. Select maps a point on the image back to a time and a
 * distance on the same surface.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calsatra.DataModels.Pd;
using Calsatra.SeaShow.GUI.Charts;
using Calsatra.WPFTools;
using log4net;

namespace Calsatra.SeaShow.GUI.ViewModels
{
    /// <summary>
    /// Currents page: the current surface (time x distance) as a heat map, the coupled X-Z / Z-Y values of the
    /// selected point and the readout of the latest or the selected profile.
    /// </summary>
    public class CurrentsViewModel : INotifyPropertyChanged, ITimeSpanned, IReloadable
    {
        /// <summary>
        /// The image always has 100 distance rows. It has one column per sample, capped at 1000
        /// columns.
        /// </summary>
        private const int ImageRows = 100;
        private const int MaxImageColumns = 1000;

        private static readonly ILog log = LogManager.GetLogger(typeof(CurrentsViewModel));

        private readonly DataLoader loader;
        private CurrentSurface surface;
        private TimeSpanType timeSpan = TimeSpanType.LastDay;
        private CurrentDataOption option = CurrentDataOption.Speed;
        private BitmapSource image;
        private ProfileDataModel readout;
        private string status;

        public event PropertyChangedEventHandler PropertyChanged;

        public CurrentsViewModel(DataLoader loader)
        {
            this.loader = loader;
            Coupled = new DatapointsCoupledChartsHelper();
            // New profile records are handled on the UI thread through the shared Dispatch helper.
            loader.RegisterOnNewData<ProfileData>((s, e) => SensorsViewModel.Dispatch(Reload));
        }

        public DatapointsCoupledChartsHelper Coupled { get; private set; }

        public IEnumerable<CurrentDataOption> Options
        {
            get { return Enum.GetValues(typeof(CurrentDataOption)).Cast<CurrentDataOption>(); }
        }

        public CurrentDataOption Option
        {
            get { return option; }
            set { option = value; Compose(); }
        }

        public TimeSpanType TimeSpann
        {
            get { return timeSpan; }
            set { timeSpan = value; Reload(); }
        }

        public BitmapSource Image
        {
            get { return image; }
            private set { image = value; Changed("Image"); }
        }

        public ProfileDataModel Readout
        {
            get { return readout; }
            private set { readout = value; Changed("Readout"); }
        }

        public string Status
        {
            get { return status; }
            private set { status = value; Changed("Status"); }
        }

        public void Reload()
        {
            // A surface cannot be built without the instrument configuration, so until the loader
            // has read one, only the status changes.
            if (loader.InstrumentConfiguration == null)
            {
                Status = "No instrument configuration read yet.";
                return;
            }
            try
            {
                // The surface is created once and reused by every later reload, and the coupled
                // charts are given the same instance.
                if (surface == null)
                {
                    surface = new CurrentSurface(loader);
                    Coupled.Surface = surface;
                }

                DateTime from, to;
                TimeSpanSelector.GetPeriod(timeSpan, loader.Now, out from, out to);
                surface.LoadProfileData(from, to, true);
            }
            catch (Exception ex)
            {
                log.Error("Unable to show the currents", ex);
                Status = ex.Message;
                return;
            }
            // Compose runs only after a successful load. On failure the status shows the error and
            // the previous image stays.
            Compose();
        }

        /// <summary>
        /// Selects the point at the fractions (0..1) of the image's width and height.
        /// </summary>
        public void Select(double fx, double fy)
        {
            if (surface == null)
                return;
            // Row 0 of the image is the largest distance, so fy counts down from YRange.Max. For
            // example, with times 00:00 to 10:00 and distances 2 to 22, Select(0.25, 0.25) gives
            // 02:30 and 22 - 20 * 0.25 = 17.
            DateTime min = (DateTime)surface.XRange.Min, max = (DateTime)surface.XRange.Max;
            DateTime time = min.AddSeconds((max - min).TotalSeconds * fx);
            double distance = surface.YRange.Max - (surface.YRange.Max - surface.YRange.Min) * fy;

            Coupled.SelectedXYValue = new KeyValuePair<object, double>(time, distance);
            Readout = Read(() => surface.GetProfileData(time, distance));
        }

        private void Compose()
        {
            if (surface == null)
                return;
            try
            {
                // The option is mapped to the CurrentData member with the same name.
                surface.Compose((CurrentData)Enum.Parse(typeof(CurrentData), option.ToString()));
                Image = Render();
                Status = string.Format("{0}: {1:0.###} .. {2:0.###}", option, surface.ZRange.Min, surface.ZRange.Max);
            }
            catch (NotSupportedException ex)
            {
                Status = ex.Message;
            }
            // The readout of the latest profile is refreshed even when Compose threw
            // NotSupportedException.
            Readout = Read(surface.GetLastProfileData);
            // the lists of the selected point follow the new data and option as the image does
            Coupled.SelectedXYValue = Coupled.SelectedXYValue;
        }

        /// <summary>
        /// Any error while reading a profile is logged as a warning and replaced by the surface's
        /// default model, so Readout never receives an exception.
        /// </summary>
        private ProfileDataModel Read(Func<ProfileDataModel> read)
        {
            try
            {
                return read();
            }
            catch (Exception ex)
            {
                log.Warn("No profile readout: " + ex.Message);
                return surface.DefaultProfileDataModel;
            }
        }

        private BitmapSource Render()
        {
            // For example, 0 samples give 1 column, and 5000 samples give 1000 columns, each
            // column then standing for about 5 samples' time.
            int cols = Math.Max(1, Math.Min(surface.NoSamples, MaxImageColumns));
            DateTime min = (DateTime)surface.XRange.Min, max = (DateTime)surface.XRange.Max;
            // The minimum span prevents a division by zero when all values are equal; every pixel
            // then gets t = 0.
            double zMin = surface.ZRange.Min, zSpan = Math.Max(surface.ZRange.Max - surface.ZRange.Min, 1e-9);
            double yMin = surface.YRange.Min, ySpan = surface.YRange.Max - surface.YRange.Min;

            var pixels = new byte[cols * ImageRows * 4];
            for (int r = 0; r < ImageRows; r++)
            {
                // Each row is sampled at its centre, counted from the top. With 100 rows, r = 0
                // reads at 99.5% of the distance range, which matches the mapping in Select.
                double y = yMin + ySpan * (ImageRows - r - 0.5) / ImageRows;
                for (int c = 0; c < cols; c++)
                {
                    // Each column reads the surface at the centre time of its slice of the range.
                    DateTime x = min.AddSeconds((max - min).TotalSeconds * (c + 0.5) / cols);
                    double v = surface.GetValue(x, y);
                    // A NaN leaves the pixel's four bytes at zero, so it is fully transparent.
                    if (double.IsNaN(v))
                        continue;
                    // The value is clamped to 0..1 of the Z range and drives the colour ramp. For
                    // example, t = 0 gives pure blue, t = 0.5 gives B 127, G 255, R 127, and t = 1
                    // gives pure red.
                    double t = Math.Max(0, Math.Min(1, (v - zMin) / zSpan));
                    int i = (r * cols + c) * 4;
                    pixels[i] = (byte)(255 * (1 - t));          // blue
                    pixels[i + 1] = (byte)(255 * (1 - Math.Abs(2 * t - 1))); // green
                    pixels[i + 2] = (byte)(255 * t);            // red
                    pixels[i + 3] = 255;
                }
            }
            var bitmap = BitmapSource.Create(cols, ImageRows, 96, 96, PixelFormats.Bgra32, null, pixels, cols * 4);
            // A frozen bitmap is read-only and can be shared by the bindings without further
            // change notifications.
            bitmap.Freeze();
            return bitmap;
        }

        private void Changed(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
