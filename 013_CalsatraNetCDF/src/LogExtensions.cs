using System;
using Common.Logging;

namespace Calsatra.NetCDF
{
    /// <summary>Logging helpers.</summary>
    internal static class LogExtensions
    {
        /// <summary>Logs a formatted debug message together with the exception that caused it.</summary>
        public static void DebugFormatEx(this ILog log, Exception exception, string format, params object[] args)
        {
            // This resolves to the overload that takes the exception after the format, so the
            // exception is attached to the entry rather than formatted into the text.
            log.DebugFormat(format, exception, args);
        }
    }
}
