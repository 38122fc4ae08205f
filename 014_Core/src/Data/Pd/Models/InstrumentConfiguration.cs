/*
 * Mutable implementation of IInstrumentConfiguration. CopyFrom overwrites every property from
 * another configuration and returns this instance, so calls can be chained, as in new
 * InstrumentConfiguration().CopyFrom(other).
 */
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Pd.Models
{
	public class InstrumentConfiguration : IInstrumentConfiguration
	{
		public string BoardId { get; set; }

		public string HeadId { get; set; }

		public int Frequency { get; set; }

		/// <summary>
		/// ToInstrumentConfig assigns TimeSpan values to these XmlTimeSpan properties.
		/// </summary>
		public XmlTimeSpan AverageInterval { get; set; }

		public XmlTimeSpan MeasurementInterval { get; set; }

		public int NCells { get; set; }

		public int NBeams { get; set; }

		public double[][] BeamToXYZMatrix { get; set; }

		public PdOrientation Orientation { get; set; }

		public double CellSize { get; set; }

		public double BlankingDistance { get; set; }

		public bool IsWavesEnabled { get; set; }

		public int WaveInterval { get; set; }

		public int WaveSamples { get; set; }

		public double WaveFrequency { get; set; }

		public CoordinateSystem CoordinateSystem { get; set; }

		public double Salinity { get; set; }

		public PdAnalogs EnabledAnalogs { get; set; }

		public PdAnalogs EnabledAnalogsWave { get; set; }

		public byte[] RawData { get; set; }

		public bool IsHRFW { get; set; }

		public bool IsZCell { get; set; }

		public bool IsAD2CP { get; set; }

		public InstrumentConfiguration CopyFrom(IInstrumentConfiguration c)
		{
			BoardId = c.BoardId;
			HeadId = c.HeadId;
			Frequency = c.Frequency;
			AverageInterval = c.AverageInterval;
			MeasurementInterval = c.MeasurementInterval;
			NCells = c.NCells;
			NBeams = c.NBeams;
			// The matrix reference is assigned, not copied, so both configurations share the same
			// jagged arrays and a change through one shows in the other.
			BeamToXYZMatrix = c.BeamToXYZMatrix;
			Orientation = c.Orientation;
			CellSize = c.CellSize;
			BlankingDistance = c.BlankingDistance;
			IsWavesEnabled = c.IsWavesEnabled;
			WaveInterval = c.WaveInterval;
			WaveSamples = c.WaveSamples;
			WaveFrequency = c.WaveFrequency;
			CoordinateSystem = c.CoordinateSystem;
			Salinity = c.Salinity;
			EnabledAnalogs = c.EnabledAnalogs;
			EnabledAnalogsWave = c.EnabledAnalogsWave;
			IsHRFW = c.IsHRFW;
			IsZCell = c.IsZCell;
			IsAD2CP = c.IsAD2CP;

			// RawData is the only array that is cloned. When the source has none, this instance
			// keeps whatever RawData it already had instead of being set to null.
			if (c.RawData != null)
			{
				RawData = (byte[]) c.RawData.Clone();
			}

			return this;
		}
	}
}
