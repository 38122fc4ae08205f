namespace Calsatra.Driver.AD2CP.SEC
{
    /// <summary>
    /// Firmware bundle upgrade status (reply to Commands.CommandUpgrade with UpgradeMetaStatus).
    /// </summary>
    public class BundeFwUpgradeStatus
    {
        /// <summary>
        /// Upgrade state of the BBP.
        /// </summary>
        public FwUpgradeStatus BbpStatus { get; set; } = new FwUpgradeStatus();

        public override string ToString()
        {
            // Example output: "BBP 42 % Writing".
            return string.Format("BBP {0} % {1}", BbpStatus.Progress, BbpStatus.Message);
        }
    }

    public class FwUpgradeStatus
    {
        /// <summary>
        /// Progress in percent, 100 when done.
        /// </summary>
        public int Progress { get; set; }

        /// <summary>
        /// Status text; the BBP's banner ("CALSATRA AS", space padded) once it runs the new firmware.
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }
}
