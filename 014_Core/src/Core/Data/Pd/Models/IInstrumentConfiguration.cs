using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Defines an Aquadopp/HR-Profiler configuration.
    /// </summary>
    public interface IInstrumentConfiguration
    {
        /// <summary>
        /// Serial number of the board.
        /// </summary>
        string BoardId { get; set; }

        /// <summary>
        /// Serial number of the head.
        /// </summary>
        string HeadId { get; set; }

        /// <summary>
        /// Master clock divider, sampling frequency (Hz).
        /// </summary>
        int Frequency { get; set; }

        /// <summary>
        /// ADCP 'make sample' interval.
        /// </summary>
        XmlTimeSpan AverageInterval { get; set; }
        
        /// <summary>
        /// Time between 'make-sample's
        /// </summary>
        XmlTimeSpan MeasurementInterval { get; set; }

        /// <summary>
        /// Number of profiling cells.
        /// </summary>
        int NCells { get; set; }

        /// <summary>
        /// Number of measuring beams.
        /// </summary>
        int NBeams { get; set; }

        double[][] BeamToXYZMatrix { get; set; }

        /// <summary>
        /// Orientation of the head.
        /// </summary>
        PdOrientation Orientation { get; set; }

        /// <summary>
        /// Distance to second profiling cell (in meters)
        /// </summary>
        double CellSize { get; set; }

        /// <summary>
        /// Blanking distance (in meters)
        /// </summary>
        double BlankingDistance { get; set; }

        /// <summary>
        /// 'Waves' enabled flag.
        /// </summary>
        bool IsWavesEnabled { get; set; }

        /// <summary>
        /// Waves burst interval (in seconds).
        /// </summary>
        int WaveInterval { get; set; }

        /// <summary>
        /// Waves burst samples count.
        /// </summary>
        int WaveSamples { get; set; }

        double WaveFrequency { get; set; }

        CoordinateSystem CoordinateSystem { get; set; }

        /// <summary>
        /// Salinity for speed of sound computation (constant).
        /// </summary>
        double Salinity { get; set; }

        PdAnalogs EnabledAnalogs { get; set; }

        PdAnalogs EnabledAnalogsWave { get; set; }

        byte[] RawData { get; set; }

        bool IsHRFW { get; set; }

        bool IsZCell { get; set; }
    }
}
