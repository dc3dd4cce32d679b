using System;

namespace SapHana.Metadata
{
	internal static class Clock
	{
		/// <summary>
		/// Milliseconds since 1970-01-01 UTC.
		/// </summary>
		public static long aSa()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
		}
	}
}
