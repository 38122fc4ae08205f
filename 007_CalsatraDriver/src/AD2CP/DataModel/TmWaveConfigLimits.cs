/*
 * String counterpart of TmWaveConfig under TMWAVELIM, with the same nine keys and firmware list.
 * It has no constructor, so each property stays null until assigned, unlike the defaults set in
 * TmWaveConfig.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("TMWAVELIM", CommandSyntaxType.Prefix)]
    [FwVersion("2206.0,7019.0")]
    public class TmWaveConfigLimits
    {
        [CommandParameter("EN")]
        public string Enable { get; set; }
        [CommandParameter("DF")]
        public string DataFormat { get; set; }
        [CommandParameter("TWAP")]
        public string WaveParameters { get; set; }
        [CommandParameter("TEDS")]
        public string EnergyDensitySpectrum { get; set; }
        [CommandParameter("TWBS")]
        public string WaveBandEstimates { get; set; }
        [CommandParameter("TFS")]
        public string FourierSpectrum { get; set; }
        [CommandParameter("SO")]
        public string SerialOutput { get; set; }
        [CommandParameter("FO")]
        public string FileOutput { get; set; }
        [CommandParameter("TWDR")]
        public string TransmitWaveDirection { get; set; }
    }
}
