using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>
    /// Extension methods for GUI value representations.
    /// </summary>
    public static class HelpServiceExtensions
    {
        /// <summary>
        /// Converts bandwidth to an ON/OFF range mode value. Use GUI representation.
        /// </summary>
        /// <param name="bandwidth"></param>
        /// <returns></returns>
        public static string ToLangRangeMode(this Bandwidth bandwidth)
        {
            // Only NARROW maps to ON. Every other bandwidth value gives OFF.
            return bandwidth == Bandwidth.NARROW ? "ON" : "OFF";
        }

        /// <summary>
        /// Converts bool value to ON/OFF value. Use GUI representation.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string ToOnOff(this bool value)
        {
            // Uses the same ON/OFF labels as ToLangRangeMode.
            return value ? "ON" : "OFF";
        }
    }
}
