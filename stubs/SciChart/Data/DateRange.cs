// Stand-in for SciChart (not served by any registry): a range of times.
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// SciChart's DateRange also offers IsDefined, growing, clipping and unions; this one only
    /// holds Min and Max and compares them.
    /// </summary>
    public class DateRange : IRange
    {
        public DateRange()
        {
        }

        public DateRange(DateTime min, DateTime max)
        {
            Min = min;
            Max = max;
        }

        public DateTime Min { get; set; }

        public DateTime Max { get; set; }

        IComparable IRange.Min => Min;

        IComparable IRange.Max => Max;

        public IComparable Diff => Max - Min;

        public override bool Equals(object obj)
        {
            return obj is DateRange other && other.Min == Min && other.Max == Max;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Min, Max);
        }
    }
}
