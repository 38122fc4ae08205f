/*
 * Describes the BURSTHR command for firmware 2200.0 and 3043.0, with typed settings for cell
 * layout, power, processing, lag and side correlators. Unlike BurstConfig, it has no Clone method
 * and no per-property version lists.
 */
using Calsatra.Core.Data.Tools;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("BURSTHR", CommandSyntaxType.Prefix)]
    [FwVersion("2200.0,3043.0")]

    public class BurstHrConfig
    {
        /// <summary>
        /// NC, PROC and SCORR are ushort, so their values are limited to 0 to 65535.
        /// </summary>
        [CommandParameter("NC")]
        [Description("Burst HR mode - Number of cells")]
        public ushort NCells { get; set; }


        /// <summary>
        /// Uses the same three-decimal display as the burst cell size, so 0.5 shows as "0.5".
        /// </summary>
        [CommandParameter("CS")]
        [Unit("m")]
        [Description("Burst HR mode - Cell size")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float CellSize { get; set; }

        [CommandParameter("BD")]
        [Unit("m")]
        [Description("Burst HR mode - Blanking distance")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float BlankingDistance { get; set; }


        [CommandParameter("PL")]
        [Description("Burst HR mode - Power level")]
        public float PowerLevel { get; set; }


        [CommandParameter("PROC")]
        [Unit("Hz")]
        [Description("Burst HR mode - Processing")]
        public ushort Processing { get; set; }


        [CommandParameter("LAG")]
        [Unit("m")]
        [Description("Burst HR mode - Lag")]
        public float Lag { get; set; }


        /// <summary>
        /// LAG5 holds the beam 5 lag separately from LAG, under its own parameter key.
        /// </summary>
        [CommandParameter("LAG5")]
        [Unit("m")]
        [Description("Burst HR mode - Lag beam 5")]
        public float Lag5 { get; set; }


        [CommandParameter("SCORR")]
        [Description("Burst HR mode - Side Correlators")]
        public ushort SideCorrelators { get; set; }

    }
}
