/*
 * Holds heading, pitch and roll from a PTNTHPR attitude sentence, each paired with its own Status
 * value. The identifier PTNTHPR comes from the static IdStr passed to the base constructor.
 */
namespace Calsatra.Core.Nmea.PTNT
{
    public class PtnthprData : NMEAData
    {
        public PtnthprData() : base(IdStr)
        {
        }

        public static string IdStr = "PTNTHPR";

        public double Heading
        {
            get;
            set;
        }

        public double Pitch
        {
            get;
            set;
        }

        public double Roll
        {
            get;
            set;
        }

        public Status HeadingStatus
        {
            get;
            set;
        }

        public Status PitchStatus
        {
            get;
            set;
        }

        public Status RollStatus
        {
            get;
            set;
        }
    }
}
