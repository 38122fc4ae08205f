// Stand-in for Gigasoft ProEssentials (not served): the property groups of the charts (PeData, PeGrid, PeColor, ...); they hold what is set.
using System.Drawing;
using Gigasoft.ProEssentials.Enums;

namespace Gigasoft.ProEssentials
{
    public class PeData
    {
        private int subsets = 1, points = 1;

        public PeData()
        {
            Resize();
        }

        public int Subsets { get => subsets; set { subsets = value; Resize(); } }
        public int Points { get => points; set { points = value; Resize(); } }
        public double NullDataValue { get; set; } = -99999;
        public PeDataArray X { get; } = new PeDataArray();
        public PeDataArray Y { get; } = new PeDataArray();
        public PeDataArray Z { get; } = new PeDataArray();

        private void Resize()
        {
            X.Resize(subsets, points);
            Y.Resize(subsets, points);
            Z.Resize(subsets, points);
        }
    }

    public class PeGridConfigure
    {
        public ManualScaleControl ManualScaleControlX { get; set; }
        public ManualScaleControl ManualScaleControlY { get; set; }
        public ManualScaleControl ManualScaleControlZ { get; set; }
        public double ManualMinX { get; set; }
        public double ManualMaxX { get; set; }
        public double ManualMinY { get; set; }
        public double ManualMaxY { get; set; }
        public double ManualMinZ { get; set; }
        public double ManualMaxZ { get; set; }
        public bool ManualXAxisTicknLine { get; set; }
        public bool ManualYAxisTicknLine { get; set; }
        public bool ManualZAxisTicknLine { get; set; }
    }

    public class PeGridOption
    {
        public float GridAspect { get; set; }
        public float GridAspectX { get; set; }
        public float GridAspectY { get; set; }
        public float GridAspectZ { get; set; }
    }

    public class PeGridZoom
    {
        public double MinX { get; set; }
        public double MaxX { get; set; }
        public double MinY { get; set; }
        public double MaxY { get; set; }
    }

    public class PeGrid
    {
        public PeGridConfigure Configure { get; } = new PeGridConfigure();
        public PeGridOption Option { get; } = new PeGridOption();
        public PeGridZoom Zoom { get; } = new PeGridZoom();
        public int PointsToGraph { get; set; }
        public PointsToGraphInit PointsToGraphInit { get; set; }
    }

    public class PeColor
    {
        public bool BitmapGradientMode { get; set; }
        public Color Desk { get; set; }
        public Color GraphBackground { get; set; }
        public Color PointBorderColor { get; set; }
        /// <summary>
        /// Only the chosen style is stored here; in ProEssentials, setting a quick style also
        /// changes a group of the chart's colors, which this stub never does.
        /// </summary>
        public QuickStyle QuickStyle { get; set; }
        public PeArray<Color> SubsetColors { get; } = new PeArray<Color>();
    }

    public class PeConfigure
    {
        public bool PrepareImages { get; set; }
        public RenderEngine RenderEngine { get; set; }
        public bool AntiAliasGraphics { get; set; }
        public bool AntiAliasText { get; set; }
        public bool CacheBmp { get; set; }
        public int ImageAdjustLeft { get; set; }
        public int ImageAdjustRight { get; set; }
        public int ImageAdjustBottom { get; set; }
        public TextShadows TextShadows { get; set; }
    }

    public class PeFontStyle
    {
        public bool Bold { get; set; }
    }

    public class PeFont
    {
        public FontSize FontSize { get; set; }
        public bool Fixed { get; set; }
        public PeFontStyle MainTitle { get; } = new PeFontStyle();
        public PeFontStyle SubTitle { get; } = new PeFontStyle();
        public PeFontStyle Label { get; } = new PeFontStyle();
        public float SizeLegendCntl { get; set; } = 1f;
    }

    /// <summary>Redraw requests: each repaints the chart.</summary>
    public class PeFunction
    {
        private readonly System.Windows.Forms.Control chart;

        internal PeFunction(System.Windows.Forms.Control chart)
        {
            this.chart = chart;
        }

        /// <summary>
        /// Both arguments are ignored and the whole control is repainted; in ProEssentials this
        /// call redraws only the given span of points.
        /// </summary>
        public void PartialResetImage(int startingPoint, int pointsToDraw) => chart.Invalidate();
        /// <summary>
        /// This only invalidates the control; in ProEssentials, Reinitialize first reprocesses the
        /// property settings, and ReinitializeResetImage also rebuilds the chart image before it is
        /// shown.
        /// </summary>
        public void Reinitialize() => chart.Invalidate();
        public void ReinitializeResetImage() => chart.Invalidate();
    }

    public class PeSpecial
    {
        public System.IntPtr HObject { get; internal set; }
        public int DpiX { get; set; }
        public int DpiY { get; set; }
    }

    public class PeString
    {
        public string MainTitle { get; set; } = "";
        public string SubTitle { get; set; } = "";
        public string XAxisLabel { get; set; } = "";
        public string YAxisLabel { get; set; } = "";
        public string ZAxisLabel { get; set; } = "";
        public PeArray<string> PointLabels { get; } = new PeArray<string>();
        public PeArray<string> SubsetLabels { get; } = new PeArray<string>();
    }

    public class PeUserInterfaceAllow
    {
        public bool FocalRect { get; set; }
        public AllowZooming Zooming { get; set; }
    }

    public class PeUserInterfaceDialog
    {
        public bool AllowSvgExport { get; set; }
        public bool Axis { get; set; }
        public bool Style { get; set; }
    }

    public class PeUserInterfaceScrollbar
    {
        public int DegreeOfRotation { get; set; }
        public bool HorzScrollBar { get; set; }
        public bool VertScrollBar { get; set; }
        public bool MouseDraggingX { get; set; }
        public bool MouseDraggingY { get; set; }
        public int ViewingHeight { get; set; }
    }

    public class PeUserInterface
    {
        public PeUserInterfaceAllow Allow { get; } = new PeUserInterfaceAllow();
        public PeUserInterfaceDialog Dialog { get; } = new PeUserInterfaceDialog();
        public PeUserInterfaceScrollbar Scrollbar { get; } = new PeUserInterfaceScrollbar();
        public bool AutoRotation { get; set; }
        public RotationDetail RotationDetail { get; set; }
        public RotationIncrement RotationIncrement { get; set; }
        public int RotationSpeed { get; set; }
    }

    public class PeGraphAnnotation
    {
        public bool Show { get; set; }
        public PeArray<double> X { get; } = new PeArray<double>();
        public PeArray<double> Y { get; } = new PeArray<double>();
        public PeArray<double> Z { get; } = new PeArray<double>();
        public PeArray<int> Type { get; } = new PeArray<int>();
        public PeArray<Color> Color { get; } = new PeArray<Color>();
        public PeArray<string> Text { get; } = new PeArray<string>();
    }

    public class PeTableAnnotation
    {
        public int Working { get; set; }
        public int Rows { get; set; }
        public int Columns { get; set; }
        public int TextSize { get; set; }
        public int Width { get; set; }
        public int HeaderRows { get; set; }
        public bool HeaderColumn { get; set; }
        public TAMoveable Moveable { get; set; }
        public bool Show { get; set; }
        public Color BackColor { get; set; }
        public TABorder Border { get; set; }
        public BevelStyle BevelStyle { get; set; }
        public GraphTALocation Location { get; set; }
        public PeArray2<string> Text { get; } = new PeArray2<string>();
        public PeArray2<Color> Color { get; } = new PeArray2<Color>();
    }

    public class PeAnnotation
    {
        public bool Show { get; set; }
        public bool InFront { get; set; }
        public bool InFrontOfGrid { get; set; }
        public PeGraphAnnotation Graph { get; } = new PeGraphAnnotation();
        public PeTableAnnotation Table { get; } = new PeTableAnnotation();
    }

    public class PeLegend
    {
        public LegendLocation Location { get; set; }
        public LegendStyle Style { get; set; }
        public bool Show { get; set; }
    }

    public class PePlotOption
    {
        public bool LineShadows { get; set; }
        public int LineSymbolThickness { get; set; }
        public PlotGradientStyle PointGradientStyle { get; set; }
    }

    /// <summary>How the subsets are plotted; <typeparamref name="TMethod"/> and <typeparamref name="TMethods"/> differ per chart.</summary>
    public class PePlot<TMethod, TMethods>
    {
        public bool MarkDataPoints { get; set; }
        public TMethod Method { get; set; }
        public PeArray<TMethods> Methods { get; } = new PeArray<TMethods>();
        public PointSize PointSize { get; set; }
        public PePlotOption Option { get; } = new PePlotOption();
        public PeArray<PointType> SubsetPointTypes { get; } = new PeArray<PointType>();
        public PeArray<LineType> SubsetLineTypes { get; } = new PeArray<LineType>();
    }
}
