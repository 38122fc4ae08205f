/*
 * Extension methods that set up ProEssentials Pesgo graphs, load point data into them and draw
 * circle annotations, while keeping a per-graph, per-subset count of filled points. Initialize2D
 * or InitializeQuality has to run first: it creates the graph's entry in the shared counts table,
 * sets the subset and point totals, and clears every subset. After that, PassData and
 * MakeEllipse(subset, ...) write values through PEvsetEx into one flat array, where subset s owns
 * slots s*Points up to s*Points+Points-1, and they update the count that Count reports.
 * PartialReset, Reset and Shift rebuild the image so the changed data shows.
 */
using Calsatra.Core.Common.Shapes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calsatra.SeaConfig.StndApp
{
    public static class PesgoExtension
    {
        /// <summary>
        /// Filled-point count per subset, keyed by graph instance. Only the two Initialize methods
        /// create entries, so Count, ClearSubset, PassData and Shift throw KeyNotFoundException for
        /// a graph that was never initialized. Entries are never removed, so each initialized graph
        /// stays referenced here.
        /// </summary>
        private static Dictionary<object, List<int>> counts = new Dictionary<object, List<int>>();

        /// <summary>
        /// Reads the stored count, not the graph, so it reflects the last PassData, ClearSubset or
        /// Shift for that subset.
        /// </summary>
        public static int Count(this Gigasoft.ProEssentials.Pesgo graph, int subset)
        {
            return counts[graph][subset];
        }

        public static void PartialReset(this Gigasoft.ProEssentials.Pesgo graph, int startingPoint, int pointsToDraw)
        {
            // Rebuilds the image for pointsToDraw points from startingPoint, then repaints;
            // PassData uses this after an append so only the new block is rebuilt.
            graph.PeFunction.PartialResetImage(startingPoint, pointsToDraw);
            graph.Refresh();
        }

        public static void Reset(this Gigasoft.ProEssentials.Pesgo graph)
        {
            // Rebuilds the whole image, unlike PartialReset, then repaints.
            graph.PeFunction.ReinitializeResetImage();
            graph.Refresh();
        }

        public static void Clear(this Gigasoft.ProEssentials.Pesgo graph)
        {
            // Loops over PeData.Subsets, so Subsets must already be set and the counts list must
            // have at least that many entries.
            for (int i = 0; i < graph.PeData.Subsets; i++)
            {
                graph.ClearSubset(i);
            }
        }

        public static void ClearSubset(this Gigasoft.ProEssentials.Pesgo graph, int subset)
        {
            // Every slot of the subset in both arrays gets NullDataValue, which is -99999 after
            // either Initialize method.
            float nullData = (float)graph.PeData.NullDataValue;
            // The start index subset*Points selects this subset's block; e.g. with Points=500,
            // subset 2 covers slots 1000 to 1499.
            Gigasoft.ProEssentials.Api.PEvsetEx(graph.PeSpecial.HObject, 2135, subset * graph.PeData.Points, graph.PeData.Points, 0f, ref nullData);  //X data
            Gigasoft.ProEssentials.Api.PEvsetEx(graph.PeSpecial.HObject, 2140, subset * graph.PeData.Points, graph.PeData.Points, 0f, ref nullData);  //Y data

            // A following append in PassData then starts at slot 0.
            counts[graph][subset] = 0;
        }

        public static void Shift(this Gigasoft.ProEssentials.Pesgo graph, int points)
        {
            float[] floats = new float[graph.PeData.Subsets * points];
            Gigasoft.ProEssentials.Api.PEvsetW(graph.PeSpecial.HObject, 3658, floats, points);  //Dest
            Gigasoft.ProEssentials.Api.PEvsetW(graph.PeSpecial.HObject, 3276, floats, points);  //Source

            for (int subset = 0; subset < graph.PeData.Subsets; subset++)
            {
                // Each subset's count drops by points; e.g. a count of 300 shifted by 100 becomes
                // 200.
                counts[graph][subset] -= points;
            }

            graph.Reset();
        }

        public static void SetScaling(this Gigasoft.ProEssentials.Pesgo graph, double minX, double maxX, double minY, double maxY)
        {
            // Each axis gets MinMax manual scaling with the given limits, and the zoom limits are
            // set to the same values.
            graph.PeGrid.Configure.ManualScaleControlX = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
            graph.PeGrid.Configure.ManualMinX = minX;
            graph.PeGrid.Configure.ManualMaxX = maxX;

            graph.PeGrid.Zoom.MinX = minX;
            graph.PeGrid.Zoom.MaxX = maxX;

            graph.PeGrid.Configure.ManualScaleControlY = Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
            graph.PeGrid.Configure.ManualMinY = minY;
            graph.PeGrid.Configure.ManualMaxY = maxY;

            graph.PeGrid.Zoom.MinY = minY;
            graph.PeGrid.Zoom.MaxY = maxY;

            graph.PeUserInterface.Dialog.Axis = true;

            graph.PeGrid.Configure.ManualXAxisTicknLine = false;
            graph.PeGrid.Configure.ManualYAxisTicknLine = false;
        }

        public static void PassData(this Gigasoft.ProEssentials.Pesgo graph, int subset, float[] x, float[] y, bool append = false)
        {
            // Input beyond the per-subset capacity is dropped: with Points=1000 and 1500 values,
            // only the first 1000 are written. Only x.Length is checked, so y is expected to hold
            // at least as many values.
            int count = Math.Min(x.Length, graph.PeData.Points);
            int startIndex = 0;

            if (append)
            {
                // An append continues after the current count unless the block would overrun the
                // subset's slots, in which case it wraps to slot 0. With Points=100: count 50 plus
                // 20 values starts at 50 and leaves 70; count 90 plus 20 values does not fit the
                // remaining 10, so it starts at 0 and the count becomes 20.
                startIndex = count > graph.PeData.Points - counts[graph][subset] ? 0 : counts[graph][subset];
                counts[graph][subset] = startIndex + count;
            }
            else
            {
                // Without append, data starts at slot 0 and the count is replaced; this branch
                // does not redraw.
                counts[graph][subset] = count;
            }

            float nullData = (float)graph.PeData.NullDataValue;
            // The offset counts from the start of the whole array: subset*Points picks the block,
            // startIndex the position within it.
            Gigasoft.ProEssentials.Api.PEvsetEx(graph.PeSpecial.HObject, 2135, subset * graph.PeData.Points + startIndex, count, x, ref nullData);
            Gigasoft.ProEssentials.Api.PEvsetEx(graph.PeSpecial.HObject, 2140, subset * graph.PeData.Points + startIndex, count, y, ref nullData);

            if (append)
            {
                graph.PartialReset(startIndex, count);
            }
        }

        public static void Initialize2D(this Gigasoft.ProEssentials.Pesgo graph, int subsets, int points)
        {
            // The counts entry must exist before graph.Clear below, because ClearSubset writes
            // into it. A repeat call for the same graph keeps the old list, so its length stays at
            // the first call's subsets.
            if (!counts.ContainsKey(graph))
            {
                counts[graph] = new List<int>(new int[subsets]);
            }

            graph.PePlot.MarkDataPoints = false;
            graph.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Point;
            graph.PePlot.PointSize = Gigasoft.ProEssentials.Enums.PointSize.Medium;
            graph.PeGrid.Option.GridAspect = 1;
            graph.PePlot.Option.LineShadows = true;
            graph.PePlot.Option.PointGradientStyle = Gigasoft.ProEssentials.Enums.PlotGradientStyle.DarkEdge;
            graph.PeColor.PointBorderColor = System.Drawing.Color.FromArgb(100, 0, 0, 0);
            graph.PePlot.Option.LineSymbolThickness = 3;

            graph.PeUserInterface.Dialog.AllowSvgExport = true;

            graph.PeConfigure.PrepareImages = true;
            graph.PeConfigure.RenderEngine = Gigasoft.ProEssentials.Enums.RenderEngine.GdiPlus;
            graph.PeConfigure.AntiAliasGraphics = false;
            graph.PeConfigure.AntiAliasText = true;
            graph.PeConfigure.CacheBmp = true;
            graph.PeConfigure.ImageAdjustLeft = 100;
            graph.PeConfigure.ImageAdjustRight = 100;
            graph.PeConfigure.ImageAdjustBottom = 100;
            graph.PeConfigure.TextShadows = Gigasoft.ProEssentials.Enums.TextShadows.None;

            // NullDataValue, Subsets and Points must be set before Clear, which reads all three.
            graph.PeData.NullDataValue = -99999;
            graph.PeData.Subsets = subsets;
            graph.PeData.Points = points;

            graph.Clear();

            graph.PeColor.GraphBackground = System.Drawing.Color.Empty;
            graph.PeColor.BitmapGradientMode = true;
            graph.PeColor.QuickStyle = Gigasoft.ProEssentials.Enums.QuickStyle.GrnBlueOnWhite;
            graph.PeColor.Desk = System.Drawing.Color.Empty;
            graph.PeString.MainTitle = Calsatra.SeaConfig.Core.Misc.LocalizationHelper.GetValue("CalibrationWindow.HorizontalField");
            graph.PeString.SubTitle = "";
            graph.PeString.XAxisLabel = "X (counts)";
            graph.PeString.YAxisLabel = "Y (counts)";
            graph.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Large;
            graph.PeFont.Fixed = true;
            graph.PeFont.MainTitle.Bold = true;
            graph.PeFont.SubTitle.Bold = true;
            graph.PeFont.Label.Bold = true;
            graph.PeLegend.Location = Gigasoft.ProEssentials.Enums.LegendLocation.Top;
            graph.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.BoxShow;
            graph.PeLegend.Show = true;

            graph.PeUserInterface.Allow.FocalRect = false;
            graph.PeUserInterface.Scrollbar.MouseDraggingX = true;
            graph.PeUserInterface.Scrollbar.MouseDraggingY = true;
            graph.PeUserInterface.Dialog.Style = true;

            graph.PeSpecial.DpiX = 600;
            graph.PeSpecial.DpiY = 600;

            //Annotation
            graph.PeAnnotation.Show = true;
            // Graph annotations are enabled and placed in front of the data and grid, so the
            // shapes written by MakeCircle and MakeEllipse show.
            graph.PeAnnotation.Graph.Show = true;
            graph.PeAnnotation.InFront = true;
            graph.PeAnnotation.InFrontOfGrid = true;
        }

        /// <summary>
        /// Same setup and ordering rules as Initialize2D, except for line plotting, medium fonts,
        /// fixed titles and labels, and no grid aspect or desk colour.
        /// </summary>
        public static void InitializeQuality(this Gigasoft.ProEssentials.Pesgo graph, int subsets, int points)
        {
            if (!counts.ContainsKey(graph))
            {
                counts[graph] = new List<int>(new int[subsets]);
            }

            graph.PePlot.MarkDataPoints = false;
            graph.PePlot.Method = Gigasoft.ProEssentials.Enums.SGraphPlottingMethod.Line;
            graph.PePlot.PointSize = Gigasoft.ProEssentials.Enums.PointSize.Medium;
            graph.PePlot.Option.LineShadows = true;
            graph.PePlot.Option.PointGradientStyle = Gigasoft.ProEssentials.Enums.PlotGradientStyle.DarkEdge;
            graph.PeColor.PointBorderColor = System.Drawing.Color.FromArgb(100, 0, 0, 0);
            graph.PePlot.Option.LineSymbolThickness = 3;

            graph.PeUserInterface.Dialog.AllowSvgExport = true;

            graph.PeConfigure.PrepareImages = true;
            graph.PeConfigure.RenderEngine = Gigasoft.ProEssentials.Enums.RenderEngine.GdiPlus;
            graph.PeConfigure.AntiAliasGraphics = false;
            graph.PeConfigure.AntiAliasText = true;
            graph.PeConfigure.CacheBmp = true;
            graph.PeConfigure.ImageAdjustLeft = 100;
            graph.PeConfigure.ImageAdjustRight = 100;
            graph.PeConfigure.ImageAdjustBottom = 100;
            graph.PeConfigure.TextShadows = Gigasoft.ProEssentials.Enums.TextShadows.None;

            graph.PeData.NullDataValue = -99999;
            graph.PeData.Subsets = subsets;
            graph.PeData.Points = points;

            graph.Clear();

            graph.PeColor.GraphBackground = System.Drawing.Color.Empty;
            graph.PeColor.BitmapGradientMode = true;
            graph.PeColor.QuickStyle = Gigasoft.ProEssentials.Enums.QuickStyle.GrnBlueOnWhite;
            graph.PeString.MainTitle = "Quality";
            graph.PeString.SubTitle = "";
            graph.PeString.XAxisLabel = "Sample (#)";
            graph.PeString.YAxisLabel = "Vector length";
            graph.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Medium;
            graph.PeFont.Fixed = true;
            graph.PeFont.MainTitle.Bold = true;
            graph.PeFont.SubTitle.Bold = true;
            graph.PeFont.Label.Bold = true;
            graph.PeLegend.Location = Gigasoft.ProEssentials.Enums.LegendLocation.Top;
            graph.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.BoxShow;
            graph.PeLegend.Show = true;

            graph.PeUserInterface.Allow.FocalRect = false;
            graph.PeUserInterface.Scrollbar.MouseDraggingX = true;
            graph.PeUserInterface.Scrollbar.MouseDraggingY = true;
            graph.PeUserInterface.Dialog.Style = true;

            graph.PeSpecial.DpiX = 600;
            graph.PeSpecial.DpiY = 600;

            //Annotation
            graph.PeAnnotation.Show = true;
            graph.PeAnnotation.Graph.Show = true;
            graph.PeAnnotation.InFront = true;
            graph.PeAnnotation.InFrontOfGrid = true;
        }

        public static void SetSubsetProperties(this Gigasoft.ProEssentials.Pesgo graph, int subset, string label, System.Drawing.Color color, Gigasoft.ProEssentials.Enums.SGraphPlottingMethods plottingMethod, Gigasoft.ProEssentials.Enums.PointType pointType, Gigasoft.ProEssentials.Enums.LineType lineType)
        {
            graph.PeString.SubsetLabels[subset] = label;
            graph.PeColor.SubsetColors[subset] = color;
            graph.PePlot.Methods[subset] = plottingMethod;
            graph.PePlot.SubsetPointTypes[subset] = pointType;
            graph.PePlot.SubsetLineTypes[subset] = lineType;
        }

        /// <summary>
        /// Writes three consecutive graph annotations from index annot and returns the last index,
        /// annot+2, so the next shape would start at the returned value plus one.
        /// </summary>
        public static int MakeCircle(this Gigasoft.ProEssentials.Pesgo graph, System.Drawing.Color color, Circle circle, int annot = 0)
        {
            int annotation = annot;
            //Assume that circle is center corrected
            double xPosition = circle.Center.X - circle.Radius;
            // The top-left corner uses Center.Y + Radius, so Y grows upward; e.g. center (10, 20)
            // with radius 5 gives (5, 25).
            double yPosition = circle.Center.Y + circle.Radius;
            graph.PeAnnotation.Graph.X[annotation] = xPosition;
            graph.PeAnnotation.Graph.Y[annotation] = yPosition;
            graph.PeAnnotation.Graph.Type[annotation] = (int)Gigasoft.ProEssentials.Enums.GraphAnnotationType.DrawElipseTopLeft;
            graph.PeAnnotation.Graph.Color[annotation] = color;
            graph.PeAnnotation.Graph.Text[annotation] = "";

            xPosition = circle.Center.X + circle.Radius;
            // Bottom-right corner of the same square; the example above gives (15, 15).
            yPosition = circle.Center.Y - circle.Radius;
            annotation++;
            graph.PeAnnotation.Graph.X[annotation] = xPosition;
            graph.PeAnnotation.Graph.Y[annotation] = yPosition;
            graph.PeAnnotation.Graph.Type[annotation] = (int)Gigasoft.ProEssentials.Enums.GraphAnnotationType.DrawElipseBottomRight;
            graph.PeAnnotation.Graph.Color[annotation] = color;
            graph.PeAnnotation.Graph.Text[annotation] = "";

            annotation++;
            // The third annotation repeats the bottom-right point with the fill type.
            graph.PeAnnotation.Graph.X[annotation] = xPosition;
            graph.PeAnnotation.Graph.Y[annotation] = yPosition;
            graph.PeAnnotation.Graph.Type[annotation] = (int)Gigasoft.ProEssentials.Enums.GraphAnnotationType.FillElipseBottomRight;
            graph.PeAnnotation.Graph.Color[annotation] = color;
            graph.PeAnnotation.Graph.Text[annotation] = "";

            return annotation;
        }

        public static int MakeEllipse(this Gigasoft.ProEssentials.Pesgo graph, System.Drawing.Color color, Ellipse ellipse, int annot = 0)
        {
            int annotation = annot;
            // A and B are averaged into one radius, so the annotations bound a square; e.g. A=4
            // and B=6 give radius 5, spanning Center.X-5 to Center.X+5.
            double radius = ((ellipse.A) + (ellipse.B)) / 2d;
            //Assume that ellipse is center corrected
            double xPosition = ellipse.Center.X - radius;
            double yPosition = ellipse.Center.Y + radius;
            graph.PeAnnotation.Graph.X[annotation] = xPosition;
            graph.PeAnnotation.Graph.Y[annotation] = yPosition;
            graph.PeAnnotation.Graph.Type[annotation] = (int)Gigasoft.ProEssentials.Enums.GraphAnnotationType.DrawElipseTopLeft;
            graph.PeAnnotation.Graph.Color[annotation] = color;
            graph.PeAnnotation.Graph.Text[annotation] = "";

            xPosition = ellipse.Center.X + radius;
            yPosition = ellipse.Center.Y - radius;
            annotation++;

            graph.PeAnnotation.Graph.X[annotation] = xPosition;
            graph.PeAnnotation.Graph.Y[annotation] = yPosition;
            graph.PeAnnotation.Graph.Type[annotation] = (int)Gigasoft.ProEssentials.Enums.GraphAnnotationType.DrawElipseBottomRight;
            graph.PeAnnotation.Graph.Color[annotation] = color;
            graph.PeAnnotation.Graph.Text[annotation] = "";

            annotation++;
            graph.PeAnnotation.Graph.X[annotation] = xPosition;
            graph.PeAnnotation.Graph.Y[annotation] = yPosition;
            graph.PeAnnotation.Graph.Type[annotation] = (int)Gigasoft.ProEssentials.Enums.GraphAnnotationType.FillElipseBottomRight;
            graph.PeAnnotation.Graph.Color[annotation] = color;
            graph.PeAnnotation.Graph.Text[annotation] = "";

            return annotation;
        }

        public static void MakeEllipse(this Gigasoft.ProEssentials.Pesgo graph, int subset, double[,] ellipse)
        {
            // A null array leaves the subset and its count untouched.
            if (ellipse == null)
            {
                return;
            }

            // Clearing first sets every slot to the null value, so rows left from a longer earlier
            // outline are not kept after the non-append write below, which only overwrites the
            // first rows.
            graph.ClearSubset(subset);

            // Each row is one point: column 0 is X and column 1 is Y, narrowed to float; PassData
            // drops rows beyond PeData.Points.
            int length = ellipse.GetLength(0);

            float[] x = new float[length];
            float[] y = new float[length];

            for (int i = 0; i < length; i++)
            {
                x[i] = (float)ellipse[i, 0];
                y[i] = (float)ellipse[i, 1];
            }

            graph.PassData(subset, x, y);
        }

    }
}
