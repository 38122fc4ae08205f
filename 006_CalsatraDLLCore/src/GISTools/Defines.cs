/*
 * Holds static conversion factors between knots and meters per second; the instance constructor
 * does nothing.
 */
namespace Calsatra.Core.GISTools
{
    public class Defines
    {
        public Defines()
        {
        }

        public static readonly double KnotToMeterPerSecondMultiple = 0.514444;

        public static readonly double MeterPerSecondToKnotMultiple = 1.943844;
    }
}
