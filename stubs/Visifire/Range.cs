// Stand-in for Visifire.Charts.Range<T> (Visifire chart library, not served): a settable Min/Max pair.
namespace Visifire.Charts
{
    /// <summary>Range of an axis.</summary>
    public class Range<T>
    {
        public T Min { get; set; }

        public T Max { get; set; }
    }
}
