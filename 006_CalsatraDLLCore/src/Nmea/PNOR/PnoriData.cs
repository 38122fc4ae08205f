/*
 * Plain field holder for a PNORI configuration record. It carries instrument type, head id, beam
 * and cell counts, blanking, cell size and coordinate system.
 */
namespace Calsatra.Core.Nmea.PNOR
{
    public class PnoriData : NMEAData
    {
        public static string IdStr = "PNORI";

        public PnoriData() : base(IdStr)
        {
        }

        public int InstrumentType;

        public string HeadId;

        public int NumberOfBeams;

        public int NumberOfCells;

        public double Blanking;

        public double CellSize;

        public int CoordinateSystem;
    }
}
