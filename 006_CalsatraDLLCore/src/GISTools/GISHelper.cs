/*
 * Splits decimal degrees into fractional minutes and seconds by scaling each leftover fraction by
 * 60.
 */
namespace Calsatra.Core.GISTools
{
    public static class GISHelper
    {
        public static double Minutes(double value)
        {
            // The int cast truncates toward zero, so a negative input gives negative minutes:
            // -12.5 gives -30, and 12.5125 gives 30.75 minutes and 45 seconds.
            return (value - (int) value) * 60;
        }

        public static double Seconds(double value)
        {
            var minutes = Minutes(value);
            return (minutes - (int) minutes) * 60;
        }
    }
}
