using System;
using System.ComponentModel;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Driver.AD2CP.DataModel
{
    /// <summary>
    /// Telemetry Average Configuration
    /// </summary>
    [CommandDefinition("TMAVG", CommandSyntaxType.Prefix)]
    [FwVersion("2169.0,3043.0,7010.0,8000.0,10000.0")]
    [Serializable]
    public class TmAvgConfig
    {
        /// <summary>
        /// Every property gets an explicit default, so a new instance is a complete configuration,
        /// and Clone copies these values too.
        /// </summary>
        public TmAvgConfig()
        {
            Enable = false;
            // The divisors start at 1, which per the property notes collects every cell and every
            // packet; 0 lies outside the documented 1-10 and 1-100 ranges.
            CellsDivisor = 1;
            PacketsDivisor = 1;
            // 0 s is the low end of the documented 0-10 s averaging range.
            AverageInterval = 0;
            // Velocity, amplitude and correlation are all stored by default.
            StoreVelocity = true;
            StoreAmplitude = true;
            StoreCorrelation = true;
            // ENU is selection 0 in the coordinate-system notes.
            CoordSystem = CoordinateSystem.ENU;
            // By default output goes to file only, not to serial.
            FileOutputEnabled = true;
            SerialOutputEnabled = false;
            DataFormat = 100;
            // TiltDisabled false leaves tilt compensation on, while the Percent Good filter and
            // bin mapping start off.
            TiltDisabled = false;
            PercentGoodEnabled = false;
            BinMappingEnabled = false;
            // CorrelationThreshold and InductiveModemOutputEnabled are gated by FwVersion 10001.2
            // alone, unlike the other optional keys, which list four versions.
            CorrelationThreshold = 50;
            InductiveModemOutputEnabled = false;
        }

        /// <summary>
        /// A 0 enables the mode; a 1 disables mode.                                      
        /// </summary>
        [CommandParameter("EN")]
        [Description("Enable(0)/disable(1) telemetry  mode")]
        public bool Enable { get; set; }

        /// <summary>
        /// Cells divider, 1-10. 1 means that all cells N are collected
        /// </summary>
        [CommandParameter("CD")]
        [Description("Cells divisor")]
        public ushort CellsDivisor { get; set; }

        /// <summary>
        /// Packets divider, 1-100: 1 means that all packets are collected.
        /// </summary>
        [CommandParameter("PD")]
        [Description("Packets divisor")]
        public ushort PacketsDivisor { get; set; }

        /// <summary>
        /// Averaging interval in seconds, 0 – 10 s.
        /// </summary>
        [CommandParameter("AVG")]
        [Unit("s")]
        [Description("Average interval")]
        public ushort AverageInterval { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) velocity data.
        /// </summary>
        [CommandParameter("TV")]
        [Description("Enable(0)/disable(1) velocity data storage")]
        public bool StoreVelocity { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) amplitude data.
        /// </summary>
        [CommandParameter("TA")]
        [Description("Enable(0)/disable(1) amplitude data storage")]
        public bool StoreAmplitude { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) correlation data.
        /// </summary>
        [CommandParameter("TC")]
        [Description("Enable(0)/disable(1) correlation data storage")]
        public bool StoreCorrelation { get; set; }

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
        /// Enable(0) or disable(1) Tilt Compensation
        /// </summary>
        [CommandParameter("DISTILT")]
        [Description("Enable(0)/disable(1) tilt compensation")]
        [FwVersion("2193.0,3048.0,7018.5,8000.0")]
        public bool TiltDisabled { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) Percent Good filter (AD2CP firmware v2200.5 or above)
        /// </summary>
        [CommandParameter("TPG")]
        [Description("Enable(1)/disable(0) Percent Good filter")]
        [FwVersion("2200.5,3048.0,7018.5,8000.0")]
        public bool PercentGoodEnabled { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) vertical bin mapping.
        /// </summary>
        [CommandParameter("MAPBINS")]
        [Description("Enable(1)/disable(0) vertical bin mapping")]
        [FwVersion("2203.10,3048.0,7018.5,8000.0")]
        public bool BinMappingEnabled { get; set; }

        /// <summary>
        /// Correlation threshold
        /// </summary>
        [CommandParameter("CORRTH")]
        [Description("Correlation threshold")]
        [FwVersion("10001.2")]
        public int CorrelationThreshold { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) Inductive modem output.
        /// </summary>
        [CommandParameter("IMMO")]
        [Description("Enable(1)/disable(0) Inductive modem output")]
        [FwVersion("10001.2")]
        public bool InductiveModemOutputEnabled { get; set; }

        /// <summary>
        /// MemberwiseClone copies fields one level deep, and every current field is a value or an
        /// enum. A reference-typed property added later would be shared between original and copy.
        /// The result is object, so callers must cast it.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Telemetry Average Configuration limits
    /// </summary>
    [CommandDefinition("TMAVGLIM", CommandSyntaxType.Prefix), FwVersion("2169.0,3043.0,7010.0,8000.0,10000.0")]
    public class TmAvgConfigLimits
    {
        /// <summary>
        /// A 0 enables the mode; a 1 disables mode.                                      
        /// </summary>
        [CommandParameter("EN")]
        public string Enable { get; set; }

        /// <summary>
        /// Cells divider, 1-10. 1 means that all cells N are collected
        /// </summary>
        [CommandParameter("CD")]
        public string CellsDivisor { get; set; }

        /// <summary>
        /// Packets divider, 1-100: 1 means that all packets are collected.
        /// </summary>
        [CommandParameter("PD")]
        public string PacketsDivisor { get; set; }

        /// <summary>
        /// Averaging interval in seconds, 0 – 10 s.
        /// </summary>
        [CommandParameter("AVG")]
        public string AverageInterval { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) velocity data.
        /// </summary>
        [CommandParameter("TV")]
        public string StoreVelocity { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) amplitude data.
        /// </summary>
        [CommandParameter("TA")]
        public string StoreAmplitude { get; set; }

        /// <summary>
        /// Enable(0) or disable(1) correlation data.
        /// </summary>
        [CommandParameter("TC")]
        public string StoreCorrelation { get; set; }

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
        /// Enable(0) or disable(1) Tilt Compensation
        /// </summary>
        [CommandParameter("DISTILT")]
        [FwVersion("2193.0,3048.0,7018.5,8000.0")]
        public string TiltDisabled { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) Percent Good filter (AD2CP firmware v2200.5 or above)
        /// </summary>
        [CommandParameter("TPG")]
        [FwVersion("2200.5,3048.0,7018.5,8000.0")]
        public string PercentGoodEnabled { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) vertical bin mapping.
        /// </summary>
        [CommandParameter("MAPBINS")]
        [FwVersion("2203.10,3048.0,7018.5,8000.0")]
        public string BinMappingEnabled { get; set; }

        /// <summary>
        /// Correlation threshold
        /// </summary>
        [CommandParameter("CORRTH")]
        [FwVersion("10001.2")]
        public string CorrelationThreshold { get; set; }

        /// <summary>
        /// Enable(1) or disable(0) Inductive modem output.
        /// </summary>
        [CommandParameter("IMMO")]
        [FwVersion("10001.2")]
        public string InductiveModemOutputEnabled { get; set; }
    }
}
