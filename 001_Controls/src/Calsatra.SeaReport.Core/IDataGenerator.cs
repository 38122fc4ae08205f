namespace Calsatra.SeaReport.Core
{
    /// <summary>
    /// Produces the data shown from the dataset; run again when the QC flags change.
    /// </summary>
    public interface IDataGenerator
    {
        /// <summary>
        /// Called after each manual QC area is added or removed, once the flags are committed and
        /// the list is saved.
        /// </summary>
        void Rerun();
    }
}
