using System;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>The formats DataConversionService.RunExport writes; any combination.</summary>
    [Flags]
    public enum ExportFormat
    {
        /// <summary>
        /// Each value is a separate bit, so formats combine with |. For example, Matlab | Csv is 5.
        /// </summary>
        Matlab = 1,
        Pd0 = 2,
        Csv = 4
    }
}
