namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Miscellaneous configuration, AD2CP firmware v2180.0 or above.
    /// </summary>
    [CommandDefinition("MISCLIM", CommandSyntaxType.Prefix)]
    [FwVersion("2180.0,3043.0,7010.0,8000.0")]
    public class MiscConfigLimits
    {
        /// <summary>
        /// Profile range in AVG mode (AD2CP firmware v2200.0 or above)
        /// </summary>
        [CommandParameter("AVGPR")]
        public string AvgProfilingRange { get; set; }

        /// <summary>
        /// Profile range in BURST mode (AD2CP firmware v2200.0 or above)
        /// </summary>
        [CommandParameter("BURSTPR")]
        public string BurstProfilingRange { get; set; }

        /// <summary>
        /// Profile range in BURST High Res mode (AD2CP firmware v2200.0 or above)
        /// </summary>
        [CommandParameter("BURSTHRPR")]
        [FwVersion("2200.0,3043.0,7016.0,8000.0")]
        public string BurstHrProfilingRange { get; set; }
    }
}
