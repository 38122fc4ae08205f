/*
 * Describes the BURST command as a typed settings object. The class attributes name the command,
 * its prefix syntax and the firmware versions it belongs to. Each property pairs a parameter key
 * with a typed value and a description, and physical quantities also carry a unit. Some properties
 * have their own FwVersion list that differs from the class list. Clone returns a field-by-field
 * copy, so a caller can edit settings without changing the source instance. BurstConfigLimits
 * holds the same keys as strings.
 */
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("BURST", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0,9000.0,10000.0,11000.0")]

    public class BurstConfig
    {

        /// <summary>
        /// NCells, NBeams, SamplingRate and the other ushort settings can only hold 0 to 65535, so
        /// larger values cannot be stored here.
        /// </summary>
        [CommandParameter("NC")]
        [Description("Burst mode - Number of cells")]
        public ushort NCells { get; set; }

        [CommandParameter("NB")]
        [Description("Burst mode - Number of beams")]
        public ushort NBeams { get; set; }

        /// <summary>
        /// The display format shows at most three decimals and drops trailing zeros: 0.25 shows as
        /// "0.25", 0.1234 as "0.123" and 2 as "2".
        /// </summary>
        [CommandParameter("CS")]
        [Unit("m")]
        [Description("Burst mode - Cell size")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float CellSize { get; set; }

        [CommandParameter("BD")]
        [Unit("m")]
        [Description("Burst mode - Blanking distance")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float BlankingDistance { get; set; }

        [CommandParameter("CY")]
        [Description("Burst mode - Co-ordinate System")]
        public CoordinateSystem CoordSystem { get; set; }

        [CommandParameter("PL")]
        [Description("Burst mode - Power level")]
        public float PowerLevel { get; set; }

        [CommandParameter("SR")]
        [Unit("Hz")]
        [Description("Burst mode - Sampling rate")]
        public ushort SamplingRate { get; set; }

        [CommandParameter("NS")]
        [Description("Burst mode - Number of samples")]
        public uint NSamples { get; set; }

        [CommandParameter("VR")]
        [Unit("m/s")]
        [Description("Burst mode - Velocity range along beam")]
        public float VelocityRange { get; set; }

        /// <summary>
        /// This property-level FwVersion names only 9999.0, a version that is not in the class list
        /// above.
        /// </summary>
        [CommandParameter("VP")]
        [FwVersion("9999.0")]
        [Unit("cm/s")]
        [Description("Burst mode - Velocity precision")]
        public float VelocityPrecision { get; set; }

        [CommandParameter("DF")]
        [Description("Burst mode - Data format")]
        public ushort DataFormat { get; set; }

        [CommandParameter("NPING")]
        [Description("Burst mode - Number of pings")]
        public ushort NPings { get; set; }

        [CommandParameter("CH")]
        [Description("Burst mode - Beam selection")]
        public ushort BeamSel { get; set; }

        [CommandParameter("VR5")]
        [Unit("m/s")]
        [Description("Burst mode - Velocity range along beam 5")]
        public float VelocityRange5 { get; set; }

        /// <summary>
        /// Altimeter, BottomTrack and the later switches are bools, while their descriptions speak
        /// of 1 and 0; nothing in this class converts between the two.
        /// </summary>
        [CommandParameter("ALTI")]
        [Description("Burst mode - Enable(1)/disable(0) altimeter measurements")]
        public bool Altimeter { get; set; }

        [CommandParameter("BT")]
        [Description("Burst mode - Enable(1)/disable(0) bottom tracking")]
        public bool BottomTrack { get; set; }

        /// <summary>
        /// DISV, RAWALTI, ALTISTART and ALTIEND share one list that starts at 2180.0 rather than
        /// the class's 2169.0 and stops at 9000.0.
        /// </summary>
        [CommandParameter("DISV")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0,9000.0")]
        [Description("Burst mode - Enable(1)/disable(0) velocity mode")]
        public bool DisableVelocity { get; set; }

        /// <summary>
        /// ECHO, HR and HR5 use shorter lists that end at 8000.0, and ECHO starts at 2203.3.
        /// </summary>
        [CommandParameter("ECHO")]
        [FwVersion("2203.3,3043.0,7016.0,8000.0")]
        [Description("Burst mode - Enable(1)/disable(0) echo sounder mode")]
        public bool EchoSounder { get; set; }

        [CommandParameter("RAWALTI")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0,9000.0")]
        [Description("Burst mode - Raw altimeter recording interval")]
        public ushort RawAltimeterRecording { get; set; }

        [CommandParameter("ALTISTART")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0,9000.0")]
        [Unit("m")]
        [Description("Burst mode - Altimeter start")]
        public float AltimeterStart { get; set; }

        [CommandParameter("ALTIEND")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0,9000.0")]
        [Unit("m")]
        [Description("Burst mode - Altimeter end")]
        public float AltimeterEnd { get; set; }

        [CommandParameter("HR")]
        [FwVersion("2200.0,3043.0,7016.0,8000.0")]
        [Description("Burst mode - Enable(1)/disable(0) HR mode")]
        public bool HighResolution { get; set; }

        [CommandParameter("HR5")]
        [FwVersion("2200.0,3043.0,7016.0,8000.0")]
        [Description("Burst mode - Enable(1)/disable(0) Beam5 HR mode")]
        public bool HighResolution5 { get; set; }

        /// <summary>
        /// MemberwiseClone creates a new BurstConfig whose fields hold the same values as this one.
        /// The copy is returned as object, so callers cast it back.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
