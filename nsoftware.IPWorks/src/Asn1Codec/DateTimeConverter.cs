using System;

namespace Asn1Codec
{
	/// <summary>
	/// Converts between the two times of the archive code: archive times are milliseconds since
	/// 1970-01-01 UTC (as files report them), entry times are local DateTime ticks.
	/// </summary>
	internal static class DateTimeConverter
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Local DateTime ticks to milliseconds since the epoch.
		/// </summary>
		public static long FromDateTimeTicks(long ticks)
		{
			DateTime local = new DateTime(ticks, DateTimeKind.Local);
			return (long) (local.ToUniversalTime() - Epoch).TotalMilliseconds;
		}

		/// <summary>
		/// Milliseconds since the epoch to local DateTime ticks.
		/// </summary>
		public static long ToDateTimeTicks(long millis)
		{
			return Epoch.AddMilliseconds(millis).ToLocalTime().Ticks;
		}
	}
}
