using System;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Struct DvlStatus.
    /// </summary>
    public struct DvlStatus
    {
        /// <summary>
        /// Gets or sets the state of the wakeup.
        /// </summary>
        /// <value>The state of the wakeup.</value>
        public WakeupStatusType WakeupStatus { get; set; }

        /// <summary>
        /// Gets or sets the valid.
        /// </summary>
        /// <value>The valid.</value>
        public DvlValidTypes Valid { get; set; }

        /// <summary>
        /// Gets or sets the underlying status.
        /// </summary>
        /// <value>The underlying status.</value>
        public UInt32 UnderlyingStatus { get; set; }


    }
}
