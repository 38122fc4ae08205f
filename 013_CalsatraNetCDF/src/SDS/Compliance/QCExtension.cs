using System;
using Calsatra.NetCDF.CF;

namespace Calsatra.NetCDF.SDS.Compliance
{
    /// <summary>
    /// Represents a series of attributes keys used in quality (checks) attributes.
    /// </summary>
    public class QCAttributes
    {
        public const string Checks = "checks";
        public const string ExpectedOrientation = "expected_orientation";
        public const string HighTitlTreshold = "high_title_threshold";
        public const string LowPressureTreshold = "low_pressure_threshold";
        public const string SnrTreshold = "snr_threshold";
        public const string CorrelationTreshold = "correlation_threshold";
        public const string AmplitudeSpikeTreshold = "amplitude_spike_threshold";
        public const string VelocitySpikeTreshold = "velocity_spike_threshold";
    }

    /// <summary>
    /// Provides extension methods to <see cref="DataSet"/> to read Quality Code values.
    /// </summary>
    public static class QCExtension
    {
        /// <summary>
        /// The ranking is Good &lt; Suspicion &lt; Bad, and the first Bad returns at once. Empty
        /// input yields Good, and values outside these three are ignored.
        /// </summary>
        private static QualityCondition GetWorst(params QualityCondition[] qcs)
        {
            QualityCondition worst = QualityCondition.Good;
            foreach (var qc in qcs)
            {
                switch (qc)
                {
                    case QualityCondition.Good:
                        break;
                    case QualityCondition.Suspicion:
                        worst = QualityCondition.Suspicion;
                        break;
                    case QualityCondition.Bad:
                        return QualityCondition.Bad;
                }
            }

            return worst;
        }

        /// <summary>
        /// Gets the Quality Condition for the specified time, cell and beam.
        /// </summary>
        /// <param name="ds">The data.</param>
        /// <param name="time">The time.</param>
        /// <param name="beam">The beam.</param>
        /// <param name="cell">The cell.</param>
        /// <returns></returns>
        public static QualityCondition GetQC(this DataSet ds, DateTime time, int beam, int cell)
        {
            int index = ds.GetCoordinateVariable<DateTime>("time").FindIndex(time);

            // The stored value is cast to uint and converted with Enum.ToObject, which also
            // accepts values not defined in QualityCondition.
            QualityCondition beamQC = (QualityCondition)Enum.ToObject(typeof(QualityCondition), (uint)ds["qc_beam"].GetData(index, beam, cell));
            // The cell overload already folds in the global flag, so the global flag is counted
            // twice here. This does not change a worst-of result.
            QualityCondition cellQC = ds.GetQC(time, cell);
            QualityCondition beamGlobal = ds.GetQC(time);

            // The result is the worst of the global, cell and beam flags for that time step.
            return GetWorst(beamGlobal, cellQC, beamQC);
        }

        /// <summary>
        /// Gets the Quality Condition for the specified time and cell.
        /// </summary>
        /// <param name="ds">The data.</param>
        /// <param name="time">The time.</param>
        /// <param name="cell">The cell.</param>
        public static QualityCondition GetQC(this DataSet ds, DateTime time, int cell)
        {
            int index = ds.GetCoordinateVariable<DateTime>("time").FindIndex(time);

            // A cell flag is only ever reported together with the global flag for that time.
            QualityCondition cellQC = (QualityCondition)Enum.ToObject(typeof(QualityCondition), (uint)ds["qc_cell"].GetData(index, cell));
            QualityCondition beamGlobal = ds.GetQC(time);

            return GetWorst(cellQC, beamGlobal);
        }

        /// <summary>
        /// Gets the Quality Condition for the specified time.
        /// </summary>
        /// <param name="ds">The data.</param>
        /// <param name="time">The time.</param>
        public static QualityCondition GetQC(this DataSet ds, DateTime time)
        {
            int index = ds.GetCoordinateVariable<DateTime>("time").FindIndex(time);
            // This is the global flag, with one value per time step.
            return (QualityCondition)Enum.ToObject(typeof(QualityCondition), (uint)ds["qc"].GetData(index));
        }
    }
}
