/*
 * Turns the SensorData of the selected time span into four line charts (pressure, temperature,
 * tilt and battery) in a fixed ChartWidth x ChartHeight coordinate space. Reload asks
 * TimeSpanSelector for the period and the loader for its records. Make drops a quantity's missing
 * values, scales time to x and the value to y with the range AxisHelper chooses, and maps the
 * ticks the same way. Both new SensorData and a new time span rebuild all four charts. Dispatch is
 * the shared helper the other view models also use to queue work on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Calsatra.Convert.Pd;
using Calsatra.DataModels.Pd;
using Calsatra.WPFTools;

namespace Calsatra.SeaShow.GUI.ViewModels
{
    /// <summary>
    /// One sensor time series drawn as a line: points scaled to the chart area, y ticks from AxisHelper.
    /// </summary>
    public class SensorChart
    {
        public string Title { get; set; }
        public PointCollection Points { get; set; }
        public IList<KeyValuePair<double, string>> Ticks { get; set; }
        public string Latest { get; set; }
    }

    /// <summary>
    /// Sensors page: pressure, temperature, tilt and battery over the selected time span.
    /// </summary>
    public class SensorsViewModel : INotifyPropertyChanged, ITimeSpanned, IReloadable
    {
        /// <summary>
        /// These are the chart coordinate units: x runs from 0 at the start of the period to 640 at
        /// its end, and y from 0 at the axis maximum to 110 at its minimum.
        /// </summary>
        public const double ChartWidth = 640;
        public const double ChartHeight = 110;
        private const double MinTickSpace = 22;

        private readonly DataLoader loader;
        private TimeSpanType timeSpan = TimeSpanType.LastDay;
        /// <summary>
        /// It starts as an empty list, so bindings show no charts before the first Reload.
        /// </summary>
        private IList<SensorChart> charts = new List<SensorChart>();

        public event PropertyChangedEventHandler PropertyChanged;

        public SensorsViewModel(DataLoader loader)
        {
            this.loader = loader;
            loader.RegisterOnNewData<SensorData>((s, e) => Dispatch(Reload));
        }

        public TimeSpanType TimeSpann
        {
            get { return timeSpan; }
            set { timeSpan = value; Reload(); }
        }

        public IList<SensorChart> Charts
        {
            get { return charts; }
            private set
            {
                charts = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Charts"));
            }
        }

        public void Reload()
        {
            DateTime from, to;
            TimeSpanSelector.GetPeriod(timeSpan, loader.Now, out from, out to);
            // The series is materialised once so all four Make calls read the same records.
            var data = loader.GetSeries<SensorData>(from, to).ToList();

            // Tilt exists only for records with both pitch and roll. Pressure and temperature use
            // the Normal axis; tilt and battery use FromZero.
            Charts = new List<SensorChart>
            {
                Make(SourceDataType.Pressure, "dBar", data, d => d.Pressure, AxisAdjustmentMethod.Normal, from, to),
                Make(SourceDataType.Temperature, "°C", data, d => d.Temperature, AxisAdjustmentMethod.Normal, from, to),
                Make(SourceDataType.Tilt, "°", data,
                     d => d.Pitch.HasValue && d.Roll.HasValue ? PdHelper.Tilt(d.Pitch.Value, d.Roll.Value) : (double?)null,
                     AxisAdjustmentMethod.FromZero, from, to),
                Make(SourceDataType.Battery, "V", data, d => d.Battery, AxisAdjustmentMethod.FromZero, from, to)
            };
        }

        private static SensorChart Make(SourceDataType type, string unit, IList<SensorData> data, Func<SensorData, double?> value,
                                        AxisAdjustmentMethod method, DateTime from, DateTime to)
        {
            // Records where this quantity is missing are dropped here, so every chart has its own
            // point count.
            var values = data.Where(d => value(d).HasValue).Select(d => new KeyValuePair<DateTime, double>(d.Timestamp, value(d).Value)).ToList();
            var chart = new SensorChart
            {
                Title = string.Format("{0} [{1}]", type, unit),
                Points = new PointCollection(),
                Ticks = new List<KeyValuePair<double, string>>(),
                Latest = values.Count == 0 ? "no data" : values[values.Count - 1].Value.ToString("0.00")
            };
            // With no values, the chart keeps its title and "no data" but has no points or ticks,
            // and AxisHelper is never called.
            if (values.Count == 0)
                return chart;

            var axis = new AxisHelper(values.Min(v => v.Value), values.Max(v => v.Value), MinTickSpace, ChartHeight, method);
            // The span and the period have minimums so a flat series or an empty period never
            // divides by zero.
            double span = Math.Max(axis.Max - axis.Min, 1e-9);
            double seconds = Math.Max((to - from).TotalSeconds, 1);

            foreach (var v in values)
            {
                // y is flipped because WPF y grows downward. For example, over a 24 h period, a
                // record at 12:00 gets x = 320, and a value of 15 on a 10..20 axis gets y = 110 -
                // 0.5 * 110 = 55.
                double x = (v.Key - from).TotalSeconds / seconds * ChartWidth;
                double y = ChartHeight - (v.Value - axis.Min) / span * ChartHeight;
                chart.Points.Add(new Point(x, y));
            }
            foreach (double tick in axis.Ticks)
            {
                // Tick positions use the same flip as the points, so a tick at axis.Min sits at y
                // = 110.
                chart.Ticks.Add(new KeyValuePair<double, string>(ChartHeight - (tick - axis.Min) / span * ChartHeight, tick.ToString("0.##")));
            }
            return chart;
        }

        internal static void Dispatch(Action action)
        {
            // Without a running WPF Application nothing is queued and the action never runs.
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(action);
        }
    }
}
