// Stand-in for Gigasoft ProEssentials (not served): the property calls on a chart's handle that SeaConfig makes
// (bulk data set and append); they act on the chart's PeData.
using System;

namespace Gigasoft.ProEssentials
{
    public static class Api
    {
        /// <summary>X data property.</summary>
        private const int XData = 2135;
        /// <summary>Y data property.</summary>
        private const int YData = 2140;
        /// <summary>Z data property.</summary>
        private const int ZData = 2900;
        /// <summary>Append Y data (shifts every subset left by the count).</summary>
        private const int AppendYData = 3276;
        /// <summary>Append X data.</summary>
        private const int AppendXData = 3658;

        /// <summary>Sets <paramref name="count"/> values of the data property from <paramref name="startIndex"/> (subset * Points + point); null data leaves them.</summary>
        public static int PEvsetEx(IntPtr hObject, int property, int startIndex, int count, float[] data, ref float nullData)
        {
            var array = Data(hObject, property);
            if (array == null || data == null)
            {
                return 0;
            }
            int n = Math.Min(Math.Min(count, data.Length), array.Values.Length - startIndex);
            Array.Copy(data, 0, array.Values, startIndex, Math.Max(0, n));
            return 1;
        }

        /// <summary>Sets <paramref name="count"/> values of the data property from <paramref name="startIndex"/> to one value.</summary>
        public static int PEvsetEx(IntPtr hObject, int property, int startIndex, int count, float value, ref float nullData)
        {
            var array = Data(hObject, property);
            if (array == null)
            {
                return 0;
            }
            for (int i = startIndex; i < Math.Min(startIndex + count, array.Values.Length); i++)
            {
                array.Values[i] = value;
            }
            return 1;
        }

        /// <summary>Appends <paramref name="count"/> points to every subset (data: subset after subset), dropping the oldest.</summary>
        public static int PEvsetW(IntPtr hObject, int property, float[] data, int count)
        {
            var chart = PeChart.FromHandle(hObject);
            if (chart == null || count <= 0)
            {
                return 0;
            }
            var array = property == AppendXData ? chart.PeData.X : property == AppendYData ? chart.PeData.Y : null;
            if (array == null)
            {
                return 0;
            }
            int points = chart.PeData.Points;
            count = Math.Min(count, points);
            for (int s = 0; s < chart.PeData.Subsets; s++)
            {
                Array.Copy(array.Values, s * points + count, array.Values, s * points, points - count);
                for (int i = 0; i < count; i++)
                {
                    int source = s * count + i;
                    array.Values[s * points + points - count + i] = data != null && source < data.Length ? data[source] : 0f;
                }
            }
            return 1;
        }

        private static PeDataArray Data(IntPtr hObject, int property)
        {
            var chart = PeChart.FromHandle(hObject);
            if (chart == null)
            {
                return null;
            }
            switch (property)
            {
                case XData: return chart.PeData.X;
                case YData: return chart.PeData.Y;
                case ZData: return chart.PeData.Z;
                default: return null;
            }
        }
    }
}
