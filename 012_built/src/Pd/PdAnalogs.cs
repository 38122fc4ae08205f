/*
 * Byte flag mask for the two analog inputs; 0x03 selects both.
 */
using System;

namespace Calsatra.DataModels.Pd {
    [Flags]
    public enum PdAnalogs : byte {
        Analog1 = 0x01,
        Analog2 = 0x02,
    }
}
