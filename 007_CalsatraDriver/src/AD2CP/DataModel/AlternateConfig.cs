/*
 * Describes the ALTERNATE command as typed values, and its ALTERNATELIM counterpart, which reads
 * the same five keys into strings so that limit replies stay as text whatever their format. Both
 * classes carry the same firmware version list.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{    
    [Serializable]
    [CommandDefinition("ALTERNATE", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0")]
    public class AlternateConfig
    {
        [CommandParameter("EN")]
        public bool Enable { get; set; }

        /// <summary>
        /// Run and idle time for PLAN; PLAN1 and IDLE1 below form the matching pair for the second
        /// plan, as held in AllConfiguration's PLAN1.
        /// </summary>
        [CommandParameter("PLAN")]
        public int PlanRunTime { get; set; }

        [CommandParameter("IDLE")]
        public int PlanIdleTime { get; set; }

        [CommandParameter("PLAN1")]
        public int Plan1RunTime { get; set; }

        [CommandParameter("IDLE1")]
        public int Plan1IdleTime { get; set; }
    }

    [CommandDefinition("ALTERNATELIM", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0")]
    public class AlternateConfigLimits
    {
        [CommandParameter("EN")]
        public string Enable { get; set; }

        [CommandParameter("PLAN")]
        public string PlanRunTime { get; set; }

        [CommandParameter("IDLE")]
        public string PlanIdleTime { get; set; }

        [CommandParameter("PLAN1")]
        public string Plan1RunTime { get; set; }

        [CommandParameter("IDLE1")]
        public string Plan1IdleTime { get; set; }
    }
}
