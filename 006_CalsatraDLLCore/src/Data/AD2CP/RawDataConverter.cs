/*
 * Halves raw amplitude bytes, so 81 becomes 40.5.
 */
namespace Calsatra.Core.Data.AD2CP
{
    public static class RawDataConverter
    {
        public static double RawAmpToDb(byte Amp)
        {
            return System.Convert.ToDouble(Amp) / 2;
        }
        
    }
}
