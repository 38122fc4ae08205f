// Stand-in for Gigasoft ProEssentials (not served): the enumerations (members SeaConfig uses) of Gigasoft.ProEssentials.Enums.
namespace Gigasoft.ProEssentials.Enums
{
    /// <summary>
    /// Each enumeration here keeps only a few members in its own order, so their numeric values
    /// need not match those of the ProEssentials enumerations, which have more members.
    /// </summary>
    public enum AllowZooming { HorzAndVert }
    public enum BevelStyle { Sunken }
    public enum FontSize { Large, Medium }
    public enum GraphAnnotationType
    {
        Point = 1, Text = 2, PointsXYZ = 3, DrawElipseTopLeft = 4, DrawElipseBottomRight = 5, FillElipseBottomRight = 6,
        TextBoxNoBorder = 7, TextBoxNoBorderTL = 8, TextBoxNoBorderBR = 9, ArrowPlusSphereHead = 10
    }
    public enum GraphPlottingMethod { Line }
    public enum GraphPlottingMethods { Line }
    public enum GraphTALocation { RightBottomOutside }
    public enum LegendLocation { Top }
    public enum LegendStyle { OneLine, BoxShow }
    public enum SimpleLegendStyle { Text }
    public enum LineType { ThinSolid, MediumSolid }
    public enum ManualScaleControl { None, MinMax }
    public enum PlotGradientStyle { Brightness, DarkEdge, Sphere }
    public enum PointSize { Medium, Large }
    public enum PointsToGraphInit { FirstPoints }
    public enum PointType { DotSolid }
    public enum PolyMode { Scatter }
    public enum QuickStyle { CanvasBlue, GrnBlueOnWhite, DarkGrayNoGradient }
    public enum RenderEngine { GdiPlus, Direct2D }
    public enum RotationDetail { FullDetail }
    public enum RotationIncrement { Speed_60FPS }
    public enum SGraphPlottingMethod { Line, Point }
    public enum SGraphPlottingMethods { Line, Point }
    public enum TABorder { NoBorder }
    public enum TAMoveable { Unmoveable }
    public enum TextShadows { None }
    public enum ThreeDGraphPlottingMethod { Cube }
    public enum ThreeDGraphPlottingMethodII { Sphere }
    public enum ThreeDGraphPlottingMethods { One }
}
