namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Wave icon type
    /// </summary>
    public enum WaveIconType 
    { 
        /// <summary>
        /// No wave icon
        /// </summary>
        None, 
        /// <summary>
        /// Man icon
        /// </summary>
        Man, 
        /// <summary>
        /// Dog icon
        /// </summary>
        Dog 
    }
}
