namespace Calsatra.Driver.AD2CP.Common
{
    /// <summary>
    /// Helper class to get the progress of the boot
    /// </summary>
    public class FileProgress
    {
        /// <summary>
        /// The total amount of packages to send when booting
        /// </summary>
        public long Total;

        /// <summary>
        /// The number of packets already sent.
        /// </summary>
        public long Current;

        /// <summary>
        /// Percent. Read Only.
        /// </summary>
        public double Percent
        {
            get
            {
                // Computed on every read from the public fields. For example, Current 25 of Total
                // 200 gives 12.5. A Total of zero gives NaN or infinity, not an exception.
                return (double)Current / (double)Total * 100;
            }
        }

        public FileProgress(long current, long total)
        {
            Current = current;
            Total = total;
        }
    }
}
