/*
 * Extension methods that set up and feed a ProEssentials Pego line graph, keeping a per-graph,
 * per-subset count of filled points in a shared static dictionary. InitializeQuality must run
 * first for a graph, because it creates that graph's count list, and Count, Clear, ClearSubset,
 * Shift and PassData all index it directly. The Y data is one flat array in which subset s
 * occupies the block from s*Points to (s+1)*Points - 1. PassData writes into that block and
 * updates the count, while Shift, Clear and ClearSubset rewrite data and lower or zero the counts.
 */
using Gigasoft.ProEssentials;
using Calsatra.SeaConfig.Core.Misc;
using Calsatra.SeaConfig.ViewControls;
using System;
using System.Collections.Generic;

namespace Calsatra.SeaConfig.StndApp
{
    public static class PegoExtension
    {
        /// <summary>
        /// Keyed by the graph instance and holding one fill count per subset, each count ranging
        /// from 0 to PeData.Points; the dictionary is static, so it is shared across all graphs.
        /// </summary>
        static Dictionary<object, List<int>> counts = new Dictionary<object, List<int>>();

        /// <summary>
        /// Throws KeyNotFoundException if InitializeQuality has not been called for this graph.
        /// </summary>
        public static int Count(this Pego graph, int subset) => counts[graph][subset];

        public static void PartialReset(this Pego graph, int startingPoint, int pointsToDraw)
        {
            graph.PeFunction.PartialResetImage(startingPoint, pointsToDraw);
            graph.Refresh();
        }

        public static void Reset(this Pego graph)
        {
            graph.PeFunction.ReinitializeResetImage();
            graph.Refresh();
        }

        public static void Clear(this Pego graph)
        {
            //Clear entire graph
            float nullDataValue = (float)graph.PeData.NullDataValue;
            graph.PeData.Y.Initialize(nullDataValue);
            for(int i = 0; i < graph.PeData.Subsets; i++)
                counts[graph][i] = 0;
        }

        public static void ClearSubset(this Pego graph, int subset)
        {
            //Clear subset grid
            float value = 0f;
            // Covers exactly one subset's block with no source array and a value of zero; for
            // example, with Points = 500 and subset 2, the range is 1000 to 1499.
            Api.PEvsetEx(graph.PeSpecial.HObject, 2140, subset * graph.PeData.Points, graph.PeData.Points, null, ref value);
            counts[graph][subset] = 0;
        }

        public static void Shift(this Pego graph, int points)
        {
            // The array is all zeros and sized for every subset at the given point count.
            float[] y = new float[graph.PeData.Subsets * points];
            Api.PEvsetW(graph.PeSpecial.HObject, 3276, y, points);
            for (int i = 0; i < graph.PeData.Subsets; i++)
                counts[graph][i] = Math.Max(counts[graph][i] - points, 0);
            // The image is rebuilt in full because every subset's data moved.
            graph.Reset();
        }

        public static void SetTableAnnotation(this Pego graph, float avg, float stdev, float corravg, float corrstdev)
        {
            //Table annotation
            graph.PeAnnotation.Table.Working = 0;
            graph.PeAnnotation.Table.Rows = 2;
            graph.PeAnnotation.Table.Columns = 2;
            graph.PeAnnotation.Table.TextSize = 95;
            graph.PeAnnotation.Table.Width = 20;
            graph.PeAnnotation.Table.HeaderRows = 0;
            graph.PeAnnotation.Table.HeaderColumn = false;
            graph.PeAnnotation.Table.Moveable = Gigasoft.ProEssentials.Enums.TAMoveable.Unmoveable;
            graph.PeAnnotation.Table.Show = true;
            // Row 0 shows the first pair of statistics and row 1 shows the corr pair, each
            // formatted to two decimals; the rows take the colors of subsets 0 and 1, so the graph
            // needs at least two subset colors.
            graph.PeAnnotation.Table.BackColor = System.Drawing.Color.Empty;
            graph.PeAnnotation.Table.Border = Gigasoft.ProEssentials.Enums.TABorder.NoBorder;
            graph.PeAnnotation.Table.BevelStyle = Gigasoft.ProEssentials.Enums.BevelStyle.Sunken;
            //table text
            graph.PeAnnotation.Table.Text[0, 0] = string.Format("μ={0:0.00}", avg);
            graph.PeAnnotation.Table.Text[0, 1] = string.Format("σ={0:0.00}", stdev);
            graph.PeAnnotation.Table.Text[1, 0] = string.Format("μ={0:0.00}", corravg);
            graph.PeAnnotation.Table.Text[1, 1] = string.Format("σ={0:0.00}", corrstdev);
            graph.PeAnnotation.Table.Color[0, 0] = graph.PeColor.SubsetColors[0];
            graph.PeAnnotation.Table.Color[0, 1] = graph.PeColor.SubsetColors[0];
            graph.PeAnnotation.Table.Color[1, 0] = graph.PeColor.SubsetColors[1];
            graph.PeAnnotation.Table.Color[1, 1] = graph.PeColor.SubsetColors[1];
            graph.PeAnnotation.Table.Location = Gigasoft.ProEssentials.Enums.GraphTALocation.RightBottomOutside;

        }

        public static void SetScaling(this Pego graph, double minY, double maxY, bool auto = true)
        {
            //Scaling
            graph.PeGrid.Configure.ManualScaleControlY = auto ? 
                Gigasoft.ProEssentials.Enums.ManualScaleControl.None : 
                Gigasoft.ProEssentials.Enums.ManualScaleControl.MinMax;
            // minY and maxY are written to both the manual and the zoom limits, whichever value
            // auto has.
            graph.PeGrid.Configure.ManualMinY = minY;
            graph.PeGrid.Configure.ManualMaxY = maxY;
            graph.PeGrid.Zoom.MinY = minY;
            graph.PeGrid.Zoom.MaxY = maxY;
            graph.PeUserInterface.Dialog.Axis = true;
            graph.PeGrid.Configure.ManualYAxisTicknLine = false;
        }

        public static void PassData(this Pego graph, int subset, float[] y, bool append = false)
        {
            // Input longer than Points is truncated, so at most one full block is written per
            // call.
            int size = Math.Min(y.Length, graph.PeData.Points);
            int offset = 0;
            if (append)
            {
                // When the new data does not fit in the space left, writing restarts at the start
                // of the block. For example, with Points = 100 and a count of 80, a 30-value input
                // gives offset 0 and a count of 30, whereas a 15-value input gives offset 80 and a
                // count of 95. A size exactly equal to the space left still appends.
                offset = size > (graph.PeData.Points - counts[graph][subset]) ? 0 : counts[graph][subset];
                counts[graph][subset] = offset + size;
            }
            else
                counts[graph][subset] = size;
            float nullData = 0;
            Api.PEvsetEx(graph.PeSpecial.HObject, 2140, subset * graph.PeData.Points + offset, size, y, ref nullData);
            // The plotted length follows the subset passed most recently, not the longest subset.
            graph.PeGrid.PointsToGraph = counts[graph][subset];
            if(append)
                graph.PartialReset(offset, size);
        }

        public static void InitializeQuality(this Pego graph, int subsets, int points)
        {
            // An existing count list is kept as it is, so calling this again with a different
            // subset count does not resize it.
            if (!counts.ContainsKey(graph))
                counts[graph] = new List<int>(new int[subsets]);
            graph.PePlot.MarkDataPoints = false;
            graph.PePlot.Method = Gigasoft.ProEssentials.Enums.GraphPlottingMethod.Line;
            graph.PePlot.PointSize = Gigasoft.ProEssentials.Enums.PointSize.Large;
            graph.PePlot.Option.LineShadows = true;
            graph.PePlot.Option.PointGradientStyle = Gigasoft.ProEssentials.Enums.PlotGradientStyle.Brightness;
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
            // The null value has to be set before Clear below, because Clear fills Y with this
            // value.
            graph.PeData.NullDataValue = -99999d;
            graph.PeData.Subsets = subsets;
            graph.PeData.Points = points;
            graph.PeGrid.PointsToGraphInit = Gigasoft.ProEssentials.Enums.PointsToGraphInit.FirstPoints;
            // Runs after Subsets and Points are set and after the count list exists, because it
            // fills the whole Y array and zeroes one count per subset.
            graph.Clear();
            graph.PeColor.GraphBackground = System.Drawing.Color.Empty;
            graph.PeColor.BitmapGradientMode = true;
            graph.PeColor.QuickStyle = Gigasoft.ProEssentials.Enums.QuickStyle.CanvasBlue;
            graph.PeString.MainTitle = LocalizationHelper.GetValue("CalibrationWindow.Normals");
            graph.PeString.SubTitle = "";
            graph.PeString.XAxisLabel = LocalizationHelper.GetValue("CalibrationWindow.Sample");
            graph.PeString.YAxisLabel = LocalizationHelper.GetValue("CalibrationWindow.NormalValue");
            // The index -1 is passed to PointLabels as it stands.
            graph.PeString.PointLabels[-1] = "0";
            graph.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Medium;
            graph.PeFont.Fixed = true;
            graph.PeFont.MainTitle.Bold = true;
            graph.PeFont.SubTitle.Bold = true;
            graph.PeFont.Label.Bold = true;
            graph.PeLegend.Location = Gigasoft.ProEssentials.Enums.LegendLocation.Top;
            graph.PeLegend.Style = Gigasoft.ProEssentials.Enums.LegendStyle.OneLine;
            graph.PeLegend.Show = true;
            graph.PeUserInterface.Allow.FocalRect = false;
            graph.PeUserInterface.Scrollbar.MouseDraggingX = true;
            graph.PeUserInterface.Scrollbar.MouseDraggingY = true;
            graph.PeUserInterface.Dialog.Style = true;
            graph.PeSpecial.DpiX = 600;
            graph.PeSpecial.DpiY = 600;
            graph.PeAnnotation.Show = true;
            graph.PeAnnotation.Graph.Show = true;
            graph.PeAnnotation.InFront = true;
            graph.PeAnnotation.InFrontOfGrid = true;
            graph.PeUserInterface.Allow.Zooming = Gigasoft.ProEssentials.Enums.AllowZooming.HorzAndVert;
        }

        public static void SetSubsetProperties(this Pego graph, int subset, string label, System.Drawing.Color color, Gigasoft.ProEssentials.Enums.GraphPlottingMethods plottingMethod, Gigasoft.ProEssentials.Enums.PointType pointType, Gigasoft.ProEssentials.Enums.LineType lineType)
        {
            // The subset index must be within 0 to PeData.Subsets - 1 for the per-subset arrays it
            // updates.
            graph.PeString.SubsetLabels[subset] = label;
            graph.PeColor.SubsetColors[subset] = color;
            graph.PePlot.Methods[subset] = plottingMethod;
            graph.PePlot.SubsetPointTypes[subset] = pointType;
            graph.PePlot.SubsetLineTypes[subset] = lineType;
        }
    }
}
