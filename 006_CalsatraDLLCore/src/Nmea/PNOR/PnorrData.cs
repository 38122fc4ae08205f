/*
 * Plain field holder for a PNORR cell record, with the same layout as PNORC. It has a timestamp,
 * cell number, four velocities, speed, direction, four amplitudes, and four optional correlations
 * that stay null when empty.
 */
using System;

namespace Calsatra.Core.Nmea.PNOR
{
    public class PnorrData : NMEAData
    {
        public static string IdStr = "PNORR";

        /// <summary>
        /// The parser writes this unit as its own token and never reads it back, so it keeps "C".
        /// </summary>
        public string AmplitudeUnits = "C";

        public PnorrData() : base(IdStr)
        {
        }

        public DateTime UtcTime;
        public int CellNumber;

        public double Velocity1;
        public double Velocity2;
        public double Velocity3;
        public double Velocity4;

        public double Speed;
        public double Direction;

        public int Amplitude1;
        public int Amplitude2;
        public int Amplitude3;
        public int Amplitude4;

        public int? Correlation1;
        public int? Correlation2;
        public int? Correlation3;
        public int? Correlation4;
    }
}
