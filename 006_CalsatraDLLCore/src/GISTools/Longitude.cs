/*
 * Stores a longitude as one signed decimal-degree value, negative meaning west. Constructors take
 * degrees, degrees and minutes, or degrees, minutes and seconds, optionally with a direction that
 * negates the sum for W. Minutes, Seconds and Direction are derived back from that value through
 * GISHelper, and conversion to double checks the -180..180 range first.
 */
using System;

namespace Calsatra.Core.GISTools
{
    public class Longitude
    {
        private readonly double degrees;

        /// <summary>
        /// Leaves degrees at 0, so the longitude lies on the prime meridian and reports direction
        /// E.
        /// </summary>
        public Longitude()
        {
        }

        public Longitude(double degrees)
        {
            this.degrees = degrees;
        }

        public Longitude(int deg, double minutes)
        {
            // Minutes are always added, so (-8, 15) gives -7.75; use a direction overload for
            // western values.
            this.degrees = deg + minutes / 60.0;
        }

        public Longitude(int deg, int minutes, double seconds)
        {
            // For example (120, 15, 18) gives 120 + 0.25 + 0.005 = 120.255.
            this.degrees = deg + minutes / 60.0 + seconds / 3600.0;
        }

        public Longitude(LongitudeDirection dir, double deg)
        {
            this.degrees = deg;
            if (dir == LongitudeDirection.W)
                this.degrees = -this.degrees;
        }

        public Longitude(LongitudeDirection dir, int deg, double minutes)
        {
            this.degrees = deg + minutes / 60.0;
            if (dir == LongitudeDirection.W)
                this.degrees = -this.degrees;
        }

        public Longitude(LongitudeDirection dir, int deg, int minutes, double seconds)
        {
            this.degrees = deg + minutes / 60.0 + seconds / 3600.0;
            if (dir == LongitudeDirection.W)
                this.degrees = -this.degrees;
        }

        public double Degrees => degrees;

        public double Minutes => GISHelper.Minutes(Degrees);

        public double Seconds => GISHelper.Seconds(Degrees);

        public LongitudeDirection Direction => (Degrees < 0) ? LongitudeDirection.W : LongitudeDirection.E;

        public bool IsInRange()
        {
            if ((-180.0 <= degrees) && (degrees <= 180.0))
                return true;
            return false;
        }

        public static implicit operator double(Longitude d)
        {
            // Throws instead of returning an out-of-range value, so a plain assignment to double
            // can fail.
            if (!d.IsInRange())
                throw new ArgumentOutOfRangeException();

            return d.degrees;
        }
    }
}
