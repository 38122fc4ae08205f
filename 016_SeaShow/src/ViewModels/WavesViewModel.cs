/*
 * Fills the Waves page from the newest WaveData and WaveFourierCoefData the loader holds, whatever
 * time span is selected elsewhere. Reload builds the parameter list and picks the wave icon from
 * Hm0. It then pairs the newest Fourier coefficients with the WaveSpectrumData that has the same
 * timestamp, and has SpectrumCalculator turn them into a normalised direction-by-frequency
 * spectrum. That spectrum is rendered with the same blue-green-red ramp as the currents heat map.
 * New data of either kind reloads the page on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Calsatra.DataModels.Pd;
using Calsatra.Spectrum;

namespace Calsatra.SeaShow.GUI.ViewModels
{
    /// <summary>
    /// Waves page: the latest wave parameters, a wave-height pictogram and the directional spectrum.
    /// </summary>
    public class WavesViewModel : INotifyPropertyChanged, IReloadable
    {
        /// <summary>
        /// 72 direction rows means 5 degrees per row.
        /// </summary>
        private const int NDirections = 72;

        private readonly DataLoader loader;
        private IList<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
        private WaveIconType waveIcon;
        private BitmapSource spectrum;
        private string peakDirection;

        public event PropertyChangedEventHandler PropertyChanged;

        public WavesViewModel(DataLoader loader)
        {
            this.loader = loader;
            loader.RegisterOnNewData<WaveData>((s, e) => SensorsViewModel.Dispatch(Reload));
            loader.RegisterOnNewData<WaveFourierCoefData>((s, e) => SensorsViewModel.Dispatch(Reload));
        }

        public IList<KeyValuePair<string, string>> Parameters
        {
            get { return parameters; }
            private set { parameters = value; Changed("Parameters"); }
        }

        public WaveIconType WaveIcon
        {
            get { return waveIcon; }
            private set { waveIcon = value; Changed("WaveIcon"); }
        }

        public BitmapSource Spectrum
        {
            get { return spectrum; }
            private set { spectrum = value; Changed("Spectrum"); }
        }

        public string PeakDirection
        {
            get { return peakDirection; }
            private set { peakDirection = value; Changed("PeakDirection"); }
        }

        public void Reload()
        {
            // The whole range is read and the last record is taken, so the time-span menu does not
            // apply to this page.
            WaveData wave = loader.GetSeries<WaveData>(DateTime.MinValue, DateTime.MaxValue).LastOrDefault();
            // Without wave data the previous parameters and icon stay as they are.
            if (wave != null)
            {
                Parameters = new List<KeyValuePair<string, string>>
                {
                    Item("Time", wave.Timestamp.ToLocalTime().ToString("g")),
                    Item(SourceDataType.WaveHeight + " Hm0 [m]", wave.Hm0), Item("H3 [m]", wave.H3), Item("H10 [m]", wave.H10),
                    Item("Hmax [m]", wave.HMax), Item(SourceDataType.WavePeriod + " Tp [s]", wave.Tp), Item("Tm02 [s]", wave.Tm02),
                    Item("Tz [s]", wave.Tz), Item(SourceDataType.WaveDirection + " DirTp [°]", wave.DirTp), Item("SprTp [°]", wave.SprTp),
                    Item("DirMean [°]", wave.DirMean)
                };
                double hm0 = wave.Hm0 ?? 0;
                // For example, Hm0 = 1.0 gives Man, 0.4 gives Dog, and a missing or zero Hm0 gives
                // None.
                WaveIcon = hm0 >= 1.0 ? WaveIconType.Man : hm0 > 0 ? WaveIconType.Dog : WaveIconType.None;
            }

            var fcoef = loader.GetSeries<WaveFourierCoefData>(DateTime.MinValue, DateTime.MaxValue).LastOrDefault();
            // The energy spectrum must carry exactly the coefficients' timestamp; the loader is
            // queried for that single instant.
            var energy = fcoef == null ? null : loader.GetSeries<WaveSpectrumData>(fcoef.Timestamp, fcoef.Timestamp).LastOrDefault();
            // If any part is missing, or there are fewer energy values than A1 coefficients,
            // Reload returns and the previous spectrum image and peak direction stay.
            if (fcoef == null || energy == null || energy.Energy == null || fcoef.A1 == null || energy.Energy.Length < fcoef.A1.Length)
                return;

            var calculator = new SpectrumCalculator(NDirections);
            calculator.CalculateSpectrum(fcoef, energy);
            // Render reads each normalised value directly as the position on the colour ramp.
            double[,] s = calculator.Normalize();
            Spectrum = Render(s);
            PeakDirection = string.Format("{0:0}°", PeakDirectionOf(s));
        }

        /// <summary>
        /// Direction (degrees, as the spectrum rows count them) of the largest value of a spectrum [direction, frequency].
        /// </summary>
        public static double PeakDirectionOf(double[,] s)
        {
            // Scans every cell; only a strictly larger value moves the best row, so ties keep the
            // earliest direction. For example, with 72 rows a peak in row 9 gives 9 * 360 / 72 =
            // 45 degrees.
            int nd = s.GetLength(0), best = 0;
            double max = double.MinValue;
            for (int d = 0; d < nd; d++)
            {
                for (int f = 0; f < s.GetLength(1); f++)
                {
                    if (s[d, f] > max)
                    {
                        max = s[d, f];
                        best = d;
                    }
                }
            }
            return best * 360.0 / nd;
        }

        private static BitmapSource Render(double[,] s)
        {
            // Image rows are directions, with direction 0 on top, and columns are frequencies, so
            // the bitmap has one pixel per spectrum cell.
            int rows = s.GetLength(0), cols = s.GetLength(1);
            var pixels = new byte[rows * cols * 4];
            for (int d = 0; d < rows; d++)
            {
                for (int f = 0; f < cols; f++)
                {
                    double t = s[d, f];
                    int i = (d * cols + f) * 4;
                    pixels[i] = (byte)(255 * (1 - t));
                    pixels[i + 1] = (byte)(255 * (1 - Math.Abs(2 * t - 1)));
                    pixels[i + 2] = (byte)(255 * t);
                    pixels[i + 3] = 255;
                }
            }
            var bitmap = BitmapSource.Create(cols, rows, 96, 96, PixelFormats.Bgra32, null, pixels, cols * 4);
            bitmap.Freeze();
            return bitmap;
        }

        private static KeyValuePair<string, string> Item(string name, double? value)
        {
            // Missing values are shown as "-", all others with two decimals.
            return Item(name, value.HasValue ? value.Value.ToString("0.00") : "-");
        }

        private static KeyValuePair<string, string> Item(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        private void Changed(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
