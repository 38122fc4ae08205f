/*
 * Pairs the IMM inductive modem settings with the IMMLIM limits. Both use the EN, ID, PL and
 * HOSTID keys, but the limits keep every value as a string, while ImmConfig types EN as bool and
 * ID as int.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{        
    [Serializable]
    [CommandDefinition("IMM", CommandSyntaxType.Prefix)]
    [FwVersion("10000.0")]
    public class ImmConfig
    {
        [CommandParameter("EN")]
        [Description("Enable inductive modem")]
        public bool Enabled { get; set; }

        [CommandParameter("ID")]
        [Description("Inductive modem ID")]
        public int Id { get; set; }

        /// <summary>
        /// Power level and host ID are strings in ImmConfig too, so they are not parsed as numbers.
        /// </summary>
        [CommandParameter("PL")]
        [Description("Power level")]
        public string PowerLevel { get; set; }

        [CommandParameter("HOSTID")]
        [Description("Host ID")]
        public string HostId { get; set; }
    }

    [CommandDefinition("IMMLIM", CommandSyntaxType.Prefix)]
    [FwVersion("10000.0")]
    public class ImmConfigLimits
    {
        [CommandParameter("EN")]
        public string Enabled { get; set; }

        [CommandParameter("ID")]
        public string Id { get; set; }

        [CommandParameter("PL")]
        public string PowerLevel { get; set; }

        [CommandParameter("HOSTID")]
        public string HostId { get; set; }
    }
}
