using System.Linq;

namespace Calsatra.Processing
{
    /// <summary>Span of values, from Min to Max.</summary>
    public class Range<T>
    {
        public Range(T min, T max)
        {
            Min = min;
            Max = max;
        }

        public T Min { get; private set; }

        public T Max { get; private set; }
    }

    /// <summary>A value and its index along the first axis of the node it came from.</summary>
    public class DataValue<T>
    {
        public DataValue(int idx, T value)
        {
            Idx = idx;
            Value = value;
        }

        public int Idx { get; private set; }

        public T Value { get; private set; }

        public static implicit operator double(DataValue<T> value)
        {
            return System.Convert.ToDouble(value.Value);
        }
    }

    /// <summary>The axes of a node, in order.</summary>
    public class Axes
    {
        private readonly IAxis[] axes;

        public Axes(params IAxis[] axes)
        {
            // A caller's array is kept by reference, so later changes to it show through the
            // indexer.
            this.axes = axes;
        }

        public IAxis this[int i]
        {
            get { return axes[i]; }
        }
    }

    /// <summary>An axis given by its coordinate values (monotonic).</summary>
    public class CoordinateAxis<T> : IAxis
    {
        private readonly T[] values;

        public CoordinateAxis(string name, IDataUnit unit, T[] values)
        {
            Name = name;
            Unit = unit;
            this.values = values;
        }

        public string Name { get; private set; }

        public IDataUnit Unit { get; private set; }

        public T this[int i]
        {
            get { return values[i]; }
        }

        object IAxis.this[int i]
        {
            get { return values[i]; }
        }

        /// <summary>
        /// Builds a new Range on every read. First and Last throw on an empty axis, and a
        /// descending axis gives a Min above its Max.
        /// </summary>
        public Range<object> Range
        {
            get { return new Range<object>(values.First(), values.Last()); }
        }
    }
}
