using System.Linq;

namespace Calsatra.SeaShow.GUI
{
    /// <summary>
    /// Source data types used in the application
    /// </summary>
    public enum SourceDataType
    {
        /// <summary>
        /// Pressure data
        /// </summary>
        Pressure,

        /// <summary>
        /// Temperature data
        /// </summary>
        Temperature,

        /// <summary>
        /// Tilt data
        /// </summary>
        Tilt,

        /// <summary>
        /// Battery data
        /// </summary>
        Battery,

        /// <summary>
        /// Current Direction data (es_hdg). Data from Profilers
        /// without the es_hdg will not have any current directions
        /// </summary>
        CurrentDirection,

        /// <summary>
        /// Current speed data (Speed). Will calculated if only velocity data
        /// is available.
        /// </summary>
        CurrentSpeed,

        /// <summary>
        /// Current wave direction (waves.pdr_dir). Only available on profilers that 
        /// calculates wave related data.
        /// </summary>
        WaveDirection,

        /// <summary>
        /// Current wave height (waves.hmax). Will calculate hmax if details data is present.
        /// </summary>
        WaveHeight,

        /// <summary>
        /// Current wave period (waves.pdr_seconds). Only available on profilers that
        /// calculates wave related data.
        /// </summary>
        WavePeriod,

        /// <summary>
        /// Current bottom track distance (bt_rdi.distance_avg). Only on profilers
        /// that has a bottomtrack transducer / 3-beam solution
        /// </summary>
        AstDistance 
    }
}
