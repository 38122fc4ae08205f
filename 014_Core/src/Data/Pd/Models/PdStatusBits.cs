using System;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Status Bit flags as per PD68 spec 7.14.1
    /// </summary>
    [Flags]
    public enum PdStatusBits
    {
        None = 0,
        OrientationDown = 0x0001,                   // Instrument was Down (otherwise Up)
        FineScaledProfileSpeed = 0x0002,            // 1-cm/s velocity scale (otherwise 0.1-cm/s)
        PitchOutOfRange = 0x0004,                     // Pitch angle out range of +/- 20 deg
        RollOutOfRange = 0x0008,                      // Roll angle out of range of +/- 20 deg
        /// <summary>
        /// These two masks are multi-bit fields, not single flags. Status 0x90 gives wakeup (0x90
        /// &amp; 0x30) &gt;&gt; 4 = 1 and power level (0x90 &amp; 0xC0) &gt;&gt; 6 = 2.
        /// </summary>
        WakeupMask = 0x0030,                          // See PD68 spec
        PowerLevelMask = 0x00C0                     // See PD68 spec
    }
}
