// Stand-in for Gigasoft ProEssentials (not served): the indexed property arrays of the charts.
using System.Collections.Generic;

namespace Gigasoft.ProEssentials
{
    /// <summary>A property set per index (subset, point, annotation...); unset indexes give the default value.</summary>
    public class PeArray<T>
    {
        private readonly Dictionary<int, T> values = new Dictionary<int, T>();

        public T this[int index]
        {
            get => values.TryGetValue(index, out var value) ? value : default(T);
            set => values[index] = value;
        }

        public int Count => values.Count;
    }

    /// <summary>A property set per row and column (table annotations).</summary>
    public class PeArray2<T>
    {
        private readonly Dictionary<(int, int), T> values = new Dictionary<(int, int), T>();

        public T this[int row, int column]
        {
            get => values.TryGetValue((row, column), out var value) ? value : default(T);
            set => values[(row, column)] = value;
        }
    }

    /// <summary>The values of one data dimension, Subsets x Points, stored subset after subset.</summary>
    public class PeDataArray
    {
        internal float[] Values = new float[0];

        public float this[int subset, int point]
        {
            get => Values[subset * points + point];
            set => Values[subset * points + point] = value;
        }

        internal int points;

        internal void Resize(int subsets, int points)
        {
            this.points = points;
            System.Array.Resize(ref Values, System.Math.Max(0, subsets * points));
        }

        /// <summary>Sets every value.</summary>
        public void Initialize(float value)
        {
            for (int i = 0; i < Values.Length; i++)
            {
                Values[i] = value;
            }
        }
    }
}
