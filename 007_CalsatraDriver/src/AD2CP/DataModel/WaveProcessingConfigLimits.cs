/*
 * String counterpart of WaveProcessingConfig under WAVEPROCLIM, with the same seven keys and
 * firmware list, so each limit text sits beside the typed setting of the same name.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("WAVEPROCLIM", CommandSyntaxType.Prefix)]
    [FwVersion("2206.0,7019.0")]
    public class WaveProcessingConfigLimits
    {
        [CommandParameter("EN")]
        public string Enable { get; set; }
        [CommandParameter("MOUNTHEIGHT")]
        public string MountingHeight { get; set; }
        [CommandParameter("MODE")]
        public string Mode { get; set; }
        [CommandParameter("BANDSEPFREQ")]
        public string BandSeparationFrequency { get; set; }
        [CommandParameter("FREQSTART")]
        public string FrequencyStart { get; set; }
        [CommandParameter("FREQEND")]
        public string FrequencyEnd { get; set; }
        [CommandParameter("FREQSTEP")]
        public string FrequencyStep { get; set; }
    }
}
