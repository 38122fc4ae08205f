/*
 * Describes the WAVEPROC command for wave processing on firmware 2206.0 and 7019.0. It holds an
 * enable flag, the mounting height, a processing mode and frequency band settings. The float
 * settings carry Hz or m units and display formats. There is no constructor or Clone, so each
 * float starts at zero and Enable at false until assigned.
 */
using Calsatra.Core.Data.Tools;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("WAVEPROC", CommandSyntaxType.Prefix)]
    [FwVersion("2206.0,7019.0")]
    public class WaveProcessingConfig
    {
        [CommandParameter("EN")]
        [Description("Enable(0)/disable(1) wave processing")]
        public bool Enable { get; set; }

        /// <summary>
        /// Shows at most two decimals, so 2.256 appears as "2.26" and 3 as "3".
        /// </summary>
        [CommandParameter("MOUNTHEIGHT")]
        [Unit("m")]
        [Description("Mounting height")]
        [DisplayFormat(DataFormatString = "{0:0.##}")]
        public float MountingHeight { get; set; }

        [CommandParameter("MODE")]
        [Description("Wave processing - Mode")]
        public WaveProcessingMode Mode { get; set; }

        [CommandParameter("BANDSEPFREQ")]
        [Unit("Hz")]
        [Description("Band separation frequency")]
        [DisplayFormat(DataFormatString = "{0:0.##}")]
        public float BandSeparationFrequency { get; set; }

        /// <summary>
        /// The start, end and step settings use three decimals, one more than mounting height and
        /// band separation, so 0.1234 shows as "0.123".
        /// </summary>
        [CommandParameter("FREQSTART")]
        [Unit("Hz")]
        [Description("Frequency start")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float FrequencyStart { get; set; }

        [CommandParameter("FREQEND")]
        [Unit("Hz")]
        [Description("Frequency end")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float FrequencyEnd { get; set; }

        [CommandParameter("FREQSTEP")]
        [Unit("Hz")]
        [Description("Frequency step")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float FrequencyStep { get; set; }
    }
}
