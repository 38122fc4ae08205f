// Stand-in for SciChart (not served by any registry): a numeric range.
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// SciChart's DoubleRange also offers IsDefined, growing, clipping and unions; this one only
    /// holds Min and Max and compares them.
    /// </summary>
    public class DoubleRange : IRange
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }

        public double Max { get; set; }

        IComparable IRange.Min => Min;

        IComparable IRange.Max => Max;

        public IComparable Diff => Max - Min;

        public override bool Equals(object obj)
        {
            return obj is DoubleRange other && other.Min.Equals(Min) && other.Max.Equals(Max);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Min, Max);
        }
    }
}
