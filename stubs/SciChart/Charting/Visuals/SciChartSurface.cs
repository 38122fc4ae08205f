// Stand-in for SciChart (not served by any registry): a plain WPF chart surface that holds the axes, series and
// modifiers SeaConfig sets and draws each line series as a polyline scaled to its data, with the series names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.ViewportManagers;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;

namespace SciChart.Charting.Visuals
{
    public class SciChartSurface : ContentControl
    {
        public static readonly DependencyProperty XAxisProperty =
            DependencyProperty.Register("XAxis", typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnPartChanged));

        public static readonly DependencyProperty YAxisProperty =
            DependencyProperty.Register("YAxis", typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnPartChanged));

        /// <summary>The second Y axis (right side) the online-data view declares.</summary>
        public static readonly DependencyProperty RightAxisProperty =
            DependencyProperty.Register("RightAxis", typeof(IAxis), typeof(SciChartSurface), new PropertyMetadata(null, OnPartChanged));

        public static readonly DependencyProperty ChartModifierProperty =
            DependencyProperty.Register("ChartModifier", typeof(ChartModifierBase), typeof(SciChartSurface), new PropertyMetadata(null, OnPartChanged));

        /// <summary>
        /// The viewport manager is only stored and nothing here reads it. In SciChart, the viewport
        /// manager takes part in working out axis ranges on each draw.
        /// </summary>
        public static readonly DependencyProperty ViewportManagerProperty =
            DependencyProperty.Register("ViewportManager", typeof(IViewportManager), typeof(SciChartSurface), new PropertyMetadata(null));

        private readonly List<object> parts = new List<object>();

        public SciChartSurface()
        {
            Background = Brushes.White;
        }

        public IAxis XAxis
        {
            get { return (IAxis)GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public IAxis YAxis
        {
            get { return (IAxis)GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public IAxis RightAxis
        {
            get { return (IAxis)GetValue(RightAxisProperty); }
            set { SetValue(RightAxisProperty, value); }
        }

        public ChartModifierBase ChartModifier
        {
            get { return (ChartModifierBase)GetValue(ChartModifierProperty); }
            set { SetValue(ChartModifierProperty, value); }
        }

        public IViewportManager ViewportManager
        {
            get { return (IViewportManager)GetValue(ViewportManagerProperty); }
            set { SetValue(ViewportManagerProperty, value); }
        }

        public ObservableCollection<IRenderableSeries> RenderableSeries { get; set; } = new ObservableCollection<IRenderableSeries>();

        /// <summary>Redraws once the returned object is disposed (may be called from a data thread).</summary>
        public IDisposable SuspendUpdates()
        {
            // Drawing is not held back while the returned object lives. Its disposal only queues
            // InvalidateVisual on the dispatcher at background priority, whereas SciChart suspends
            // drawing until the suspender is disposed.
            return new Redraw(this);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>(parts);
                if (Content != null)
                {
                    children.Add(Content);
                }
                return children.GetEnumerator();
            }
        }

        // Axes and modifiers bind to the surface's data context through the logical tree.
        private static void OnPartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (SciChartSurface)d;
            if (e.OldValue != null && surface.parts.Remove(e.OldValue))
            {
                surface.RemoveLogicalChild(e.OldValue);
            }
            if (e.NewValue != null)
            {
                surface.parts.Add(e.NewValue);
                surface.AddLogicalChild(e.NewValue);
            }
            surface.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            var area = new Rect(0, 0, ActualWidth, ActualHeight);
            if (area.Width < 2 || area.Height < 2)
            {
                return;
            }
            dc.DrawRectangle(Background, new Pen(Brushes.Gray, 1), area);

            // Every series derived from BaseRenderableSeries is drawn as a one-pixel polyline
            // whatever its type, and AntiAliasing is ignored. SciChart draws each renderable
            // series type in its own way.
            var lines = RenderableSeries.OfType<BaseRenderableSeries>()
                .Select(s => new { Series = s, Points = (s.DataSeries as IPointSource)?.GetPoints() })
                .Where(l => l.Points != null && l.Points.Count > 0)
                .ToList();
            if (lines.Count == 0)
            {
                return;
            }

            // Only the X axis VisibleRange is used here, and only when its span is positive. Each
            // Y axis id gets the plain min and max of its data instead, ignoring VisibleRange,
            // GrowBy and AutoRange, and no ticks or labels are drawn. SciChart ranges and draws
            // each axis from those settings.
            Range xRange = FromAxis(XAxis) ?? Bounds(lines.SelectMany(l => l.Points).Select(p => p.X));
            double legendY = 2;
            foreach (var group in lines.GroupBy(l => l.Series.YAxisId ?? ""))
            {
                Range yRange = Bounds(group.SelectMany(l => l.Points).Select(p => p.Y));
                foreach (var line in group)
                {
                    var pen = new Pen(new SolidColorBrush(line.Series.Stroke), 1);
                    Point? last = null;
                    foreach (var p in line.Points)
                    {
                        if (double.IsNaN(p.Y) || double.IsInfinity(p.Y))
                        {
                            last = null;
                            continue;
                        }
                        var q = new Point(area.Left + (p.X - xRange.Min) / xRange.Span * area.Width,
                                          area.Bottom - (p.Y - yRange.Min) / yRange.Span * area.Height);
                        if (last.HasValue)
                        {
                            dc.DrawLine(pen, last.Value, q);
                        }
                        last = q;
                    }
                    var name = new FormattedText(line.Series.DataSeries.SeriesName ?? "", CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface("Segoe UI"), 11, pen.Brush, 1.0);
                    dc.DrawText(name, new Point(4, legendY));
                    legendY += name.Height;
                }
            }
        }

        private static Range FromAxis(IAxis axis)
        {
            IRange range = axis?.VisibleRange;
            if (range == null || range.Min == null || range.Max == null)
            {
                return null;
            }
            var result = new Range(range.Min.ToDouble(), range.Max.ToDouble());
            return result.Span > 0 ? result : null;
        }

        private static Range Bounds(IEnumerable<double> values)
        {
            var finite = values.Where(v => !double.IsNaN(v) && !double.IsInfinity(v)).ToList();
            if (finite.Count == 0)
            {
                return new Range(0, 1);
            }
            var result = new Range(finite.Min(), finite.Max());
            return result.Span > 0 ? result : new Range(result.Min - 0.5, result.Min + 0.5);
        }

        private class Range
        {
            public Range(double min, double max)
            {
                Min = min;
                Span = max - min;
            }

            public double Min { get; private set; }

            public double Span { get; private set; }
        }

        private class Redraw : IDisposable
        {
            private readonly SciChartSurface surface;

            public Redraw(SciChartSurface surface)
            {
                this.surface = surface;
            }

            public void Dispose()
            {
                surface.Dispatcher.BeginInvoke(new Action(surface.InvalidateVisual), DispatcherPriority.Background);
            }
        }
    }
}
