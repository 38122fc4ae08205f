/*
 * Maps the LADCP enable flag and minimum pressure, with LADCPLIM limits holding the same keys as
 * strings. The two classes carry different firmware versions, 3054.1 and 9999.0.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{    
    [Serializable]
    [CommandDefinition("LADCP", CommandSyntaxType.Prefix)]
    [FwVersion("3054.1")]
    public class LadcpConfig
    {
        [CommandParameter("EN")]
        public bool Enable { get; set; }

        [CommandParameter("MINPRESS")]
        public float MinPressure { get; set; }
    }

    [CommandDefinition("LADCPLIM", CommandSyntaxType.Prefix)]
    [FwVersion("9999.0")]
    public class LadcpConfigLimits
    {
        [CommandParameter("EN")]
        public string Enable { get; set; }

        [CommandParameter("MINPRESS")]
        public string MinPressure { get; set; }
    }
}
