namespace Calsatra.Core.Common.Shapes
{
    /// <summary>
    /// An axis-aligned ellipsoid: centre and the three semi-axes (as X, Y, Z of <see cref="Radius"/>).
    /// </summary>
    public class Ellipsoid
    {
        public Ellipsoid(Point center, Point radius)
        {
            Center = center;
            Radius = radius;
        }

        public Point Center { get; set; }
        public Point Radius { get; set; }
    }
}
