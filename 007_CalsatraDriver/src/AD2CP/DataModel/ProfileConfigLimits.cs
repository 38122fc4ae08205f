/*
 * Holds the AVGLIM counterpart of ProfileConfig: the same parameter keys and firmware list, each
 * with a string value instead of a typed one. It has no TotalRange, no Clone and no Serializable
 * attribute, so it stays a plain set of properties.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    [CommandDefinition("AVGLIM", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0,9000.0,10000.0")]
    public class ProfileConfigLimits
    {
        [CommandParameter("NC")]
        public string NCells { get; set; }
        [CommandParameter("CS")]
        public string CellSize { get; set; }
        [CommandParameter("BD")]
        public string BlankingDistance { get; set; }
        [CommandParameter("CY")]
        public string CoordSystem { get; set; }
        [CommandParameter("PL")]
        public string PowerLevel { get; set; }
        [CommandParameter("AI")]
        public string AverageInterval { get; set; }
        /// <summary>
        /// VP is again tagged only with 9999.0, matching ProfileConfig.
        /// </summary>
        [CommandParameter("VP")]
        [FwVersion("9999.0")]
        public string VelocityPrecision { get; set; }
        [CommandParameter("VR")]
        public string VelocityRange { get; set; }
        [CommandParameter("DF")]
        public string DataFormat { get; set; }
        [CommandParameter("NPING")]
        public string NPings { get; set; }
        [CommandParameter("NB")]
        public string NBeams { get; set; }
        [CommandParameter("CH")]
        public string ChannelBeamSel { get; set; }
        [CommandParameter("MUX")]
        public string MultiplexorSelection { get; set; }
        [CommandParameter("BW")]
        public string BandwidthSelection { get; set; }
        [CommandParameter("ALTI")]
        public string Altimeter { get; set; }
        [CommandParameter("BT")]
        public string BottomTrack { get; set; }
        [CommandParameter("ICE")]
        public string IceTrack { get; set; }
        /// <summary>
        /// The three altimeter keys keep the same per-property version lists as in ProfileConfig,
        /// so both classes agree for these keys.
        /// </summary>
        [CommandParameter("ALTISTART")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0")]
        public string AltimeterStart { get; set; }
        [CommandParameter("ALTIEND")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0")]
        public string AltimeterEnd { get; set; }
        [CommandParameter("RAWALTI")]
        [FwVersion("2202.7,3043.0,7016.0,8000.0")]
        public string RawAltimeterRecording { get; set; }
    }

}
