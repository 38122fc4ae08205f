using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class <c>RawEchoSounderData</c> Represent raw echo sounder data.
    /// </summary>
    [XmlType(TypeName = "data_rawechosounder")]
    public class RawEchoSounderData : BaseData
    {
        public RawEchoSounderData()
        {
        }

        /// <summary>
        /// Timestamp.
        /// </summary>
        [Unit("Date and time")]
        [Description("Timestamp")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Error flag.
        /// </summary>
        [Description("Instrument error flag")]
        public InstrumentError Error { get; set; }

        /// <summary>
        /// Status flags.
        /// </summary>
        [Description("Instrument status flags")]
        public InstrumentStatus Status { get; set; }

        /// <summary>
        /// Instrument serial number.
        /// </summary>
        [Description("Serial number")]
        public UInt32 SerialNumber { get; set; }

        /// <summary>
        /// Number of samples
        /// </summary>
        [Description("Number of complex samples")]
        public UInt32 NumComplexSamples { get; set; }

        /// <summary>
        /// Start sample index
        /// </summary>
        [Description("Index of start samples")]
        public UInt32 StartSampleIndex { get; set; }

        /// <summary>
        /// Sampling rate in db.
        /// </summary>
        [Unit("dB")]
        [Description("Raw sample rate")]
        public Single? RawSampleRate { get; set; }

        /// <summary>
        /// Intensity.
        /// </summary>
        [Unit("m")]
        [Description("Intensity")]
        public float[] Intensity { get; set; }

        /// <summary>
        /// Quality.
        /// </summary>
        [Description("Quality")]
        public float[] Quality { get; set; }

        /// <summary>
        /// Range in m.
        /// </summary>
        [Unit("m")]
        [Description("Range")]
        public float[] Range { get; set; }

        /// <summary>
        /// Magnitude.
        /// </summary>
        [Description("Magnitude")]
        public float[] Magnitude { get; set; }


        #region Overrides

        public override Object Clone()
        {
            RawEchoSounderData clone = (RawEchoSounderData) MemberwiseClone();

            if (Intensity != null)
            {
                clone.Intensity = (float[])Intensity.Clone();
            }
            if (Quality != null)
            {
                clone.Quality = (float[])Quality.Clone();
            }
            if (Range != null)
            {
                clone.Range = (float[])Range.Clone();
            }
            if (Magnitude != null)
            {
                clone.Magnitude = (float[])Magnitude.Clone();
            }
            return clone;
        }

        #endregion

    }
}
