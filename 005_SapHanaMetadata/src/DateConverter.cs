using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Converts between the entries' DateTime ticks (local time) and Unix milliseconds: m goes from
	/// ticks to milliseconds, y back.
	/// </summary>
	internal static class DateConverter
	{
		public static long m(long ticks) { return new DateTimeOffset(new DateTime(ticks, DateTimeKind.Local)).ToUnixTimeMilliseconds(); }
		public static long y(long milliseconds) { return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime.Ticks; }
	}
}
