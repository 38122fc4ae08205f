/*
 * Holds the AUTONOMOUS command settings as typed values, each tagged with its parameter key, for
 * firmware listed only as 8000.0.
 */
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("AUTONOMOUS", CommandSyntaxType.Prefix)]
    [FwVersion("8000.0")]
    public class AutonomousConfig
    {
        [CommandParameter("GNSSMODE")]
        public GnssModeType GnssMode { get; set; }

        [CommandParameter("AUTOCURPROF")]
        public AutoCurProfType AutoCurProf { get; set; }

        [CommandParameter("INITDEPTH")]
        public float InitDepth { get; set; }
    }
}
