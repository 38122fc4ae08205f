namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Interface used to notify view model that parent dataset wants to reload data.
    /// </summary>
    public interface IReloadable
    {
        /// <summary>
        /// Reload data.
        /// </summary>
        void Reload();
    }
}
