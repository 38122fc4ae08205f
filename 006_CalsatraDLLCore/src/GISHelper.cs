namespace Calsatra.Core.GISTools
{
    public static class GISHelper
    {
        public static double Minutes(double value)
        {
            return (value - (int) value) * 60;
        }

        public static double Seconds(double value)
        {
            var vl = Minutes(value);
            return (vl - (int) vl) * 60;
        }
    }
}
