/*
 * Pairs two integers, Time and Events. Both are fixed at construction, because the setters are
 * private.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    public class SlottableItem
    {
        public int Time { get; private set; }
        public int Events { get; private set; }

        public SlottableItem(int time, int events)
        {
            Time = time;
            Events = events;
        }
    }
}
