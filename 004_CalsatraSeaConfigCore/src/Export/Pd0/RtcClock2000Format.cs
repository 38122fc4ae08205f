using System.Runtime.InteropServices;

namespace Calsatra.SeaConfig.Core.Export.Pd0
{
    /// <summary>PD0 Y2K real-time clock of the variable leader (with century).</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RtcClock2000Format
    {
        /// <summary>
        /// Eight bytes, no padding. The full year is Century times 100 plus Year.
        /// </summary>
        public byte Century;
        public byte Year;
        public byte Month;
        public byte Day;
        public byte Hour;
        public byte Minute;
        public byte Second;
        public byte Hundredths;
    }
}
