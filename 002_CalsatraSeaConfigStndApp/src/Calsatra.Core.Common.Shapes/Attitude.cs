namespace Calsatra.Core.Common.Shapes
{
    /// <summary>
    /// Heading, pitch and roll of the instrument (degrees) when a sample was taken.
    /// </summary>
    public class Attitude
    {
        public Attitude(double heading, double pitch, double roll)
        {
            Heading = heading;
            Pitch = pitch;
            Roll = roll;
        }

        public double Heading { get; set; }
        public double Pitch { get; set; }
        public double Roll { get; set; }
    }
}
