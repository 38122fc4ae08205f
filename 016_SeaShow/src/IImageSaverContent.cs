namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Interface for windows and tabs that need certain actions done before/after saving image.
    /// </summary>
    public interface IImageSaverContent
    {
        /// <summary>
        /// Is called before saving image.
        /// </summary>
        void PreProcess();

        /// <summary>
        /// Is called after image is saved.
        /// </summary>
        void PostProcess();
    }
}
