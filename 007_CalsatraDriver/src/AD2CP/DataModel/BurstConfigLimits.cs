/*
 * Pairs the BURSTLIM command with the same parameter keys and class firmware list as BurstConfig,
 * but stores each value as a string. Because they are strings, a limit can carry text of any form
 * beside the typed setting of the same name. Unlike BurstConfig, it has no Serializable attribute,
 * no Clone, and no units or descriptions.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("BURSTLIM", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0,9000.0,10000.0,11000.0")]
    public class BurstConfigLimits
    {
        [CommandParameter("NC")]
        public string NCells { get; set; }
        [CommandParameter("NB")]
        public string NBeams { get; set; }
        [CommandParameter("CS")]
        public string CellSize { get; set; }
        [CommandParameter("BD")]
        public string BlankingDistance { get; set; }
        [CommandParameter("CY")]
        public string CoordSystem { get; set; }
        [CommandParameter("PL")]
        public string PowerLevel { get; set; }
        [CommandParameter("SR")]
        public string SamplingRate { get; set; }
        [CommandParameter("NS")]
        public string NSamples { get; set; }
        [CommandParameter("VR")]
        public string VelocityRange { get; set; }
        /// <summary>
        /// As in BurstConfig, VP is tagged only with 9999.0.
        /// </summary>
        [CommandParameter("VP")]
        [FwVersion("9999.0")]
        public string VelocityPrecision { get; set; }
        [CommandParameter("DF")]
        public string DataFormat { get; set; }
        [CommandParameter("NPING")]
        public string NPings { get; set; }
        [CommandParameter("CH")]
        public string BeamSel { get; set; }
        [CommandParameter("VR5")]
        public string VelocityRange5 { get; set; }
        [CommandParameter("ALTI")]
        public string Altimeter { get; set; }
        [CommandParameter("BT")]
        public string BottomTrack { get; set; }
        /// <summary>
        /// The per-property lists here are used as written: DISV and RAWALTI name 2180.0 through
        /// 8000.0, while ALTISTART and ALTIEND also include 9000.0.
        /// </summary>
        [CommandParameter("DISV")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0")]
        public string DisableVelocity { get; set; }
        [CommandParameter("ECHO")]
        [FwVersion("2203.3,3043.0,7016.0,8000.0")]
        public string EchoSounder { get; set; }
        [CommandParameter("RAWALTI")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0")]
        public string RawAltimeterRecording { get; set; }
        [CommandParameter("ALTISTART")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0,9000.0")]
        public string AltimeterStart { get; set; }
        [CommandParameter("ALTIEND")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0,9000.0")]
        public string AltimeterEnd { get; set; }
        [CommandParameter("HR")]
        [FwVersion("2200.0,3043.0,7016.0,8000.0")]
        public string HighResolution { get; set; }
        [CommandParameter("HR5")]
        [FwVersion("2200.0,3043.0,7016.0,8000.0")]
        public string HighResolution5 { get; set; }
    }
}
