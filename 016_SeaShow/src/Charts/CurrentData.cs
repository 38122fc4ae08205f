using System;

namespace Calsatra.SeaShow.GUI.Charts
{
    /// <summary>
    /// Type of current data.
    /// </summary>
    public enum CurrentData
    {
        /// <summary>
        /// Avg. Speed of currents for all bins.
        /// </summary>
        Speed,

        /// <summary>
        /// Avg. Direction of currents for all bins.
        /// </summary>
        Direction,

        /// <summary>
        /// Avg. North Velocity for all bins.
        /// </summary>
        VelocityNorth,

        /// <summary>
        /// Avg. East Velocity for all bins.
        /// </summary>
        VelocityEast,

        /// <summary>
        /// Avg. Up velocity for all bins.
        /// </summary>
        VelocityUp,

        /// <summary>
        /// Avg. Amplitude for all bins.
        /// </summary>
        Amplitude,

        /// <summary>
        /// Avg. Amplitude for beam 1
        /// </summary>
        Amplitude1,

        /// <summary>
        /// Avg. Amplitude for beam 2
        /// </summary>
        Amplitude2,

        /// <summary>
        /// Avg. Amplitude for beam 3
        /// </summary>
        Amplitude3,
    }
}
