using System;

namespace Calsatra.SeaReport.Flow.Controls
{
    /// <summary>
    /// The chart side of the manual QC: the chart that draws the QC annotations (the SeaReport host, not in
    /// this library) listens here and draws them again when the manual QC areas change.
    /// </summary>
    public class ChartDataSelector
    {
        /// <summary>
        /// Raised when the QC annotations must be cleared and drawn again
        /// </summary>
        public event EventHandler QCAnnotationsReset;

        /// <summary>
        /// Called after the QC flags and the saved list have changed, so the chart can redraw its
        /// annotations from them.
        /// </summary>
        public void ResetAndRefreshQCAnnotations()
        {
            // If no chart is listening, nothing happens.
            QCAnnotationsReset?.Invoke(this, EventArgs.Empty);
        }
    }
}
