// Calsatra.Driver.AD2CP.DataModel/BBP/BBPConfiguration.cs

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Bandwidth profiling and BT pings.
    /// </summary>
    public enum Bandwidth
    {
        /// <summary>
        /// Explicit values 0 to 3 fix each member's numeric code, so reordering the members does
        /// not change them.
        /// </summary>
        NARROW = 0,
        BROAD = 1,
        ULTRA = 2,
        FULL = 3,
    }
}
