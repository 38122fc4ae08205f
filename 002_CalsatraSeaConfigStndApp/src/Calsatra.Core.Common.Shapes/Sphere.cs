/*
 * A sphere in 3D space, given by its centre point and its radius.
 */
namespace Calsatra.Core.Common.Shapes
{
    public class Sphere
    {
        public Sphere(Point center, double radius)
        {
            Center = center;
            Radius = radius;
        }

        public Point Center { get; set; }
        public double Radius { get; set; }
    }
}
