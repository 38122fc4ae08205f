// Stand-in for SciChart (not served by any registry): a visible range of an axis.
using System;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; }

        IComparable Max { get; }

        /// <summary>Max - Min (a TimeSpan for dates, a double for numbers).</summary>
        IComparable Diff { get; }
    }
}
