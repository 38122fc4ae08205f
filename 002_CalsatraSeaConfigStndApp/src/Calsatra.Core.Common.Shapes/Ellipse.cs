namespace Calsatra.Core.Common.Shapes
{
    /// <summary>
    /// An ellipse in the X/Y plane: centre and the two semi-axes.
    /// </summary>
    public class Ellipse
    {
        public Ellipse(Point center, double a, double b)
        {
            Center = center;
            A = a;
            B = b;
        }

        public Point Center { get; set; }
        public double A { get; set; }
        public double B { get; set; }
    }
}
