// Stand-in for Gigasoft ProEssentials (not served): the chart controls Pego (graph), Pesgo (scientific graph) and Pe3do (3D);
// they keep the data and properties set and draw the title, the subsets' points and the legend plainly.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    /// <summary>
    /// Keeps the settings and data as plain properties, then paints only a title, one 3-pixel dot
    /// per non-null point scaled to the data range or the manual min/max, and a row of subset
    /// labels. The PePlot plotting method, legend settings and grid lines do not change the
    /// drawing, and Pe3do draws only its X/Y projection. ProEssentials itself renders the chosen
    /// plotting method, with axes, grid lines, legends and true 3D views.
    /// </summary>
    public abstract class PeChart : Control
    {
        private static readonly Dictionary<IntPtr, PeChart> Charts = new Dictionary<IntPtr, PeChart>();
        private static int nextHandle;

        protected PeChart()
        {
            PeFunction = new PeFunction(this);
            lock (Charts)
            {
                PeSpecial.HObject = new IntPtr(++nextHandle);
                Charts[PeSpecial.HObject] = this;
            }
            DoubleBuffered = true;
        }

        public PeAnnotation PeAnnotation { get; } = new PeAnnotation();
        public PeColor PeColor { get; } = new PeColor();
        public PeConfigure PeConfigure { get; } = new PeConfigure();
        public PeData PeData { get; } = new PeData();
        public PeFont PeFont { get; } = new PeFont();
        public PeFunction PeFunction { get; }
        public PeGrid PeGrid { get; } = new PeGrid();
        public PeSpecial PeSpecial { get; } = new PeSpecial();
        public PeString PeString { get; } = new PeString();
        public PeUserInterface PeUserInterface { get; } = new PeUserInterface();

        internal static PeChart FromHandle(IntPtr hObject)
        {
            lock (Charts)
            {
                return Charts.TryGetValue(hObject, out var chart) ? chart : null;
            }
        }

        /// <summary>The X (horizontal) value plotted for a point.</summary>
        protected virtual float PlotX(int subset, int point) => PeData.X[subset, point];

        protected override void Dispose(bool disposing)
        {
            lock (Charts)
            {
                Charts.Remove(PeSpecial.HObject);
            }
            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            g.Clear(PeColor.GraphBackground.IsEmpty ? Color.White : PeColor.GraphBackground);
            g.DrawString(PeString.MainTitle ?? "", Font, Brushes.Black, 4, 4);

            float nullValue = (float)PeData.NullDataValue;
            double minX = double.MaxValue, maxX = double.MinValue, minY = double.MaxValue, maxY = double.MinValue;
            for (int s = 0; s < PeData.Subsets; s++)
            {
                for (int p = 0; p < PeData.Points; p++)
                {
                    float x = PlotX(s, p), y = PeData.Y[s, p];
                    if (y == nullValue || x == nullValue)
                    {
                        continue;
                    }
                    minX = Math.Min(minX, x); maxX = Math.Max(maxX, x);
                    minY = Math.Min(minY, y); maxY = Math.Max(maxY, y);
                }
            }
            if (PeGrid.Configure.ManualScaleControlX == ManualScaleControl.MinMax) { minX = PeGrid.Configure.ManualMinX; maxX = PeGrid.Configure.ManualMaxX; }
            if (PeGrid.Configure.ManualScaleControlY == ManualScaleControl.MinMax) { minY = PeGrid.Configure.ManualMinY; maxY = PeGrid.Configure.ManualMaxY; }
            if (!(maxX > minX) || !(maxY > minY))
            {
                return;
            }

            var area = new RectangleF(30, 24, Math.Max(1, Width - 40), Math.Max(1, Height - 40));
            g.DrawRectangle(Pens.Gray, area.X, area.Y, area.Width, area.Height);
            for (int s = 0; s < PeData.Subsets; s++)
            {
                var color = PeColor.SubsetColors[s];
                using (var brush = new SolidBrush(color.IsEmpty ? Color.Blue : color))
                {
                    for (int p = 0; p < PeData.Points; p++)
                    {
                        float x = PlotX(s, p), y = PeData.Y[s, p];
                        if (y == nullValue || x == nullValue)
                        {
                            continue;
                        }
                        float px = area.X + (float)((x - minX) / (maxX - minX)) * area.Width;
                        float py = area.Bottom - (float)((y - minY) / (maxY - minY)) * area.Height;
                        g.FillEllipse(brush, px - 1.5f, py - 1.5f, 3, 3);
                    }
                }
                g.DrawString(PeString.SubsetLabels[s] ?? "", Font, Brushes.Black, area.X + 4 + 120 * s, Height - 14);
            }
        }
    }

    /// <summary>Graph: Y values against the point number.</summary>
    public class Pego : PeChart
    {
        public PePlot<GraphPlottingMethod, GraphPlottingMethods> PePlot { get; } = new PePlot<GraphPlottingMethod, GraphPlottingMethods>();
        public PeLegend PeLegend { get; } = new PeLegend();

        protected override float PlotX(int subset, int point) => point;
    }

    /// <summary>Scientific graph: Y against X.</summary>
    public class Pesgo : PeChart
    {
        public PePlot<SGraphPlottingMethod, SGraphPlottingMethods> PePlot { get; } = new PePlot<SGraphPlottingMethod, SGraphPlottingMethods>();
        public PeLegend PeLegend { get; } = new PeLegend();
    }

    public class Pe3doPlot : PePlot<ThreeDGraphPlottingMethod, ThreeDGraphPlottingMethods>
    {
        public ThreeDGraphPlottingMethodII MethodII { get; set; }
        public PolyMode PolyMode { get; set; }
        public int ComparisonSubsets { get; set; }
    }

    public class Pe3doLegend
    {
        public LegendLocation Location { get; set; }
        public SimpleLegendStyle Style { get; set; }
        public bool Show { get; set; }
    }

    /// <summary>3D scatter: drawn as its X/Y projection.</summary>
    public class Pe3do : PeChart
    {
        public Pe3doPlot PePlot { get; } = new Pe3doPlot();
        public Pe3doLegend PeLegend { get; } = new Pe3doLegend();
    }
}
