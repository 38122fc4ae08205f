namespace Calsatra.SeaShow.GUI.ViewModels
{
    /// <summary>
    /// Current data options.
    /// </summary>
    public enum CurrentDataOption
    {
        /// <summary>
        /// Average speed
        /// </summary>
        Speed,

        /// <summary>
        /// Average direction
        /// </summary>
        Direction,

        /// <summary>
        /// Average amplitude
        /// </summary>
        Amplitude,

        /// <summary>
        /// Average velocity north
        /// </summary>
        VelocityNorth,

        /// <summary>
        /// Average velocity east
        /// </summary>
        VelocityEast,

        /// <summary>
        /// Average velocity up
        /// </summary>
        VelocityUp,

        /// <summary>
        /// Amplitude of beam1
        /// </summary>
        Amplitude1,
        
        /// <summary>
        /// Amplitude of beam2
        /// </summary>
        Amplitude2,

        /// <summary>
        /// Amplitude of beam3
        /// </summary>
        Amplitude3
    }
}
