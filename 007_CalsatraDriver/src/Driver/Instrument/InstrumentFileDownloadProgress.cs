/*
 * Holds a download's total size and current position; Percent is Current over Size times 100, so
 * 250 of 1000 gives 25.0.
 */
namespace Calsatra.Driver.Driver.Instrument
{
    public class InstrumentFileDownloadProgress
    {
        public InstrumentFileDownloadProgress(int size, int currentPos)
        {
            Size = size;
            Current = currentPos;
        }

        public long Size { get; private set; }

        public long Current { get; private set; }

        public double Percent => 100.0 * Current / Size;
    }
}
