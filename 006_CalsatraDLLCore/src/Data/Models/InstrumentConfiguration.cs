using Calsatra.Core.Common;
using System;
using System.Xml.Serialization;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Class InstrumentConfiguration.
    /// </summary>
    public class InstrumentConfiguration : BaseData, IInstrumentConfiguration
    {
        /// <summary>
        /// HEADER
        /// </summary>
        public string BoardId { get; set; }

        /// <summary>
        /// HEADER
        /// </summary>
        public string HeadId { get; set; }

        /// <summary>
        /// Frequency in Hz
        /// </summary>
        public int Frequency { get; set; }

        /// <summary>
        /// Measurement averaging interval
        /// </summary>
        public XmlTimeSpan AverageInterval { get; set; }

        /// <summary>
        /// Gets the measurement interval.
        /// </summary>
        /// <value>The measurement interval.</value>
        public XmlTimeSpan MeasurementInterval { get; set; }

        /// <summary>
        /// Gets the n cells.
        /// </summary>
        /// <value>The n cells.</value>
        public int NCells { get; set; }

        /// <summary>
        /// Gets the n beams.
        /// </summary>
        /// <value>The n beams.</value>
        public int NBeams { get; set; }


        /// <summary>
        /// Gets the beam to XYZ.
        /// </summary>
        /// <value>The beam to XYZ.</value>
        public DataMatrix<Single> BeamToXYZMatrix { get; set; }

        /// <summary>
        /// Gets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Cell size in meters
        /// </summary>
        public float CellSize { get; set; }

        /// <summary>
        /// Blanking in meters
        /// </summary>
        public float BlankingDistance { get; set; }

        /// <summary>
        /// Waves enabled
        /// </summary>
        public bool IsWavesEnabled { get; set; }

        /// <summary>
        /// Waves interval
        /// </summary>
        public int WaveInterval { get; set; }

        /// <summary>
        /// Wave samples
        /// </summary>
        public int WaveSamples { get; set; }

        /// <summary>
        /// Wave frequency in Hz
        /// </summary>
        public float WaveFrequency { get; set; }

        /// <summary>
        /// Coordinate system
        /// </summary>
        public CoordinateSystem CoordinateSystem { get; set; }

        /// <summary>
        /// Salinity in ppt
        /// </summary>
        public float Salinity { get; set; }

        /// <summary>
        /// Enabled analog inputs
        /// </summary>
        public Analogs EnabledAnalogs { get; set; }

        /// <summary>
        /// Enabled analog inputs for wave data
        /// </summary>
        public Analogs EnabledAnalogsWave { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is HRFW.
        /// </summary>
        /// <value><c>true</c> if this instance is HRFW; otherwise, <c>false</c>.</value>
        public bool IsHRFW { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is ZCell.
        /// </summary>
        /// <value><c>true</c> if this instance is ZCell; otherwise, <c>false</c>.</value>
        public bool IsZCell { get; set; }

        /// <summary>
        /// Builds a new instance and fills it through CopyFrom, so any member CopyFrom skips is
        /// also missing from the clone.
        /// </summary>
        public override object Clone()
        {
            var clone = new InstrumentConfiguration();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Copies only the IInstrumentConfiguration members listed below, each by plain assignment.
        /// Anything else on this instance, including BaseData members, keeps its current value. A
        /// new interface member must be added here or Clone drops it. Returns this so calls can be
        /// chained. A null argument throws NullReferenceException.
        /// </summary>
        public InstrumentConfiguration CopyFrom(IInstrumentConfiguration c)
        {
            this.BoardId = c.BoardId;
            this.HeadId = c.HeadId;
            this.Frequency = c.Frequency;
            this.AverageInterval = c.AverageInterval;
            this.MeasurementInterval = c.MeasurementInterval;
            this.NCells = c.NCells;
            this.NBeams = c.NBeams;
            this.BeamToXYZMatrix = c.BeamToXYZMatrix;
            this.Orientation = c.Orientation;
            this.CellSize = c.CellSize;
            this.BlankingDistance = c.BlankingDistance;
            this.IsWavesEnabled = c.IsWavesEnabled;
            this.WaveInterval = c.WaveInterval;
            this.WaveSamples = c.WaveSamples;
            this.WaveFrequency = c.WaveFrequency;
            this.CoordinateSystem = c.CoordinateSystem;
            this.Salinity = c.Salinity;
            this.EnabledAnalogs = c.EnabledAnalogs;
            this.EnabledAnalogsWave = c.EnabledAnalogsWave;
            this.IsHRFW = c.IsHRFW;
            this.IsZCell = c.IsZCell;
            return this;
        }
    }

    /// <summary>
    /// Class InstrumentConfiguration with an internal configuration.
    /// </summary>
    public class InstrumentConfiguration<T> : InstrumentConfiguration
    {
        /// <summary>
        /// Gets or sets the internal configuration.
        /// </summary>
        /// <value>The internal configuration.</value>
        public T InternalConfig
        { get; set; }

        /// <summary>
        /// CopyFrom only sees IInstrumentConfiguration, so InternalConfig has to be set separately
        /// afterwards. When T is a reference type, the clone and the original share the same
        /// InternalConfig object.
        /// </summary>
        public override object Clone()
        {
            var clone = new InstrumentConfiguration<T>();
            clone.CopyFrom(this);
            clone.InternalConfig = this.InternalConfig;
            return clone;
        }
    }

    public static class InstrumentConfigurationExtension
    {
        /// <summary>
        /// True when any bit of Analogs.Analog1 is set in EnabledAnalogs, whatever other inputs are
        /// enabled. EnabledAnalogsWave is not consulted.
        /// </summary>
        public static bool HasAnalog1(this IInstrumentConfiguration config) { return (config.EnabledAnalogs & Analogs.Analog1) != 0; }
        public static bool HasAnalog2(this IInstrumentConfiguration config) { return (config.EnabledAnalogs & Analogs.Analog2) != 0; }

    }
}
