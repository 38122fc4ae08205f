using System;

namespace Calsatra.Core.Data.Models
{
    /// <summary>
    /// Struct InstrumentStatus.
    /// </summary>
    public struct InstrumentStatus
    {
        /// <summary>
        /// Gets or sets the state of the wakeup.
        /// </summary>
        /// <value>The state of the wakeup.</value>
        public WakeupStatusType WakeupStatus { get; set; }

        /// <summary>
        /// Gets or sets the state of the previous wakeup.
        /// </summary>
        /// <value>The state of the previous wakeup.</value>
        public WakeupStatusType PrevWakeupStatus { get; set; }

        /// <summary>
        /// Gets or sets the orientation.
        /// </summary>
        /// <value>The orientation.</value>
        public Orientation Orientation { get; set; }

        /// <summary>
        /// Gets or sets the automatic orientation.
        /// </summary>
        /// <value>The automatic orientation.</value>
        public AutoOrientation AutoOrientation { get; set; }

        /// <summary>
        /// Gets or sets the active configuration.
        /// </summary>
        /// <value>The active configuration.</value>
        public int ActiveConfiguration { get; set; }

        /// <summary>
        /// Gets or sets the index of the echo sounder.
        /// </summary>
        /// <value>The index of the echo sounder.</value>
        public int EchoSounderIndex { get; set; }

        /// <summary>
        /// Gets or sets the index of the echo sounder freq.
        /// </summary>
        /// <value>The index of the echo sounder freq.</value>
        public int EchoSounderFreqBin { get; set; }

        /// <summary>
        /// Gets or sets the averaged data.
        /// </summary>
        /// <value>The averaged data.</value>
        public int AveragedData { get; set; }

        /// <summary>
        /// Gets or sets the last meas low voltage skip.
        /// </summary>
        /// <value>The last meas low voltage skip.</value>
        public int LastMeasLowVoltageSkip { get; set; }

        /// <summary>
        /// Gets or sets the in air.
        /// </summary>
        /// <value>The in air.</value>
        public int InAir { get; set; }

        /// <summary>
        /// Gets or sets the underlying status.
        /// </summary>
        /// <value>The underlying status.</value>
        public UInt32 UnderlyingStatus { get; set; }

        /// <summary>
        /// Gets or sets the underlying status0.
        /// </summary>
        /// <value>The underlying status0.</value>
        public UInt16 UnderlyingStatus0 { get; set; }
    }

    /// <summary>
    /// A reduced status for processed wave data that holds only the active configuration and the
    /// status word. Being a struct, it is copied on every assignment and call. Its default value
    /// has both members at zero, so a status of zero cannot be told apart from one that was never
    /// set.
    /// </summary>
    public struct ProcessedWaveStatus
    {
        public int ActiveConfiguration { get; set; }
        /// <summary>
        /// The 32-bit status word is held undecoded. Unlike InstrumentStatus, which exposes decoded
        /// fields next to its UnderlyingStatus, this struct has no separate fields for the
        /// individual bits.
        /// </summary>
        public UInt32 UnderlyingStatus { get; set; }
    }
}
