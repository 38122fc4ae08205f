/*
 * Maps the reply to the GetOnly READPRESSINFO command into equipment, place and file numbers, a
 * production date, a pressure mode and the pressure range in bar.
 */
using System;
using System.ComponentModel;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("READPRESSINFO", CommandSyntaxType.GetOnly)]
    [FwVersion("10000.0")]
    public class PressureInfo
    {
        [CommandParameter("EQ")]
        [Description("Equipment number")]
        public Int32 Eq { get; set; }
        [CommandParameter("PLACE")]
        [Description("Place number")]
        public Int32 Place { get; set; }
        [CommandParameter("FILE")]
        [Description("File number")]
        public Int32 File { get; set; }
        /// <summary>
        /// The date stays a string described as yyyy-MM-dd and is not parsed here, unlike
        /// SeasonConfig, which types its dates as DateTime.
        /// </summary>
        [CommandParameter("DATE")]
        [Description("Production date as string (yyyy-MM-dd)")]
        public string Date { get; set; }
        [CommandParameter("PMODE")]
        [Description("Pressure mode")]
        public string PMode { get; set; }
        [CommandParameter("PMIN")]
        [Unit("bar")]
        [Description("Minimum pressure")]
        public float Pmin { get; set; }
        [CommandParameter("PMAX")]
        [Unit("bar")]
        [Description("Maximum pressure")]
        public float Pmax { get; set; }
    }
}
