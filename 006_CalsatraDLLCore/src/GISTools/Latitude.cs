/*
 * Stores a latitude as one signed decimal-degree value, negative meaning south. Constructors take
 * degrees, degrees and minutes, or degrees, minutes and seconds, optionally with a direction that
 * negates the sum for S. Minutes, Seconds and Direction are derived back from that value through
 * GISHelper, and conversion to double checks the -90..90 range first.
 */
using System;

namespace Calsatra.Core.GISTools
{
    public class Latitude
    {
        private readonly double degrees;

        /// <summary>
        /// Leaves degrees at 0, so the latitude sits on the equator and reports direction N.
        /// </summary>
        public Latitude()
        {
        }

        public Latitude(double deg)
        {
            this.degrees = deg;
        }

        public Latitude(int deg, double minutes)
        {
            // Minutes are always added, so (-48, 30) gives -47.5; use a direction overload for
            // southern values.
            this.degrees = deg + minutes / 60.0;
        }

        public Latitude(int deg, int minutes, double seconds)
        {
            // For example (48, 30, 36) gives 48 + 0.5 + 0.01 = 48.51.
            this.degrees = deg + minutes / 60.0 + seconds / 3600.0;
        }

        public Latitude(LatitudeDirection dir, double deg)
        {
            this.degrees = deg;
            if (dir == LatitudeDirection.S)
                this.degrees = -this.degrees;
        }

        public Latitude(LatitudeDirection dir, int deg, double minutes)
        {
            this.degrees = deg + minutes / 60.0;
            if (dir == LatitudeDirection.S)
                this.degrees = -this.degrees;
        }

        public Latitude(LatitudeDirection dir, int deg, int minutes, double seconds)
        {
            this.degrees = deg + minutes / 60.0 + seconds / 3600.0;
            if (dir == LatitudeDirection.S)
                this.degrees = -this.degrees;
        }

        public double Degrees => degrees;

        public double Minutes => GISHelper.Minutes(Degrees);

        public double Seconds => GISHelper.Seconds(Degrees);

        public LatitudeDirection Direction => (Degrees < 0) ? LatitudeDirection.S : LatitudeDirection.N;

        public bool IsInRange()
        {
            if ((-90.0 <= degrees) && (degrees <= 90.0))
                return true;
            return false;
        }

        public static implicit operator double(Latitude d)
        {
            // Throws instead of returning an out-of-range value, so a plain assignment to double
            // can fail.
            if (!d.IsInRange())
                throw new ArgumentOutOfRangeException();

            return d.degrees;
        }
    }
}
