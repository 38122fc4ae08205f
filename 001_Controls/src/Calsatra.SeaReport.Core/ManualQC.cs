using System;

namespace Calsatra.SeaReport.Core
{
    /// <summary>
    /// A time span the user flagged by hand, with the user's comment. The list of them is saved in the
    /// dataset (XML, through DataSet.SaveObject), so it stays public with settable properties.
    /// </summary>
    public class ManualQC
    {
        public string Comment { get; set; }

        /// <summary>
        /// StartTime and EndTime are the times the user selected; StartIndex and EndIndex are the
        /// time indices they matched.
        /// </summary>
        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// First time index flagged
        /// </summary>
        public int StartIndex { get; set; }

        /// <summary>
        /// Last time index flagged (inclusive)
        /// </summary>
        public int EndIndex { get; set; }
    }
}
