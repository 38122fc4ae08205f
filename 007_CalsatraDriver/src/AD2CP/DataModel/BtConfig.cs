using System;
using System.ComponentModel;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Bottom track configuration, AD2CP firmware v1000.0 or above
    /// </summary>
    [CommandDefinition("BT", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,2169.0,3000.0,4000.0,7000.0")]
    [Serializable]
    public class BTConfig
    {
        /// <summary>
        /// Distance range along the beams, 0.05-10m. 
        /// </summary>
        [CommandParameter("RANGE")]
        public float Range { get; set; }

        /// <summary>
        /// Bottom track velocity range, 0.1-10.0 m/s.
        /// </summary>
        [CommandParameter("VR")]
        public float VelocityRange { get; set; }

        /// <summary>
        /// Number of beams, 3, 4 (default)
        /// </summary>
        [CommandParameter("NB")]
        public ushort NBeams { get; set; }

        /// <summary>
        /// Channel and beam selection binary format, first digit corresonds to which trasnducer
        /// i.e 10110001 1 belongs to the primary transducer, i.e. F1 and 2 belongs to 
        /// secondary transducer bin or F2. In addition, the 3rd digit corresponds to beam 
        /// number 1, 4th digit to beam 2, etc. 
        /// </summary>
        [CommandParameter("CH")]
        public ushort BeamSel { get; set; }

        /// <summary>
        /// Data format
        /// </summary>
        [CommandParameter("DF")]
        public ushort DataFormat { get; set; }

        /// <summary>
        /// Power level (AD2CP firmware v1000.0 or above). 0-10 (corresponds to -9.1 - 0.0 dB)  
        /// </summary>
        [CommandParameter("PL")]
        public float PowerLevel { get; set; }

        /// <summary>
        /// Water track enable/disable (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("WT")]
        [FwVersion("1000.0,4033.0")]
        public string WaterTrackEnabled { get; set; }

        /// <summary>
        /// Water track data format (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("WTDF")]
        [FwVersion("1000.0,4033.0")]
        public ushort WaterTrackDataFormat { get; set; }

        /// <summary>
        /// Blanking distance in meters (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("BD")]
        [FwVersion("1000.0,4033.0")]
        public float BlankingDistance { get; set; }

        /// <summary>
        /// Power level setting mode (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("PLMODE")]
        [FwVersion("1000.0,4033.0")]
        public string PowerLevelMode { get; set; }

        /// <summary>
        /// Makes a shallow copy. Every member is a float, a ushort or an immutable string, so the
        /// copy shares nothing that can change. The result is typed object, so callers cast it back
        /// to BTConfig.
        /// </summary>
        public object Clone()
        {
            // MemberwiseClone copies every field bit for bit without calling a constructor.
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Bottom track configuration, AD2CP firmware v1000.0 or above
    /// </summary>
    [CommandDefinition("BTHW", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,2169.0,3000.0,4000.0,7000.0")]
    [Serializable]
    public class BTHWConfig
    {
        /// <summary>
        /// Enable(1) or disable(0) bottom track search using hardware.
        /// </summary>
        [CommandParameter("EN"), FwVersion("9999.0")]
        public bool Enable { get; set; }

        /// <summary>
        /// Search start range in meters
        /// </summary>
        [CommandParameter("RS"), Description("Start range for bottom track search"), FwVersion("9999.0"), Unit("m")]
        public float RangeStart { get; set; }

        /// <summary>
        /// Search end range in meters
        /// </summary>
        [CommandParameter("RE"), Description("End range for bottom track search"), FwVersion("9999.0"), Unit("m")]
        public float RangeEnd { get; set; }

        /// <summary>
        /// Low threshold for search algortihm
        /// </summary>
        [CommandParameter("TL"), Description("Low threshold for search algorithm"), FwVersion("9999.0")]
        public float ThresholdLow { get; set; }

        /// <summary>
        /// High threshold for search algortihm
        /// </summary>
        [CommandParameter("TH"), Description("High threshold for search algorithm"), FwVersion("9999.0")]
        public float ThresholdHigh { get; set; }

        /// <summary>
        /// Velocity range in m/s
        /// </summary>
        [CommandParameter("VR"), Description("Velocity range"), FwVersion("9999.0"), Unit("m/s")]
        public float VelocityRange { get; set; }

        /// <summary>
        /// Power level in dB
        /// </summary>
        [CommandParameter("PL"), Description("Power level"), FwVersion("9999.0"), Unit("dB")]
        public float PowerLevel { get; set; }


        /// <summary>
        /// Algorithm configuration
        /// </summary>
        [CommandParameter("ALG"), Description("Bottom track algorithm configuration"), FwVersion("9999.0")]
        public ushort AlgorithmConfig { get; set; }

        /// <summary>
        /// Filename for bottom tracking recorder
        /// </summary>
        [CommandParameter("FN"), Description("Recorder file name"), FwVersion("9999.0")]
        public string Filename { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) Calsatra Data Format output
        /// </summary>
        [CommandParameter("NDFEN"), Description("Calsatra Data Format - Enable(1)/disable(0)")]
        public ushort CalsatraDataFormatEnable { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) Heading Pitch Roll data output
        /// </summary>
        [CommandParameter("HPREN"), Description("Heading Pitch Roll - Enable(1)/disable(0)"), FwVersion("9999.0")]
        public ushort HeadingPitchRollEnable { get; set; }


        /// <summary>
        /// Bandwidth
        /// </summary>
        [CommandParameter("BW"), Description("Bandwidth"), FwVersion("9999.0")]
        public float BandWidth { get; set; }
    }

    /// <summary>
    /// Bottom track configuration limits
    /// </summary>
    [CommandDefinition("BTLIM", CommandSyntaxType.Prefix), FwVersion("1000.0,2169.0,3000.0,4000.0,7000.0")]
    public class BTConfigLimits
    {
        /// <summary>
        /// Distance range along the beams, 0.05-10m. 
        /// </summary>
        [CommandParameter("RANGE")]
        public string Range { get; set; }

        /// <summary>
        /// Bottom track velocity range, 0.1-10.0 m/s.
        /// </summary>
        [CommandParameter("VR")]
        public string VelocityRange { get; set; }

        /// <summary>
        /// Number of beams, 3, 4 (default)
        /// </summary>
        [CommandParameter("NB")]
        public string Beams { get; set; }

        /// <summary>
        /// Channel and beam selection binary format, first digit corresonds to which trasnducer
        /// i.e 10110001 1 belongs to the primary transducer, i.e. F1 and 2 belongs to 
        /// secondary transducer bin or F2. In addition, the 3rd digit corresponds to beam 
        /// number 1, 4th digit to beam 2, etc. 
        /// </summary>
        [CommandParameter("CH")]
        public string BeamSel { get; set; }

        /// <summary>
        /// Data format
        /// </summary>
        [CommandParameter("DF")]
        public string DataFormat { get; set; }

        /// <summary>
        /// Power level. 0-10 (corresponds to -9.1 - 0.0 dB)  
        /// </summary>
        [CommandParameter("PL")]
        public string PowerLevel { get; set; }

        /// <summary>
        /// Water track enable/disable (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("WT")]
        [FwVersion("1000.0,4033.0")]
        public string WaterTrackEnabled { get; set; }

        /// <summary>
        /// Water track data format (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("WTDF")]
        [FwVersion("1000.0,4033.0")]
        public string WaterTrackDataFormat { get; set; }

        /// <summary>
        /// Blanking distance in meters (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("BD")]
        [FwVersion("1000.0,4033.0")]
        public string BlankingDistance { get; set; }

        /// <summary>
        /// Power level setting mode (AD2CP firmware v1000.0 - 4032)
        /// </summary>
        [CommandParameter("PLMODE")]
        [FwVersion("1000.0,4033.0")]
        public string PowerLevelMode { get; set; }
    }

    /// <summary>
    /// TMBT is read with GETTMBT and written with SETTMBT. Only families 1, 2, 3, 4 and 7 are
    /// listed, from their minimums, so firmware of any other family fails IsValid for this command.
    /// TmBottomTrackConfigLimits mirrors the same keys, with string values read through TMBTLIM.
    /// </summary>
    [CommandDefinition("TMBT", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,2169.0,3000.0,4000.0,7000.0")]
    [Serializable]
    public class TmBottomTrackConfig
    {
        /// <summary>
        /// Sets defaults so a new instance has defined values before anything is read from the
        /// instrument, or when one is built for a deployment.
        /// </summary>
        public TmBottomTrackConfig()
        {
            Enable = false;
            // ENU is the first of the coordinate systems, 0 ENU, 1 XYZ, 2 BEAM, listed for CY.
            CoordSystem = CoordinateSystem.ENU;
            // File output starts enabled and serial output disabled.
            FileOutputEnabled = true;
            SerialOutputEnabled = false;
            // Stored and sent as the decimal number 100.
            DataFormat = 100;
            NPings = 0;
            FomTH = 0;
        }

        /// <summary>
        /// A 0 enables the mode; a 1 disables mode.                                      
        /// </summary>
        [CommandParameter("EN")]
        [Description("Enable(0)/disable(1) telemetry  mode")]
        public bool Enable { get; set; }

        /// <summary>
        /// Co-ordinate system selection, 0 – ENU, 1  XYZ, 2  BEAM                  
        /// </summary>
        [CommandParameter("CY")]
        [Description("Co-ordinate system")]
        public CoordinateSystem CoordSystem { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) file output.
        /// </summary>
        [CommandParameter("FO")]
        [Description("Enable(0)/disable(1) file output")]
        public bool FileOutputEnabled { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) serial output.
        /// </summary>
        [CommandParameter("SO")]
        [Description("Enable(0)/disable(1) serial output")]
        public bool SerialOutputEnabled { get; set; }

        /// <summary>
        /// Data format: XXXX – 4 digits filling with zeros, 1011 (Hex 11) corresponds to 32F
        /// </summary>
        [CommandParameter("DF")]
        [Description("Data format")]
        public ushort DataFormat { get; set; }

        /// <summary>
        /// Bottom track - Number of pings (1-32)
        /// </summary>
        [CommandParameter("NPING")]
        [Description("Bottom track - Number of pings")]
        public ushort NPings { get; set; }

        /// <summary>
        /// FOMTH has no unit, and its Description is the placeholder "TBD", which is shown as is.
        /// </summary>
        [CommandParameter("FOMTH")]
        [Description("TBD")]
        public ushort FomTH { get; set; }

        /// <summary>
        /// Makes a shallow copy. The bool and ushort members are copied by value, so changing the
        /// copy leaves the original as it was. The result is typed object, so callers cast it back
        /// to TmBottomTrackConfig.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Telemetry bottom track configuration limits
    /// </summary>
    [CommandDefinition("TMBTLIM", CommandSyntaxType.Prefix)]
    [FwVersion("1000.0,2169.0,3000.0,4000.0,7000.0")]
    public class TmBottomTrackConfigLimits
    {
        /// <summary>
        /// A 0 enables the mode; a 1 disables mode.                                      
        /// </summary>
        [CommandParameter("EN")]
        public string Enable { get; set; }

        /// <summary>
        /// Co-ordinate system selection: 0 ENU, 1 XYZ, 2 BEAM                  
        /// </summary>
        [CommandParameter("CY")]
        public string CoordSystem { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) file output.
        /// </summary>
        [CommandParameter("FO")]
        public string FileOutputEnabled { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) serial output.
        /// </summary>
        [CommandParameter("SO")]
        public string SerialOutputEnabled { get; set; }

        /// <summary>
        /// Data format: XXXX – 4 digits filling with zeros, 11 in Hex corresponds to 32F
        /// </summary>
        [CommandParameter("DF")]
        public string DataFormat { get; set; }

        /// <summary>
        /// Bottom track - Number of pings (1-32)
        /// </summary>
        [CommandParameter("NPING")]
        public string NPings { get; set; }

        /// <summary>
        /// The limits are kept as raw strings, for example a range for NPING, so they are not
        /// parsed as the config's own types.
        /// </summary>
        [CommandParameter("FOMTH")]
        public string FomTH { get; set; }
    }
}
