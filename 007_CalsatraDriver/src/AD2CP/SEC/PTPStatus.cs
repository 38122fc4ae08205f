namespace Calsatra.Driver.AD2CP.SEC
{
    /// <summary>
    /// PTP clock synchronization state of the SEC (reply to Commands.CommandGetPtpstatus).
    /// </summary>
    public class PTPStatus
    {
        /// <summary>
        /// 1 = PTP is enabled (PTPSET,EN=1).
        /// </summary>
        public byte Enabled { get; set; }

        /// <summary>
        /// 1 = the clock is synchronized to a PTP master.
        /// </summary>
        public byte Synchronized { get; set; }

        /// <summary>
        /// IPv4 address of the PTP master clock, in IPAddress's integer form.
        /// </summary>
        public uint MasterIPv4Addr { get; set; }
    }
}
