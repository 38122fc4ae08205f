/*
 * Adds microseconds to a DateTime at ten ticks each and keeps its Kind; for example, 5 adds 50
 * ticks.
 */
using System;


namespace Calsatra.Core.Data.AD2CP.Serializer
{
	public static class Extensions
	{
		const long TicksuS = 10;
		public static DateTime AddMicroseconds(this DateTime datetime, int value)
		{
			return new DateTime(datetime.Ticks + (value * TicksuS), datetime.Kind);
		}
	}
}
