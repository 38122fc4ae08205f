using System;
using log4net;

namespace Calsatra.Common
{
    /// <summary>
    /// log4net helpers: a formatted message logged together with the exception that caused it.
    /// </summary>
    internal static class LogExtensions
    {
        /// <summary>
        /// Formats the message before logging, so args must fit the placeholders in format, or
        /// string.Format throws FormatException.
        /// </summary>
        public static void WarnFormatEx(this ILog log, Exception exception, string format, params object[] args)
        {
            log.Warn(string.Format(format, args), exception);
        }

        public static void ErrorFormatEx(this ILog log, Exception exception, string format, params object[] args)
        {
            log.Error(string.Format(format, args), exception);
        }
    }
}
