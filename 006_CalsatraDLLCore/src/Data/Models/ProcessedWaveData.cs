using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>ProcessedWaveData</c> Represent processed wave data.
    /// </summary>
    [XmlType(TypeName = "data_processedwave")]
    public class ProcessedWaveData : BaseData
    {

        /// <summary>
        /// Timestamp.
        /// </summary>
        [Unit("Date and time")]
        [Description("Timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Wave processing error.
        /// </summary>
        [Description("Wave Error flags (See manual for details)")]
        public ProcessedWaveError Error { get; set; }

        /// <summary>
        /// Wave status.
        /// </summary>
        [Description("Wave Status flags (See manual for details)")]
        public ProcessedWaveStatus Status { get; set; }

        /// <summary>
        /// Instrument serial number.
        /// </summary>
        [Description("Serial number")]
        public uint SerialNumber { get; set; }

        /// <summary>
        /// Wave counter.
        /// </summary>
        [Description("Wave counter")]
        public ushort WaveCounter { get; set; }

        /// <summary>
        /// Spectrum type.
        /// </summary>
        [Description("Spectrum type")]
        public SpectrumType SpectrumType { get; set; }

        /// <summary>
        /// Processing method.
        /// </summary>
        [Description("Processing method")]
        public ProcessingMethod ProcessingMethod { get; set; }

        /// <summary>
        /// Target cell.
        /// </summary>
        [Description("Target cell")]
        public ushort TargetCell { get; set; }

        /// <summary>
        /// Number of no detects.
        /// </summary>
        [Description("Number of no detects")]
        public ushort NumberOfNoDetects { get; set; }

        /// <summary>
        /// Number of bad detects.
        /// </summary>
        [Description("Number of bad detects")]
        public ushort NumberOfBadDetects { get; set; }

        /// <summary>
        /// Cut off frequency in Hz.
        /// </summary>
        [Unit("Hz")]
        [Description("Cut off frequency")]
        public float CutOffFrequency { get; set; }

        /// <summary>
        /// Processing time in ms.
        /// </summary>
        [Unit("ms")]
        [Description("Processing time")]
        public float ProcessingTime { get; set; }

        /// <summary>
        /// Number of zero crossings.
        /// </summary>
        [Description("Number of zero crossings")]
        public ushort NumberOfZeroCrossings { get; set; }

        /// <summary>
        /// Processing alorithm version.
        /// </summary>
        [Description("Version")]
        public string Version { get; set; }

        /// <summary>
        /// Wave parameters.
        /// </summary>
        [Description("Wave parameters")]
        public WaveParameters WaveParameters { get; set; }

        /// <summary>
        /// Swell wave band parameters.
        /// </summary>
        [Description("Swell wave band parameters")]
        public WaveBandParameters SwellWaveParameters { get; set; }

        /// <summary>
        /// Sea wave band parameters.
        /// </summary>
        [Description("Sea wave band parameters")]
        public WaveBandParameters SeaWaveParameters { get; set; }

        /// <summary>
        /// Energy spectrum.
        /// </summary>
        [Description("Sea wave band parameters")]
        public WaveSpectrum EnergySpectrum { get; set; }

        /// <summary>
        /// Fourier coefficients.
        /// </summary>
        [Description("Sea wave band parameters")]
        public FourierCoefficients FourierCoefficients { get; set; }

        /// <summary>
        /// Directional spectrum.
        /// </summary>
        [Description("Sea wave band parameters")]
        public WaveDirection DirectionSpectrum { get; set; }


        #region Overrides

        public override Object Clone()
        {
            ProcessedWaveData clone = (ProcessedWaveData) MemberwiseClone();
            clone.WaveParameters = this.WaveParameters?.ShallowCopy();
            clone.SwellWaveParameters = this.SwellWaveParameters?.ShallowCopy();
            clone.SeaWaveParameters = this.SeaWaveParameters?.ShallowCopy();

            if (this.EnergySpectrum != null)
            {
                clone.EnergySpectrum = this.EnergySpectrum.ShallowCopy();
                clone.EnergySpectrum.Energy = (float[])this.EnergySpectrum.Energy.Clone();
            }

            if (this.FourierCoefficients != null)
            {
                clone.FourierCoefficients = this.FourierCoefficients.ShallowCopy();
                clone.FourierCoefficients.A1 = (float[])this.FourierCoefficients.A1.Clone();
                clone.FourierCoefficients.B1 = (float[])this.FourierCoefficients.B1.Clone();
                clone.FourierCoefficients.A2 = (float[])this.FourierCoefficients.A2.Clone();
                clone.FourierCoefficients.B2 = (float[])this.FourierCoefficients.B2.Clone();
            }

            if (this.DirectionSpectrum != null)
            {
                clone.DirectionSpectrum = this.DirectionSpectrum.ShallowCopy();
                clone.DirectionSpectrum.DirectionalSpectrum = (float[])this.DirectionSpectrum.DirectionalSpectrum.Clone();
                clone.DirectionSpectrum.SpreadSpectrum = (float[])this.DirectionSpectrum.SpreadSpectrum.Clone();
            }

            return clone;
        }

        #endregion

    }
}
