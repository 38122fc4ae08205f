using System.Collections.Generic;
using Calsatra.Core.Common.Shapes;

namespace Calsatra.Windows.Calibrator
{
    /// <summary>
    /// The calibration data set (magnetometer samples) the compass calibration window fits.
    /// </summary>
    public class CompassCalibrator
    {
        /// <summary>
        /// Kept by reference, not copied, so later changes to the caller's list show here.
        /// </summary>
        private readonly List<Point> samples;

        public CompassCalibrator(List<Point> samples)
        {
            this.samples = samples;
        }
    }
}
