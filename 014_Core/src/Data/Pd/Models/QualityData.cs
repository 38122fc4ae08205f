/*
 * Holds unsigned quality-control values per beam and cell, per cell, and one overall value.
 */
namespace Calsatra.Core.Data.Pd.Models
{
    public class QualityData
    {
        public QualityData(int beams, int cells)
        {
            BeamQC = new uint[beams, cells];
            CellQC = new uint[cells];
        }
        public uint[,] BeamQC { get; set; }
        public uint[] CellQC { get; set; }
        public uint QC { get; set; }
    }
}
