/*
 * Event argument for download progress; Percent divides current by total before scaling, so 512 of
 * 2048 bytes reports 25.0.
 */
namespace Calsatra.Driver.Driver.Instrument
{
    public class Prog : System.EventArgs
    {
        public long TotalDownloadSize { get; private set; }

        public long CurrentlDownloaded { get; private set; }

        public double Percent => ((double)CurrentlDownloaded / TotalDownloadSize) * 100;

        public Prog(long total, long current)
        {
            TotalDownloadSize = total;
            CurrentlDownloaded = current;
        }
    }
}
