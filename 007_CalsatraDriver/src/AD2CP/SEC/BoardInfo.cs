namespace Calsatra.Driver.AD2CP.SEC
{
    /// <summary>
    /// SEC board information (reply to Commands.CommandGetBoardinfo).
    /// </summary>
    public class BoardInfo
    {
        /// <summary>
        /// SEC firmware version, e.g. "1.9.2".
        /// </summary>
        public string FwVersion { get; set; }

        /// <summary>
        /// SEC firmware repository version, "NNNN" or "NNNN.N" (Helper.SecVersion).
        /// </summary>
        public string FwRepoVersion { get; set; }

        /// <summary>
        /// MAC address of the network interface, 6 bytes.
        /// </summary>
        public byte[] MacAddr { get; set; }
    }
}
