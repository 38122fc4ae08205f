/*
 * Extension methods drive a 3D scatter chart. Initialize sets the appearance, fixes the subset and
 * point counts and resets the per-subset fill counters. After that, PassData, ClearSubset and the
 * sphere and ellipsoid generators write coordinate slices, SetScaling fixes the axis ranges, and
 * the annotation methods place markers and vectors. The static count list and zAxisUp flag are
 * shared by every graph these methods touch, so Initialize must run first, and a later Initialize
 * call replaces both. When zAxisUp is set, the second and third coordinates are exchanged in
 * PassData, SetScaling, the axis labels and the axis and vector annotations.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Calsatra.Core.Common.Shapes;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Calsatra.SeaConfig.StndApp
{
    public static class Pe3doExtension
    {
        /// <summary>
        /// Per-subset fill counters: entry i holds how many points, counted from the subset's first
        /// slot, PassData last left valid in subset i. Initialize creates it with one zero per
        /// subset and ClearSubset resets an entry to zero. Because it is static, it belongs to no
        /// particular graph.
        /// </summary>
        public static List<int> count;

        /// <summary>
        /// When true, the caller's Y and Z are exchanged before reaching the chart, so the chart's
        /// second axis carries Z. Only Initialize sets it.
        /// </summary>
        private static bool zAxisUp = false;

        /// <summary>
        /// Returns the stored fill counter. It throws while the list is null or if subset is
        /// outside the list.
        /// </summary>
        public static int Count(this Gigasoft.ProEssentials.Pe3do graph, int subset)
        {
            return Pe3doExtension.count[subset];
        }

        /// <summary>
        /// Rebuilds the chart image, then redraws it.
        /// </summary>
        public static void Reset(this Pe3do graph)
        {
            graph.PeFunction.ReinitializeResetImage();
            graph.Refresh();
        }

        /// <summary>
        /// Clears every subset in turn, which also zeroes every fill counter, so the counter list
        /// must already exist.
        /// </summary>
        public static void Clear(this Gigasoft.ProEssentials.Pe3do graph)
        {
            for (int subset = 0; subset < graph.PeData.Subsets; ++subset)
            {
                ClearSubset(graph, subset);
            }

        }

        /// <summary>
        /// Hands each of the three arrays PassData writes the subset's slice, which starts at
        /// subset × Points and is Points long, together with the null data value, then zeroes the
        /// subset's counter. A subset index at or beyond Subsets returns early and leaves the
        /// counter unchanged.
        /// </summary>
        public static void ClearSubset(this Gigasoft.ProEssentials.Pe3do graph, int subset)
        {
            //Fix PEvset array overflow
            if (subset >= graph.PeData.Subsets)
                return;
            float nullPoint = (float)graph.PeData.NullDataValue;
            Api.PEvsetEx(graph.PeSpecial.HObject, 2135, subset * graph.PeData.Points, graph.PeData.Points, 0, ref nullPoint);
            Api.PEvsetEx(graph.PeSpecial.HObject, 2140, subset * graph.PeData.Points, graph.PeData.Points, 0, ref nullPoint);
            Api.PEvsetEx(graph.PeSpecial.HObject, 2900, subset * graph.PeData.Points, graph.PeData.Points, 0, ref nullPoint);

            count[subset] = 0;
        }

         /// <summary>
         /// Fixes all three axis ranges to the given minimum and maximum and turns off manual tick
         /// lines. In z-up mode the Y and Z ranges are exchanged to match PassData. For example,
         /// minY -50, maxY 50, minZ 0 and maxZ 200 give the chart's Y axis 0..200 and its Z axis
         /// -50..50.
         /// </summary>
         public static void SetScaling(this Gigasoft.ProEssentials.Pe3do graph, double minX, double maxX,
            double minY, double maxY, double minZ, double maxZ)
        {
            graph.PeGrid.Configure.ManualScaleControlX = ManualScaleControl.MinMax;
            graph.PeGrid.Configure.ManualMinX = minX;
            graph.PeGrid.Configure.ManualMaxX = maxX;

            graph.PeGrid.Configure.ManualScaleControlY = ManualScaleControl.MinMax;
            if(zAxisUp)
            {
                graph.PeGrid.Configure.ManualMinY = minZ;
                graph.PeGrid.Configure.ManualMaxY = maxZ;
            }
            else
            {
                graph.PeGrid.Configure.ManualMinY = minY;
                graph.PeGrid.Configure.ManualMaxY = maxY;
            }
            

            graph.PeGrid.Configure.ManualScaleControlZ = ManualScaleControl.MinMax;
            if (zAxisUp)
            {
                graph.PeGrid.Configure.ManualMinZ = minY;
                graph.PeGrid.Configure.ManualMaxZ = maxY;
            }
            else
            {
                graph.PeGrid.Configure.ManualMinZ = minZ;
                graph.PeGrid.Configure.ManualMaxZ = maxZ;
            }


            graph.PeGrid.Configure.ManualXAxisTicknLine = false;
            graph.PeGrid.Configure.ManualYAxisTicknLine = false;
            graph.PeGrid.Configure.ManualZAxisTicknLine = false;
        }

       /// <summary>
       /// Writes x, y and z into one subset. The length comes from x alone, so y and z must hold at
       /// least that many elements. Without append, writing starts at the subset's first slot. With
       /// append, it starts after the points already counted, unless the new values would not fit,
       /// in which case it starts again at the first slot.
       /// </summary>
       public static void PassData(this Gigasoft.ProEssentials.Pe3do graph, int subset, float[] x, float[] y, float[] z, bool append=false)
        {
            // Capping at Points keeps the write inside this subset's slice instead of running into
            // the next subset.
            int count = Math.Min(x.Length, graph.PeData.Points);
            int start = 0;
            if (append)
            {
                // Example with Points 100 and 80 points already counted: appending 10 values
                // writes slots 80..89 and the counter becomes 90. Appending 30 exceeds the 20 free
                // slots, so writing restarts at slot 0, the counter becomes 30, and the older
                // values in slots 30..79 stay in place.
                start = (count > (graph.PeData.Points - Pe3doExtension.count[subset])) ? 0 
                    : Pe3doExtension.count[subset];
            }            
            //orientaion matrix is in sensor coordinates - with Z-up
            //graph in NED coordinates with Z-down

            float nullPoint = (float)graph.PeData.NullDataValue;
            // Each coordinate lives in one flat array with Points slots per subset, so subset 2
            // with Points 100 and start 0 begins at index 200. x always goes to the 2135 array. In
            // default mode y goes to 2140 and z to 2900; z-up mode exchanges those two.
            Api.PEvsetEx(graph.PeSpecial.HObject, 2135, subset * graph.PeData.Points + start, count, x, ref nullPoint);
            if (zAxisUp)
            {
                Api.PEvsetEx(graph.PeSpecial.HObject, 2900, subset * graph.PeData.Points + start, count, y, ref nullPoint);
                Api.PEvsetEx(graph.PeSpecial.HObject, 2140, subset * graph.PeData.Points + start, count, z, ref nullPoint);
            }
            else {
                Api.PEvsetEx(graph.PeSpecial.HObject, 2140, subset * graph.PeData.Points + start, count, y, ref nullPoint);
                Api.PEvsetEx(graph.PeSpecial.HObject, 2900, subset * graph.PeData.Points + start, count, z, ref nullPoint);
            }
            
            // The counter marks the end of the valid run, not the total written over time.
            Pe3doExtension.count[subset] = start + count;
        }

        /// <summary>
        /// Sets up the chart as a scatter plot of large sphere-shaped points, rotated by mouse
        /// dragging rather than automatically, with the legend on top, annotations in front and
        /// every subset cleared. It must run before any method here that reads the counter list.
        /// Calling it again replaces both the counters and the z-up flag for all graphs.
        /// </summary>
        public static void Initialize(this Gigasoft.ProEssentials.Pe3do graph, int subsets, int points, bool zup = false)
        {
            //Initialize
            count = new List<int>(new int[subsets]);
            // The flag is stored before the axis labels below, which read it.
            Pe3doExtension.zAxisUp = zup;

            graph.PePlot.PolyMode = PolyMode.Scatter;
            graph.PePlot.Method = ThreeDGraphPlottingMethod.Cube;
            graph.PePlot.MethodII = ThreeDGraphPlottingMethodII.Sphere;
            graph.PePlot.ComparisonSubsets = 1;
            graph.PePlot.Option.PointGradientStyle = Gigasoft.ProEssentials.Enums.PlotGradientStyle.Sphere;
            graph.PeColor.PointBorderColor = Color.FromArgb(100, 0, 0, 0);
            graph.PePlot.Option.LineSymbolThickness = 3;
            graph.PeUserInterface.Dialog.AllowSvgExport = true;

            //Plot Data Point Symbols
            graph.PePlot.MarkDataPoints = true;
            graph.PePlot.PointSize = Gigasoft.ProEssentials.Enums.PointSize.Large;

            //Configure
            graph.PeConfigure.PrepareImages = true;
            graph.PeConfigure.RenderEngine = RenderEngine.Direct2D;
            graph.PeConfigure.AntiAliasGraphics = true;
            graph.PeConfigure.AntiAliasText = true;
            graph.PeConfigure.CacheBmp = true;
            graph.PeConfigure.ImageAdjustLeft = 100;
            graph.PeConfigure.ImageAdjustRight = 100;
            graph.PeConfigure.ImageAdjustBottom = 100;
            graph.PeConfigure.TextShadows = TextShadows.None;

            //2D Data
            graph.PeData.NullDataValue = -99999e0;
            // Subsets and Points size the flat coordinate arrays. The counter list above was sized
            // from the same subsets argument, so the two agree.
            graph.PeData.Subsets = subsets;
            graph.PeData.Points = points;
            // Clear comes after the new Subsets, Points and null data value are set, so it works
            // on the new layout. It also needs the counter list created at the top of this method.
            graph.Clear();

            //Grid Aspect Ratios
            graph.PeGrid.Option.GridAspectX = 1f;
            graph.PeGrid.Option.GridAspectY = 1f;
            graph.PeGrid.Option.GridAspectZ = 1f;

            //Color    
            graph.PeColor.GraphBackground = Color.Empty;
            graph.PeColor.BitmapGradientMode = true;
            graph.PeColor.QuickStyle = QuickStyle.DarkGrayNoGradient;

            //Text   
            graph.PeString.MainTitle = "3D field";

            graph.PeString.SubTitle = "";
            graph.PeString.XAxisLabel = "X (counts)";
            // The labels follow the same exchange as SetScaling and PassData, so in z-up mode the
            // chart's Y axis is titled Z.
            if (zAxisUp)
            {
                graph.PeString.YAxisLabel = "Z (counts)";
                graph.PeString.ZAxisLabel = "Y (counts)";
            }
            else
            {
                graph.PeString.YAxisLabel = "Y (counts)";
                graph.PeString.ZAxisLabel = "Z (counts)";
            }

            //Font
            graph.PeFont.FontSize = Gigasoft.ProEssentials.Enums.FontSize.Medium;
            graph.PeFont.Fixed = true;
            graph.PeFont.MainTitle.Bold = true;
            graph.PeFont.SubTitle.Bold = true;
            graph.PeFont.Label.Bold = true;


            //Enable legend
            graph.PeLegend.Location = LegendLocation.Top;
            graph.PeLegend.Style = SimpleLegendStyle.Text;
            graph.PeLegend.Show = true;

            //Enable 3D rotation
            graph.PeUserInterface.Allow.FocalRect = false;
            graph.PeUserInterface.Scrollbar.HorzScrollBar = false;
            graph.PeUserInterface.Scrollbar.VertScrollBar = false;
            graph.PeUserInterface.Scrollbar.ViewingHeight = 0;
            graph.PeUserInterface.Scrollbar.DegreeOfRotation = 180;
            graph.PeUserInterface.RotationDetail = Gigasoft.ProEssentials.Enums.RotationDetail.FullDetail;
            graph.PeUserInterface.RotationSpeed = 50;
            graph.PeUserInterface.RotationIncrement = Gigasoft.ProEssentials.Enums.RotationIncrement.Speed_60FPS;
            graph.PeUserInterface.AutoRotation = false;
            graph.PeUserInterface.Scrollbar.MouseDraggingX = true;
            graph.PeUserInterface.Scrollbar.MouseDraggingY = true;
            graph.PeUserInterface.Dialog.Style = true;

            //Performance Enhancement
            graph.PeSpecial.DpiX = 600;
            graph.PeSpecial.DpiY = 600;

            //Graph Annotations
            graph.PeAnnotation.Show = true;
            graph.PeAnnotation.Graph.Show = true;
            graph.PeAnnotation.InFront = true;
            graph.PeAnnotation.InFrontOfGrid = true;
        }

        /// <summary>
        /// Places six annotations, two per axis, in slots annot..annot+5, and returns annot+6 as
        /// the next free slot. Each axis gets one mark at its manual minimum using the caller's
        /// type and one at its manual maximum using type 45; both marks sit on the axis, with the
        /// other two coordinates at zero. The positions come from the manual min and max, so call
        /// this after SetScaling. In z-up mode the second axis then spans the Z range and is
        /// labelled Z.
        /// </summary>
        public static int UpdateAxisAnnotations(this Gigasoft.ProEssentials.Pe3do graph, Color color, GraphAnnotationType type, int annot = 0)
        {
            int current = annot;

            graph.PeAnnotation.Graph.X[current] = graph.PeGrid.Configure.ManualMinX;
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = (float)0;
            graph.PeAnnotation.Graph.Type[current] = (int)type;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "X";
            current++;

            graph.PeAnnotation.Graph.X[current] = graph.PeGrid.Configure.ManualMaxX;
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = (float)0;
            graph.PeAnnotation.Graph.Type[current] = 45;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "X";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)0;
            graph.PeAnnotation.Graph.Y[current] = graph.PeGrid.Configure.ManualMinY;
            graph.PeAnnotation.Graph.Z[current] = (float)0;
            graph.PeAnnotation.Graph.Type[current] = (int)type;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = zAxisUp ? "Z" : "Y";
            current++;
            graph.PeAnnotation.Graph.X[current] = (float)0;
            graph.PeAnnotation.Graph.Y[current] = graph.PeGrid.Configure.ManualMaxY;
            graph.PeAnnotation.Graph.Z[current] = (float)0;
            graph.PeAnnotation.Graph.Type[current] = 45;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = zAxisUp ? "Z" : "Y";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)0;
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = graph.PeGrid.Configure.ManualMinZ;
            graph.PeAnnotation.Graph.Type[current] = (int)type;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = zAxisUp ? "Y" : "Z";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)0;
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = graph.PeGrid.Configure.ManualMaxZ;
            graph.PeAnnotation.Graph.Type[current] = 45;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = zAxisUp ? "Y" : "Z";
            current++;

            return current;
        }

        //For visually checking manual scaling in the graph
        public static int UpdateTestAnnotations(this Gigasoft.ProEssentials.Pe3do graph, Color color, int annot = 0)
        {
            // Adds fourteen annotations starting at slot annot and returns annot+14. First come
            // two text markers at (-1000,-1000,-1000) and (1000,1000,1000). Then come three groups
            // of four text boxes: the first group with Y at zero, the second with X at zero and
            // the third with Z at zero.
            int current = annot;
            graph.PeAnnotation.InFront = true;

            //Test text at upper and lower corners, must be outside scaling rages
            graph.PeAnnotation.Graph.X[current] = (float)-1000;
            graph.PeAnnotation.Graph.Y[current] = (float)-1000;
            graph.PeAnnotation.Graph.Z[current] = (float)-1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.Text;
            graph.PeAnnotation.Graph.Color[current] = Color.CornflowerBlue;
            graph.PeAnnotation.Graph.Text[current] = "-1,-1,-1";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)1000;
            graph.PeAnnotation.Graph.Y[current] = (float)1000;
            graph.PeAnnotation.Graph.Z[current] = (float)1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.Text;
            graph.PeAnnotation.Graph.Color[current] = Color.CornflowerBlue;
            graph.PeAnnotation.Graph.Text[current] = "1,1,1";
            current++;


            //Use opaque annotation rectangles for orientation
            color = Color.FromArgb(215, 122, 122, 122);

            //XplusY quadrant
            graph.PeAnnotation.Graph.X[current] = (float)1000; //&model (v2,v1) &headUp (v1rev,v2)
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = (float)-1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderTL;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "TopLeft";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)1000; //&model (v2,v1) &headUp (v1rev,v2)
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = (float)1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderBR;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "BottomRight";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)-1000; //&model (v2,v1) &headUp (v1rev,v2)
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = (float)1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderBR;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "BottomRight";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)-1000; //&model (v2,v1) &headUp (v1rev,v2)
            graph.PeAnnotation.Graph.Y[current] = (float)0;
            graph.PeAnnotation.Graph.Z[current] = (float)-1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorder;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "";
            current++;


            //YplusZ quadrant
            color = Color.FromArgb((int)(0.50 * 255), 122, 122, 122);
            // The first group's boxes use alpha 215. Here (int)(0.50 × 255) gives 127, and the
            // next group's (int)(0.25 × 255) truncates 63.75 to 63, so each group is fainter than
            // the one before.
            graph.PeAnnotation.Graph.X[current] = (float)0; //&model (v3,v2) &headUp (v2rev,v3rev)
            graph.PeAnnotation.Graph.Y[current] = (float)1000;
            graph.PeAnnotation.Graph.Z[current] = (float)-1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderTL;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "TopLeft";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)0; //&model (v3,v2) &headUp (v2rev,v3rev)
            graph.PeAnnotation.Graph.Y[current] = (float)1000;  //base face dx
            graph.PeAnnotation.Graph.Z[current] = (float)1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderBR;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "BottomRight";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)0; //&model (v3rev,v1rev) &headUp (v1,v3)
            graph.PeAnnotation.Graph.Y[current] = (float)-1000;
            graph.PeAnnotation.Graph.Z[current] = (float)1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderBR;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "BottomRight";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)0; //&model (v3rev,v1rev) &headUp (v1,v3)
            graph.PeAnnotation.Graph.Y[current] = (float)-1000;
            graph.PeAnnotation.Graph.Z[current] = (float)-1000;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorder;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "";
            current++;


            //XplusZ quadrant
            color = Color.FromArgb((int)(0.25 * 255), 122, 122, 122);
            graph.PeAnnotation.Graph.X[current] = (float)-1000; //&model (v1,v3) &headUp (v3,v1rev)
            graph.PeAnnotation.Graph.Y[current] = (float)1000;
            graph.PeAnnotation.Graph.Z[current] = (float) 0;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderTL;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "TopLeft";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)1000; //&model (v1,v3) &headUp (v3,v1rev)
            graph.PeAnnotation.Graph.Y[current] = (float)1000;
            graph.PeAnnotation.Graph.Z[current] = (float)0;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderBR;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "BottomRight";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)1000; // &model (v1rev,v3rev) &headUp (v3rev,v1)
            graph.PeAnnotation.Graph.Y[current] = (float)-1000;
            graph.PeAnnotation.Graph.Z[current] = (float)0;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorderBR;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "BottomRight";
            current++;

            graph.PeAnnotation.Graph.X[current] = (float)-1000; // &model (v1rev,v3rev) &headUp (v3rev,v1)
            graph.PeAnnotation.Graph.Y[current] = (float)-1000;
            graph.PeAnnotation.Graph.Z[current] = (float)0;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.TextBoxNoBorder;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "";
            current++;

            return current;
        }

        //Draw a 3D vector using multiple annotations
        //(0,0,0) - (x,y,z)
        public static int DrawVector(this Gigasoft.ProEssentials.Pe3do graph, float x, float y, float z, Color color, int annot = 0)
        {
            // Uses two slots: a point annotation at the origin in slot annot, and an arrow with a
            // sphere head at the vector's end in slot annot+1. The returned value is annot+1,
            // which is the head's own slot, not the slot after it.
            int current = annot;

            //Tail
            graph.PeAnnotation.Graph.X[current] = 0;
            graph.PeAnnotation.Graph.Y[current] = 0;
            graph.PeAnnotation.Graph.Z[current] = 0;
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.Point;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "";
            current++;

            //Head
            graph.PeAnnotation.Graph.X[current] = x;
            // In z-up mode the head's Y and Z are exchanged, matching PassData.
            graph.PeAnnotation.Graph.Y[current] = (zAxisUp ? z : y);
            graph.PeAnnotation.Graph.Z[current] = (zAxisUp ? y : z);
            graph.PeAnnotation.Graph.Type[current] = (int)GraphAnnotationType.ArrowPlusSphereHead;
            graph.PeAnnotation.Graph.Color[current] = color;
            graph.PeAnnotation.Graph.Text[current] = "";
            return current;
        }

        /// <summary>
        /// Sets one subset's legend label, colour, plotting method, point type and line type, each
        /// stored at the subset's index.
        /// </summary>
        public static void SetSubsetProperties(this Pe3do graph, int subset, string label, Color color, ThreeDGraphPlottingMethods plottingMethod,
            PointType pointType, LineType lineType)
        {
            graph.PeString.SubsetLabels[subset] = label;
            graph.PeColor.SubsetColors[subset] = color;
            graph.PePlot.Methods[subset] = plottingMethod;
            graph.PePlot.SubsetPointTypes[subset] = pointType;
            graph.PePlot.SubsetLineTypes[subset] = lineType;
        }

        /// <summary>
        /// Clears one subset, then fills it with a scatter cloud of points on the given sphere. Two
        /// grids are generated at 10-degree spacing: the first runs its inner loop over beta
        /// (latitude), the second over alpha (longitude). Both take each angle through 0..360
        /// degrees. Because PassData truncates to Points, the subset needs at least 2738 slots to
        /// show every point.
        /// </summary>
        public static void MakeScatterSphere(this Pe3do graph, int subset, Sphere sphere)
        {
            //points      
            const double step = 10.0;       // In degrees
            const double piconv = 2 * Math.PI / 360;
            //Number of points between 0..360 in "step" step
            int m = Convert.ToInt32(360.0 / step) + 1;
            // With a 10-degree step, m = n = 360/10 + 1 = 37, so each grid has 1369 points and the
            // arrays hold 2 × 37 × 37 = 2738. The angle increments below use the literal 10, not
            // step, so changing step alone changes the counts but not the spacing.
            int n = Convert.ToInt32(360.0 / step) + 1;

            int arraysize = 2 * m * n;
            ClearSubset(graph, subset);//clear the subset before plotting a new one
            float[] x = new float[arraysize];
            float[] y = new float[arraysize];
            float[] z = new float[arraysize];

            double alpha = 0.0;     // Longitude
            double beta = 0.0;      // latitude
            int index = 0;
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    // The first grid fills slots 0 up to 36 × 37 + 36 = 1368.
                    index = i * n + j;

                    x[index] = (float)(sphere.Center.X + sphere.Radius * Math.Cos(alpha) * Math.Sin(beta));
                    if(zAxisUp)
                    {
                        y[index] = (float)(sphere.Center.Z + sphere.Radius * Math.Sin(alpha) * Math.Sin(beta));
                        z[index] = (float)(sphere.Center.Y + sphere.Radius * Math.Cos(beta));
                    }
                    else
                    {
                        z[index] = (float)(sphere.Center.Y + sphere.Radius * Math.Sin(alpha) * Math.Sin(beta));
                        y[index] = (float)(sphere.Center.Z + sphere.Radius * Math.Cos(beta));
                    }
                    beta += 10 * piconv;
                }
                alpha += 10 * piconv;
                beta = 0.0;
            }

            //More points based on a transposed sphere
            int offset = index + 1;
            // The second grid starts at offset 1369, one past the first grid's last slot, and
            // fills slots 1369..2737.
            alpha = 0.0;
            beta = 0.0;
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < m; i++)
                {
                    index = offset + j * m + i;

                    x[index] = (float)(sphere.Center.X + sphere.Radius * Math.Cos(alpha) * Math.Sin(beta));
                    if(zAxisUp)
                    {
                        y[index] = (float)(sphere.Center.Z + sphere.Radius * Math.Sin(alpha) * Math.Sin(beta));
                        z[index] = (float)(sphere.Center.Y + sphere.Radius * Math.Cos(beta));
                    }
                    else {
                        z[index] = (float)(sphere.Center.Y + sphere.Radius * Math.Sin(alpha) * Math.Sin(beta));
                        y[index] = (float)(sphere.Center.Z + sphere.Radius * Math.Cos(beta));
                    }
                    alpha += 10 * piconv;
                }
                beta += 10 * piconv;
                alpha = 0.0;
            }

            // The arrays are passed in the order x, z, y. In default mode, PassData's y argument
            // therefore holds Center.Y plus the sine-sine term, and its z argument holds Center.Z
            // plus the cosine term. In z-up mode, both the swap made while generating the arrays
            // and PassData's own exchange apply.
            graph.PassData(subset, x, z, y);
        }

        /// <summary>
        /// Does the same as MakeScatterSphere with a separate radius per axis, but beta (latitude)
        /// runs only through 0..180 degrees, so each grid covers the surface once.
        /// </summary>
        public static void MakeScatterEllipsoid(this Pe3do graph, int subset, Ellipsoid ellipsoid)
        {
            //points      
            double step = 10.0;       // In degrees
            double piconv = 2 * Math.PI / 360;
            //Number of points between 0..360 in "step" step
            int m = Convert.ToInt32(360.0 / step) + 1;
            step = 10.0;
            // Here m = 37 and n = 180/10 + 1 = 19, so each grid has 703 points and the arrays hold
            // 2 × 37 × 19 = 1406. The first grid fills slots 0..702 and the second fills slots
            // 703..1405.
            int n = Convert.ToInt32(180.0 / step) + 1;
            int arraysize = 2 * m * n;

            ClearSubset(graph, subset);//clear the subset before plotting a new one
            float[] x = new float[arraysize];
            float[] y = new float[arraysize];
            float[] z = new float[arraysize];

            double alpha = 0.0;     // Longitude
            double beta = 0.0;      // latitude
            int index = 0;
            for (int i = 0; i < m; i++)
            {
                for (int j = 0; j < n; j++)
                {
                    index = i * n + j;
                    x[index] = (float)(ellipsoid.Center.X + ellipsoid.Radius.X * Math.Cos(alpha) * Math.Sin(beta));
                    if(zAxisUp)
                    {
                        y[index] = (float)(ellipsoid.Center.Z + ellipsoid.Radius.Z * Math.Sin(alpha) * Math.Sin(beta));
                        z[index] = (float)(ellipsoid.Center.Y + ellipsoid.Radius.Y * Math.Cos(beta));
                    }
                    else
                    {
                        z[index] = (float)(ellipsoid.Center.Y + ellipsoid.Radius.Y * Math.Sin(alpha) * Math.Sin(beta));
                        y[index] = (float)(ellipsoid.Center.Z + ellipsoid.Radius.Z * Math.Cos(beta));
                    }

                    beta += 10 * piconv;
                }
                alpha += 10 * piconv;
                beta = 0.0;
            }

            //More points based on a transposed sphere
            int offset = index + 1;
            alpha = 0.0;
            beta = 0.0;
            for (int j = 0; j < n; j++)
            {
                for (int i = 0; i < m; i++)
                {
                    index = offset + j * m + i;

                    x[index] = (float)(ellipsoid.Center.X + ellipsoid.Radius.X * Math.Cos(alpha) * Math.Sin(beta));
                    if(zAxisUp)
                    {
                        y[index] = (float)(ellipsoid.Center.Z + ellipsoid.Radius.Z * Math.Sin(alpha) * Math.Sin(beta));
                        z[index] = (float)(ellipsoid.Center.Y + ellipsoid.Radius.Y * Math.Cos(beta));
                    }
                    else
                    {
                        z[index] = (float)(ellipsoid.Center.Y + ellipsoid.Radius.Y * Math.Sin(alpha) * Math.Sin(beta));
                        y[index] = (float)(ellipsoid.Center.Z + ellipsoid.Radius.Z * Math.Cos(beta));
                    }

                    alpha += 10 * piconv;
                }
                beta += 10 * piconv;
                alpha = 0.0;
            }
            // Uses the same x, z, y argument order as MakeScatterSphere, with each per-axis radius
            // travelling with its centre component.
            graph.PassData(subset, x, z, y);
        }
    }   //end extension class
} //end namespace
