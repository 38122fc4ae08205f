namespace Calsatra.Core.Common.Shapes
{
    /// <summary>
    /// A circle in the X/Y plane.
    /// </summary>
    public class Circle
    {
        public Circle(Point center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public Point Center { get; set; }
        public double Radius { get; set; }
    }
}
