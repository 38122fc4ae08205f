/*
 * A plain result object holding identifying fields and several bug flags; HasBug is an ordinary
 * setter and is not derived from the other flags.
 */
using System;

namespace Calsatra.SeaConfig.Core.Service
{
    public class BugCheckResult
    {
        public bool HasBug { get; set; }
        public Version FirmwareVersion { get; set; }
        public string InstrumentName { get; set; }
        public string SensorBoard { get; set; }
        public bool HasFWMagTempBug { get; set; }
        public bool HasZCellBug { get; set; }
        public bool HasFWBug { get; set; }
        public bool HasSWBug { get; set; }
    }
}
