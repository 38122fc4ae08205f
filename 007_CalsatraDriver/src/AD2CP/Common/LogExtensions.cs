// Calsatra.Driver.AD2CP/Common/LogExtensions.cs

using System;
using global::Common.Logging;

namespace Calsatra.Driver.AD2CP.Common
{
	/// <summary>
	/// Logging helpers.
	/// </summary>
	public static class LogExtensions
	{
		/// <summary>
		/// Logs a formatted warning together with the exception that caused it.
		/// </summary>
		public static void WarnFormatEx(this ILog log, Exception exception, string format, params object[] args)
		{
			// This is the overload with the exception after the format, so args fill the
			// placeholders and the exception is logged alongside.
			log.WarnFormat(format, exception, args);
		}
	}
}
