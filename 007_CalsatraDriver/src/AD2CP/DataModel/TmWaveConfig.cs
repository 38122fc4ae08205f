/*
 * Describes the TMWAVE command for wave telemetry on firmware 2206.0 and 7019.0. It holds a
 * data-format code and a set of flags that choose which wave products are produced and whether
 * they go to serial or file output. The constructor sets a fixed starting state, so a new instance
 * has defined values before any are assigned. Clone copies that state field by field.
 */
using System;
using System.ComponentModel;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    [CommandDefinition("TMWAVE", CommandSyntaxType.Prefix)]
    [FwVersion("2206.0,7019.0")]
    public class TmWaveConfig
    {
        [CommandParameter("EN")]
        [Description("Enable(0)/disable(1) wave telemetry")]
        public bool Enable { get; set; }

        [CommandParameter("DF")]
        [Description("Wave telemetry - Data format")]
        public ushort DataFormat { get; set; }

        [CommandParameter("TWAP")]
        [Description("Wave telemetry - Wave parameters")]
        public bool WaveParameters { get; set; }

        [CommandParameter("TEDS")]
        [Description("Wave telemetry - Energy density spectrum")]
        public bool EnergyDensitySpectrum { get; set; }

        [CommandParameter("TWBS")]
        [Description("Wave telemetry - Wave band estimates")]
        public bool WaveBandEstimates { get; set; }

        [CommandParameter("TFS")]
        [Description("Wave telemetry - Fourier spectrum")]
        public bool FourierSpectrum { get; set; }

        [CommandParameter("SO")]
        [Description("Wave telemetry - Serial output")]
        public bool SerialOutput { get; set; }

        [CommandParameter("FO")]
        [Description("Wave telemetry - File output")]
        public bool FileOutput { get; set; }

        [CommandParameter("TWDR")]
        [Description("Wave telemetry - Transmit wave direction")]
        public bool TransmitWaveDirection { get; set; }


        /// <summary>
        /// Every flag starts false except FileOutput, which starts true. DataFormat starts at the
        /// fixed code 0x01F4 rather than zero.
        /// </summary>
        public TmWaveConfig()
        {
            Enable = false;
            DataFormat = 0x01F4;
            WaveParameters = false;
            EnergyDensitySpectrum = false;
            WaveBandEstimates = false;
            FourierSpectrum = false;
            SerialOutput = false;
            FileOutput = true;
            TransmitWaveDirection = false;
        }
        /// <summary>
        /// MemberwiseClone returns a new TmWaveConfig with the same field values, typed as object.
        /// </summary>
        public object Clone() => MemberwiseClone();
    }
}
