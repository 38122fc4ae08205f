/*
 * Adds to DataSet the saving and reading of an instrument configuration. SetConfig copies each
 * field of an IInstrumentConfiguration into a ConfigVariable view over the "config" variable, and
 * GetConfig returns such a view over the same variable. The variable is a scalar int, created only
 * when it does not exist yet.
 */
using Calsatra.Core.Data.Pd.Models;
using Calsatra.NetCDF.SDS.Compliance;

namespace Calsatra.NetCDF.CF
{
    public partial class DataSet
    {
        /// <summary>Stores the instrument configuration as attributes of the "config" variable.</summary>
        public void SetConfig(IInstrumentConfiguration config)
        {
            // Reused when it is already present, so a second call does not define another
            // variable.
            var variable = Variables.Contains(CalsatraVariable.Config) ? Variables[CalsatraVariable.Config] : AddVariable<int>(CalsatraVariable.Config);
            var c = ConfigVariable.From(variable);
            c.BoardId = config.BoardId;
            c.HeadId = config.HeadId;
            c.Frequency = config.Frequency;
            c.AverageInterval = config.AverageInterval;
            c.MeasurementInterval = config.MeasurementInterval;
            c.NCells = config.NCells;
            c.NBeams = config.NBeams;
            c.BeamToXYZMatrix = config.BeamToXYZMatrix;
            c.CellSize = config.CellSize;
            c.BlankingDistance = config.BlankingDistance;
            c.WaveInterval = config.WaveInterval;
            c.WaveSamples = config.WaveSamples;
            c.WaveFrequency = config.WaveFrequency;
            c.CoordinateSystem = config.CoordinateSystem;
            c.Salinity = config.Salinity;
            c.EnabledAnalogs = config.EnabledAnalogs;
            c.EnabledAnalogsWave = config.EnabledAnalogsWave;
            // A missing raw configuration is stored as an empty array.
            c.RawData = config.RawData ?? new byte[0];
            c.Orientation = config.Orientation;
            c.IsWavesEnabled = config.IsWavesEnabled;
            c.IsHRFW = config.IsHRFW;
            c.IsZCell = config.IsZCell;
            c.IsAD2CP = config.IsAD2CP;
        }

        /// <summary>The instrument configuration stored by <see cref="SetConfig"/>.</summary>
        public ConfigVariable GetConfig()
        {
            return ConfigVariable.From(Variables[CalsatraVariable.Config]);
        }
    }
}
