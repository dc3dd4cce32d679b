using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// A point in time (UTC) that can be moved, compared and formatted. The text constructor parses
	/// a value with a pattern; C and m format with a pattern; Format("") gives yyyyMMddHHmmss. B moves
	/// by seconds, WithOffset by milliseconds; Compare is negative when this is earlier than the
	/// other, v is positive when the other is later than this. Patterns may use the Java letters S
	/// (fraction) and a (AM/PM).
	/// </summary>
	internal class DateTimeFormatter
	{
		private readonly DateTime value;

		public DateTimeFormatter() : this(DateTime.UtcNow)
		{
		}

		public DateTimeFormatter(long unixMilliseconds) : this(DateTimeOffset.FromUnixTimeMilliseconds(unixMilliseconds).UtcDateTime)
		{
		}

		public DateTimeFormatter(string text, string pattern)
		{
			this.value = DateTime.ParseExact(text.Trim(), ToNetPattern(pattern), CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
		}

		private DateTimeFormatter(DateTime value)
		{
			this.value = value;
		}

		public static DateTimeFormatter Now() { return new DateTimeFormatter(); }
		public static DateTimeFormatter P() { return new DateTimeFormatter(); }

		public DateTimeFormatter B(int seconds) { return new DateTimeFormatter(this.value.AddSeconds(seconds)); }
		public DateTimeFormatter WithOffset(long milliseconds) { return new DateTimeFormatter(this.value.AddMilliseconds(milliseconds)); }
		public int Compare(DateTimeFormatter other) { return this.value.CompareTo(other.value); }
		public int v(DateTimeFormatter other) { return other.value.CompareTo(this.value); }

		public string Format(string pattern) { return this.C(string.IsNullOrEmpty(pattern) ? "yyyyMMddHHmmss" : pattern); }
		public string C(string pattern) { return this.value.ToString(ToNetPattern(pattern), CultureInfo.InvariantCulture); }
		public string m(string pattern) { return this.C(pattern); }

		private static string ToNetPattern(string pattern)
		{
			return (pattern ?? "").Replace('S', 'f').Replace("a", "tt");
		}
	}
}
