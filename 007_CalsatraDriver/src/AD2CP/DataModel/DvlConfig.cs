using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// DVL Configuration, AD2CP firmware v1000.0 or above
    /// </summary>
    [CommandDefinition("DVL", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,4033.0")]
    [Serializable]
    public class DvlConfig
    {
        /// <summary>
        /// Current profile interval (0.1-4233600 s). 
        /// </summary>
        [CommandParameter("CP")]
        [Unit("s")]
        [Description("Current profile interval")]
        public float ProfileInterval { get; set; }

        /// <summary>
        /// Trigger type
        /// </summary>
        [CommandParameter("TRIG")]
        [Description("Trigger type")]
        public string TriggerType { get; set; }

        /// <summary>
        /// Internal sampling rate
        /// </summary>
        [CommandParameter("SR")]
        [Unit("Hz")]
        [Description("Internal sampling rate")]
        public float SamplingRate { get; set; }

        /// <summary>
        /// AD2CP recorder file name
        /// </summary>
        [CommandParameter("FN")]
        [Description("Recorder file name")]
        public string Filename { get; set; }

        /// <summary>
        /// Enable/disable automatic sound velocity 0 - Automatic (recommended default), firmware 1002.7/4053.7
        /// </summary>
        [CommandParameter("SV")]
        [Unit("m/s")]
        [Description("Sound velocity")]
        public float SoundVelocity { get; set; }

        /// <summary>
        /// Enable/disable automatic salinity 0 - Automatic (recommended default), firmware 1002.7/4053.7
        /// </summary>
        [CommandParameter("SA")]
        [Unit("ppt")]
        [Description("Salinity")]
        public float Salinity { get; set; }

        /// <summary>
        /// DVL MODE
        /// </summary>
        [CommandParameter("MODE")]
        [Description("Mode")]
        [FwVersion("1002.7,4053.7")]
        public string Mode { get; set; }
    }

    /// <summary>
    /// DVL configuration limits, AD2CP firmware v1000.0 or above
    /// </summary>
    [CommandDefinition("DVLLIM", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,4033.0")]
    public class DvlConfigLimits
    {
        /// <summary>
        /// Current profile interval (0.1-4233600 s). 
        /// </summary>
        [CommandParameter("CP")]
        public string ProfileInterval { get; set; }

        /// <summary>
        /// Trigger type
        /// </summary>
        [CommandParameter("TRIG")]
        public string TriggerType { get; set; }

        /// <summary>
        /// Internal sampling rate
        /// </summary>
        [CommandParameter("SR")]
        public string SamplingRate { get; set; }

        /// <summary>
        /// Enable/disable automatic sound velocity 0- Automatic (recommended default), firmware 1002.7/4053.7
        /// </summary>
        [CommandParameter("SV")]
        public string SoundVelocity { get; set; }

        /// <summary>
        /// Enable/disable automatic salinity 0 - Automatic (recommended default), firmware 1002.7/4053.7
        /// </summary>
        [CommandParameter("SA")]
        public string Salinity { get; set; }

        /// <summary>
        /// DVL mode
        /// </summary>
        [CommandParameter("MODE")]
        [Description("Mode")]
        [FwVersion("1002.7,4053.7")]
        public string Mode { get; set; }

        /// <summary>
        /// AD2CP recorder file name
        /// </summary>
        [CommandParameter("FN")]
        public string Filename { get; set; }
    }

    /// <summary>
    /// Current profile (cell) configuration, AD2CP firmware v1000.0 or above
    /// </summary>
    [CommandDefinition("CURPROF", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,4033.0")]
    [Serializable]
    public class DvlProfileConfig
    {
        /// <summary>
        /// Number of cells
        /// </summary>
        [CommandParameter("NC")]
        [Description("Number of cells")]
        public ushort NCells { get; set; }

        /// <summary>
        /// Cell size
        /// </summary>
        [CommandParameter("CS")]
        [Unit("m")]
        [Description("Cell size")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float CellSize { get; set; }

        /// <summary>
        /// Blanking distance
        /// </summary>
        [CommandParameter("BD")]
        [Unit("m")]
        [Description("Blanking distance")]
        [DisplayFormat(DataFormatString = "{0:0.###}")]
        public float BlankingDistance { get; set; }

        /// <summary>
        /// Co-ordinate System Selection 0 – ENU, 1 – XYZ, 2 – BEAM
        /// </summary>
        [CommandParameter("CY")]
        [Description("Co-ordinate System")]
        public CoordinateSystem CoordSystem { get; set; }

        /// <summary>
        /// Power level, 0-10
        /// </summary>
        [CommandParameter("PL")]
        [Description("Power level")]
        public float PowerLevel { get; set; }

        /// <summary>
        /// Velocity precision
        /// </summary>
        [CommandParameter("VP"), FwVersion("9999.0")]
        [Unit("cm/s")]
        [Description("Velocity precision")]
        public float VelocityPrecision { get; set; }

        /// <summary>
        /// Velocity range along beams 1 to 10 m/s
        /// </summary>
        [CommandParameter("VR")]
        [Unit("m/s")]
        [Description("Velocity range along beam")]
        public float VelocityRange { get; set; }

        /// <summary>
        /// Data format
        /// </summary>
        [CommandParameter("DF")]
        [Description("Data format")]
        public ushort DataFormat { get; set; }

        /// <summary>
        /// Number of beams
        /// </summary>
        [CommandParameter("NB")]
        [Description("Number of beams")]
        public ushort NBeams { get; set; }

        /// <summary>
        /// Beam selection - 0 – Beam 1, 1 – Beam 2, 2 – Beam 3, 3 – Beam 4
        /// </summary>
        [CommandParameter("CH")]
        [Description("Beam selection")]
        public ushort ChannelBeamSel { get; set; }

        public float TotalRange
        {
            get { return BlankingDistance + CellSize*NCells; }
        }
    }

    /// <summary>
    /// Current profile (cell) configuration limits, AD2CP firmware v1000.0 or above
    /// </summary>
    [CommandDefinition("CURPROFLIM", CommandSyntaxType.Prefix), FwVersion("1000.0,4033.0")]
    public class DvlProfileConfigLimits
    {
        /// <summary>
        /// Number of cells
        /// </summary>
        [CommandParameter("NC")]
        public string NCells { get; set; }

        /// <summary>
        /// Cell size
        /// </summary>
        [CommandParameter("CS")]
        public string CellSize { get; set; }

        /// <summary>
        /// Blanking distance
        /// </summary>
        [CommandParameter("BD")]
        public string BlankingDistance { get; set; }

        /// <summary>
        /// Co-ordinate System Selection 0 – ENU, 1 – XYZ, 2 – BEAM
        /// </summary>
        [CommandParameter("CY")]
        public string CoordSystem { get; set; }

        /// <summary>
        /// Power level, 0-10
        /// </summary>
        [CommandParameter("PL")]
        public string PowerLevel { get; set; }

        ///<summary>
        /// Velocity precision (10,5-120 cm/s)
        /// </summary>
        [CommandParameter("VP"), FwVersion("9999.0")]
        public string VelocityPrecision { get; set; }

        /// <summary>
        /// Velocity range along beams 1 to 10 m/s
        /// </summary>
        [CommandParameter("VR")]
        public string VelocityRange { get; set; }

        /// <summary>
        /// Data format
        /// </summary>
        [CommandParameter("DF")]
        public string DataFormat { get; set; }

        /// <summary>
        /// Number of beams
        /// </summary>
        [CommandParameter("NB")]
        public string NBeams { get; set; }

        /// <summary>
        /// Beam selection - 0 – Beam 1, 1 – Beam 2, 2 – Beam 3, 3 – Beam 4
        /// </summary>
        [CommandParameter("CH")]
        public string ChannelBeamSel { get; set; }
    }

    public class PTPConfig
    {
        public byte PTPEnable { get; set; }

        public int TxOffset { get; set; }
    }
}
