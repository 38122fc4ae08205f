/*
 * [Flags] for two inputs; both enabled gives Analog1 | Analog2 = 0x0003.
 */
using System;

namespace Calsatra.Core.Data.Models
{
    [Flags]
    public enum Analogs
    {
        Analog1 = 0x0001,
        Analog2 = 0x0002
    }
}
