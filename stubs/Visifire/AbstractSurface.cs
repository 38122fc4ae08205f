// Stand-in for Visifire.Charts.AbstractSurface (Visifire chart library, not served): the data side of a surface chart only, no drawing.
namespace Visifire.Charts
{
    /// <summary>Data source of a surface (heat map) chart: a value for each (x, y) point and the ranges of x, y and z.</summary>
    public abstract class AbstractSurface
    {
        /// <summary>Value of the surface at (x, y).</summary>
        public abstract double GetValue(object x, double y, bool interpolation = true);

        /// <summary>Range of the x axis (DateTime or double values).</summary>
        public virtual Range<object> XRange { get; set; }

        /// <summary>Range of the y axis.</summary>
        public virtual Range<double> YRange { get; set; }

        /// <summary>Range of the values.</summary>
        public virtual Range<double> ZRange { get; set; }

        /// <summary>True when the x axis holds DateTime values.</summary>
        public virtual bool IsXDateTime
        {
            get { return XRange != null && XRange.Min is System.DateTime; }
        }
    }
}
