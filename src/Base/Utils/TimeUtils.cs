using System;

namespace Base.Utils
{
	public static class TimeUtils
	{
		/// <summary>
		/// Milliseconds since the Unix epoch (1970-01-01 UTC), as web analytics expect event times.
		/// </summary>
		public static long ToUnixTime(DateTime time)
		{
			return (long)(time.ToUniversalTime() - DateTime.UnixEpoch).TotalMilliseconds;
		}
	}
}
