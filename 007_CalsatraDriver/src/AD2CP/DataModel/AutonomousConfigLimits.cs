/*
 * Mirrors AutonomousConfig key for key under AUTONOMOUSLIM, but holds every value as a string
 * instead of an enum or number.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("AUTONOMOUSLIM", CommandSyntaxType.Prefix)]
    [FwVersion("8000.0")]
    public class AutonomousConfigLimits
    {
        [CommandParameter("GNSSMODE")]
        public string GnssMode { get; set; }
        [CommandParameter("AUTOCURPROF")]
        public string AutoCurProf { get; set; }
        [CommandParameter("INITDEPTH")]
        public string InitDepth { get; set; }
    }
}
