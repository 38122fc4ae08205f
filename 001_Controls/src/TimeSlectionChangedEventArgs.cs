using System;

namespace Calsatra.SeaReport.Flow.Controls
{
    /// <summary>
    /// Event args
    /// </summary>
    public class TimeSlectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Start time of selection
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// End time of selection
        /// </summary>
        public DateTime End { get; set; }
    }
}
