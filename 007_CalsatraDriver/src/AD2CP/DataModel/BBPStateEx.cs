using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
#if false // stale copy, not compiled; the kept copy is Calsatra.Driver/AD2CP/DataModel/BBP/BBPMode.cs
    public enum BBPWakeupReason
    {
        RESET_BUTTON = 0x00,
        APPLY_CONFIG = 0x01,
        RECOVERY = 0x02,
        WDT = 0x03,
        RC_PRESSED = 0x04,
        DEPLOYMENT_PLAN = 0x05,
        CANCEL_APPLY = 0x11,
        CANCEL_NEW_PAR = 0x12,
        CANCEL_GLITCH = 0x13
    }

    public enum BBPMode
    {
        SLEEP = 0,
        STANDBY = 2,
        COMMAND = 3,
        COLLECTION = 4
    }
#endif


    [CommandDefinition("GETSTATE", CommandSyntaxType.GetOnly)]
    public class BBPStateEx
    {
        [CommandParameter("MODE")]
        public BBPMode Mode { get; set; }
        [CommandParameter("DEPTIME")]
        public int DeploymentTime { get; set; }
        [CommandParameter("MEASTIME")]
        public int MeasurementTime { get; set; }
        [CommandParameter("CURRTIME")]
        public DateTime CurrentTime { get; set; }
        [CommandParameter("WAKEUP")]
        public BBPWakeupReason Wakeup { get; set; }
    }
}
