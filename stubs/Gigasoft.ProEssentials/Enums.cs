// Stand-in for Gigasoft ProEssentials (not served): the enumerations (members SeaConfig uses) of Gigasoft.ProEssentials.Enums.
namespace Gigasoft.ProEssentials.Enums
{
    public enum AllowZooming { None, Horizontal, Vertical, HorzAndVert }
    public enum BevelStyle { None, Inset, Sunken }
    public enum FontSize { Large, Medium, Small }
    public enum GraphAnnotationType
    {
        Point = 1, Text = 2, PointsXYZ = 3, DrawElipseTopLeft = 4, DrawElipseBottomRight = 5, FillElipseBottomRight = 6,
        TextBoxNoBorder = 7, TextBoxNoBorderTL = 8, TextBoxNoBorderBR = 9, ArrowPlusSphereHead = 10
    }
    public enum GraphPlottingMethod { Line, Bar, Point, Area }
    public enum GraphPlottingMethods { Line, Bar, Point, Area }
    public enum GraphTALocation { Inside, RightBottomOutside }
    public enum LegendLocation { Top, Bottom, Left, Right }
    public enum LegendStyle { TwoLine, OneLine, BoxShow }
    public enum SimpleLegendStyle { Text, Box }
    public enum LineType { ThinSolid, MediumSolid, ThickSolid, Dash, Dot }
    public enum ManualScaleControl { None, Min, Max, MinMax }
    public enum PlotGradientStyle { NoGradient, Brightness, DarkEdge, Sphere }
    public enum PointSize { Micro, Small, Medium, Large }
    public enum PointsToGraphInit { FirstPoints, LastPoints }
    public enum PointType { Plus, Cross, Dot, DotSolid, Square, SquareSolid }
    public enum PolyMode { SurfacePolygons, Scatter }
    public enum QuickStyle { LightInset, CanvasBlue, GrnBlueOnWhite, DarkGrayNoGradient }
    public enum RenderEngine { Gdi, GdiPlus, Direct2D }
    public enum RotationDetail { WireFrame, PlottingMethod, FullDetail }
    public enum RotationIncrement { Speed_30FPS, Speed_60FPS }
    public enum SGraphPlottingMethod { Line, Point, PointsPlusLine }
    public enum SGraphPlottingMethods { Line, Point, PointsPlusLine }
    public enum TABorder { NoBorder, SingleLine }
    public enum TAMoveable { Unmoveable, Moveable }
    public enum TextShadows { None, MainTitle, All }
    public enum ThreeDGraphPlottingMethod { Cube, Wire }
    public enum ThreeDGraphPlottingMethodII { Sphere, Cube }
    public enum ThreeDGraphPlottingMethods { One, Two }
}
