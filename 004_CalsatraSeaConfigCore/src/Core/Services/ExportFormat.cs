using System;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>The formats DataConversionService.RunExport writes; any combination.</summary>
    [Flags]
    public enum ExportFormat
    {
        Matlab = 1,
        Pd0 = 2,
        Csv = 4,

        /// <summary>The conversion window's names for Matlab and Pd0.</summary>
        MatLab = Matlab,
        Teledyne = Pd0
    }
}
