namespace Calsatra.Core.Common.Shapes
{
    /// <summary>
    /// A point (or vector) in 3D space; 2D shapes use X and Y.
    /// </summary>
    public class Point
    {
        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
    }
}
