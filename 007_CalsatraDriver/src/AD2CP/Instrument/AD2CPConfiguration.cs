using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.SEC;
using System.Collections.Generic;

namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Configuration of the Instrument
    /// </summary>
    public class AD2CPConfiguration
    {

        /// <summary>
        /// Basicly an ID
        /// </summary>
        public BBPInfo BBPInfo { get; set; }
        /// <summary>
        /// SDCard Recorder state
        /// </summary>
        public RecorderState RecorderState { get; set; }
        /// <summary>
        /// Profile Mode and SEC 900Mhz configuration
        /// </summary>
        public SECConfiguration SECConfiguration { get; set; }
        /// <summary>
        /// Version information
        /// </summary>
        public BoardInfo BoardInfo { get; set; }
        /// <summary>
        /// License
        /// </summary>
        public List<LicenseItem> Licenses { get; set; }
    }
}
