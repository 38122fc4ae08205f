/*
 * Pairs a Longitude with a Latitude, built from wrapper objects or raw decimal degrees, and
 * reports whether both lie inside their valid ranges.
 */
namespace Calsatra.Core.GISTools
{
    public class GISCoordinate
    {
        public Longitude Longitude { get; private set; }

        public Latitude Latitude { get; private set; }

        public GISCoordinate(Longitude longitude, Latitude latitude)
        {
            Longitude = longitude;
            Latitude = latitude;
        }

        public GISCoordinate(double longitude, double latitude)
        {
            Longitude = new Longitude(longitude);
            Latitude = new Latitude(latitude);
        }

        public bool IsInRange()
        {
            // True only when longitude is within -180..180 and latitude within -90..90, ends
            // included.
            return Longitude.IsInRange() && Latitude.IsInRange();
        }
    }
}
