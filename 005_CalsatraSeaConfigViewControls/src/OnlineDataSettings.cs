/*
 * Mutable settings record kept in public fields, covering beam and cell counts, distances,
 * velocity range, measurement timing, coordinate system and two instrument flags.
 */
using Calsatra.Core.Data.Models;

namespace Calsatra.SeaConfig.ViewControls
{
    public class OnlineDataSettings
    {
        public int NBeams;
        public int NCells;
        public float CellSize;
        public float BlankingDistance;
        public float VelocityRange;
        public int MeasurementInterval;        
        public int NSamplesPerMeasurement;
        /// <summary>
        /// The only field with a default of its own; all the others start at their type's default.
        /// </summary>
        public int NSamplesPerSecond = 1;
        public CoordinateSystem CoordinateSystem;
        public bool EchoSounder;
        public bool Altimeter;
    }
}
