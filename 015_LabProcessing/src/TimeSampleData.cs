using System.Collections.Generic;

namespace Calsatra.Processing
{
    /// <summary>Result of a <see cref="TimeSampleReporter"/>: the mean of each averaging interval.</summary>
    public class TimeSampleData
    {
        /// <summary>
        /// Holds one mean per closed interval, plus any partial one flushed by Result.
        /// </summary>
        public List<double> AvgData { get; private set; } = new List<double>();
    }
}
