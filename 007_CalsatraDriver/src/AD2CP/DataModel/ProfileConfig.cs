/*
 * Describes the AVG (average mode) command as typed settings. Each property pairs a parameter key
 * with a value and, where relevant, a unit and display format. Compared with the burst fields, it
 * adds an averaging interval, multiplexer and bandwidth selection, and ice tracking. TotalRange
 * derives the profiled distance from the cell layout. Clone, through ICloneable, gives callers a
 * separate copy to edit. ProfileConfigLimits carries the same keys as strings.
 */
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("AVG", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0,9000.0,10000.0")]
    public class ProfileConfig : ICloneable
    {
        [CommandParameter("NC")]
        [Description("Average mode - Number of cells")]
        public ushort NCells { get; set; }

        [CommandParameter("CS")]
        [Unit("m")]
        [Description("Average mode - Cell size")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float CellSize { get; set; }

        [CommandParameter("BD")]
        [Unit("m")]
        [Description("Average mode - Blanking distance")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float BlankingDistance { get; set; }

        [CommandParameter("CY")]
        [Description("Average mode - Co-ordinate System")]
        public CoordinateSystem CoordSystem { get; set; }

        [CommandParameter("PL")]
        [Description("Average mode - Power level")]
        public float PowerLevel { get; set; }

        /// <summary>
        /// AverageInterval is a ushort in seconds, so the longest interval it can hold is 65535 s.
        /// </summary>
        [CommandParameter("AI")]
        [Unit("s")]
        [Description("Average mode - Average interval")]
        public ushort AverageInterval { get; set; }

        /// <summary>
        /// Like the burst VP, this is tagged only with 9999.0, which is not in the class list.
        /// </summary>
        [CommandParameter("VP")]
        [FwVersion("9999.0")]
        [Unit("cm/s")]
        [Description("Average mode - Velocity precision")]
        public float VelocityPrecision { get; set; }

        [CommandParameter("VR")]
        [Unit("m/s")]
        [Description("Average mode - Velocity range along beam")]
        public float VelocityRange { get; set; }

        [CommandParameter("DF")]
        [Description("Average mode - Data format")]
        public ushort DataFormat { get; set; }

        [CommandParameter("NPING")]
        [Description("Average mode - Number of pings")]
        public ushort NPings { get; set; }

        [CommandParameter("NB")]
        [Description("Average mode - Number of beams")]
        public ushort NBeams { get; set; }

        [CommandParameter("CH")]
        [Description("Average mode - Beam selection")]
        public ushort ChannelBeamSel { get; set; }

        [CommandParameter("MUX")]
        [Description("Average mode - Multiplexor selection")]
        public bool MultiplexorSelection { get; set; }

        [CommandParameter("BW")]
        [Description("Average mode - Bandwidth selection")]
        public Bandwidth BandwidthSelection { get; set; }

        [CommandParameter("ALTI")]
        [Description("Average mode - Enable(1)/disable(0) altimeter measurements")]
        public bool Altimeter { get; set; }

        [CommandParameter("BT")]
        [Description("Average mode - Enable(1)/disable(0) bottom tracking")]
        public bool BottomTrack { get; set; }

        [CommandParameter("ICE")]
        [Description("Average mode - Enable(1)/disable(0) ice tracking")]
        public bool IceTrack { get; set; }

        /// <summary>
        /// ALTISTART and ALTIEND list versions from 2180.0 through 8000.0, while RAWALTI below
        /// starts at 2202.7.
        /// </summary>
        [CommandParameter("ALTISTART")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0")]
        [Unit("m")]
        [Description("Average mode - Altimeter start")]
        public float AltimeterStart { get; set; }

        [CommandParameter("ALTIEND")]
        [FwVersion("2180.0,3043.0,7010.0,8000.0")]
        [Unit("m")]
        [Description("Average mode - Altimeter end")]
        public float AltimeterEnd { get; set; }

        [CommandParameter("RAWALTI")]
        [FwVersion("2202.7,3043.0,7016.0,8000.0")]
        [Description("Average mode - Raw altimeter recording interval")]
        public ushort RawAltimeterRecording { get; set; }

        /// <summary>
        /// TotalRange is computed on every read from the current values and is never sent as a
        /// parameter, since it has no CommandParameter attribute and no setter. Example: BD 0.5 m,
        /// CS 1.0 m and NC 20 give 0.5 + 1.0 × 20 = 20.5 m. NCells is promoted to float, so NC 0
        /// leaves just the blanking distance.
        /// </summary>
        public float TotalRange { get => BlankingDistance + (CellSize * NCells); }
        /// <summary>
        /// Satisfies ICloneable with MemberwiseClone, which returns a new ProfileConfig whose
        /// fields hold the same values, typed as object.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
