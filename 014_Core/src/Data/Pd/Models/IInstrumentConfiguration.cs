/*
 * Contract for the settings of an instrument configuration, filled either from a PdConfig or from
 * an AD2CP BBPConfiguration by the ToInstrumentConfig extensions.
 */
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Pd.Models
{
	public interface IInstrumentConfiguration
	{
		string BoardId { get; set; }

		string HeadId { get; set; }

		int Frequency { get; set; }

		XmlTimeSpan AverageInterval { get; set; }

		int NCells { get; set; }

		int NBeams { get; set; }

		/// <summary>
		/// Filled as NBeams rows of NBeams values when built from a PdConfig.
		/// </summary>
		double[][] BeamToXYZMatrix { get; set; }

		double CellSize { get; set; }

		double BlankingDistance { get; set; }

		int WaveInterval { get; set; }

		int WaveSamples { get; set; }

		double WaveFrequency { get; set; }

		CoordinateSystem CoordinateSystem { get; set; }

		double Salinity { get; set; }

		PdAnalogs EnabledAnalogs { get; set; }

		PdAnalogs EnabledAnalogsWave { get; set; }

		XmlTimeSpan MeasurementInterval { get; set; }

		/// <summary>
		/// Raw configuration bytes; null when built from a BBPConfiguration.
		/// </summary>
		byte[] RawData { get; set; }

		PdOrientation Orientation { get; set; }

		bool IsWavesEnabled { get; set; }

		bool IsHRFW { get; set; }

		bool IsZCell { get; set; }

		bool IsAD2CP { get; set; }
	}
}
