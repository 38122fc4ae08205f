/*
 * Read-write instrument settings: board and head identity, frequency, XmlTimeSpan intervals, beam
 * and cell geometry, a beam-to-XYZ matrix, orientation, wave sampling, coordinate system,
 * salinity, analog inputs and two boolean switches. Every property has a setter, so
 * implementations must accept assignment.
 */
using Calsatra.Core.Common;


namespace Calsatra.Core.Data.Models
{
    public interface IInstrumentConfiguration
    {
        string BoardId { get; set; }
        string HeadId { get; set; }
        int Frequency { get; set; }
        XmlTimeSpan AverageInterval { get; set; }
        XmlTimeSpan MeasurementInterval { get; set; }
        int NCells { get; set; }
        int NBeams { get; set; }
        DataMatrix<float> BeamToXYZMatrix { get; set; }
        Orientation Orientation { get; set; }
        float CellSize { get; set; }
        float BlankingDistance { get; set; }
        bool IsWavesEnabled { get; set; }
        int WaveInterval { get; set; }
        int WaveSamples { get; set; }
        float WaveFrequency { get; set; }
        CoordinateSystem CoordinateSystem { get; set; }
        float Salinity { get; set; }
        /// <summary>
        /// Analogs is a [Flags] enum, so these properties can hold Analog1 | Analog2.
        /// </summary>
        Analogs EnabledAnalogs { get; set; }
        Analogs EnabledAnalogsWave { get; set; }
        bool IsHRFW { get; set; }
        bool IsZCell { get; set; }
    }
}
