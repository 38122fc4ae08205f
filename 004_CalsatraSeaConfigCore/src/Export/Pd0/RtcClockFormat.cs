using System.Runtime.InteropServices;

namespace Calsatra.SeaConfig.Core.Export.Pd0
{
    /// <summary>PD0 real-time clock of the variable leader (year of the century).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RtcClockFormat
    {
        /// <summary>
        /// Seven bytes with no padding. Year holds only the year within its century.
        /// </summary>
        public byte Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public byte Hundredths;
    }
}
