using System;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// PD68 defined enumeration
    /// </summary>
    [Flags]
    public enum PdAnalogs : byte
    {
        /// <summary>
        /// Flag values, so 3 means both analog inputs.
        /// </summary>
        Analog1 = 1,
        Analog2 = 2
    }
}
