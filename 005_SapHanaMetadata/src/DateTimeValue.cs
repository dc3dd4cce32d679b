using System;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A date, time or timestamp read from the server, a literal or the clock. Fields may be zero
	/// (a time-only value has year, month and day 0), so the parts are kept as given and the
	/// DateTime form (vo) is built from them. Member roles are read off the callers: G ticks,
	/// A/F/D year, month, day, vU/vq/vY/vM hour, minute, second, nanoseconds, vw the kind, vA
	/// seconds since 1970, aaS formatting with Java-style or .NET patterns.
	/// </summary>
	internal sealed class DateTimeValue : IComparable
	{
		public const int TimestampKind = 0;
		public const int DateKind = 1;
		public const int TimeKind = 2;
		public const int YearField = 1;

		private int year, month, day, hour, minute, second, nanos;
		private readonly int kind;
		private readonly DateTimeKind zone;

		public DateTimeValue(DateTime value) : this(value, TimestampKind)
		{
		}

		private DateTimeValue(DateTime value, int kind)
		{
			this.year = value.Year;
			this.month = value.Month;
			this.day = value.Day;
			this.hour = value.Hour;
			this.minute = value.Minute;
			this.second = value.Second;
			this.nanos = (int)(value.Ticks % TimeSpan.TicksPerSecond) * 100;
			this.kind = kind;
			this.zone = value.Kind;
		}

		/// <summary>From a tick count; the flags mark a date-only or a time-only value.</summary>
		public DateTimeValue(long ticks, bool dateOnly, bool timeOnly)
			: this(new DateTime(ticks), dateOnly ? DateKind : timeOnly ? TimeKind : TimestampKind)
		{
		}

		public DateTimeValue(int year, int month, int day) : this(year, month, day, 0, 0, 0, 0, DateKind)
		{
		}

		public DateTimeValue(int year, int month, int day, int hour, int minute, int second)
			: this(year, month, day, hour, minute, second, 0, year == 0 && month == 0 && day == 0 ? TimeKind : TimestampKind)
		{
		}

		public DateTimeValue(int year, int month, int day, int hour, int minute, int second, int nanos)
			: this(year, month, day, hour, minute, second, nanos, TimestampKind)
		{
		}

		private DateTimeValue(int year, int month, int day, int hour, int minute, int second, int nanos, int kind)
		{
			this.year = year;
			this.month = month;
			this.day = day;
			this.hour = hour;
			this.minute = minute;
			this.second = second;
			this.nanos = nanos;
			this.kind = kind;
			this.zone = DateTimeKind.Unspecified;
		}

		public static DateTimeValue v()
		{
			return new DateTimeValue(DateTime.Now);
		}

		public static DateTimeValue J()
		{
			return new DateTimeValue(DateTime.UtcNow);
		}

		public static int YearPart()
		{
			return YearField;
		}

		public int vw() { return this.kind; }
		public int A() { return this.year; }
		public int F() { return this.month; }
		public int D() { return this.day; }
		public int vU() { return this.hour; }
		public int vq() { return this.minute; }
		public int vY() { return this.second; }
		public int vM() { return this.nanos; }

		/// <summary>Moves the value by a number of days.</summary>
		public void D(int days)
		{
			DateTime moved = this.vo().AddDays(days);
			this.year = moved.Year;
			this.month = moved.Month;
			this.day = moved.Day;
		}

		public DateTime vo()
		{
			DateTime date = this.year == 0 && this.month == 0 && this.day == 0
				? DateTime.MinValue
				: new DateTime(this.year, this.month, this.day);
			return DateTime.SpecifyKind(date.Add(new TimeSpan(this.hour, this.minute, this.second)).AddTicks(this.nanos / 100), this.zone);
		}

		public long G()
		{
			return this.vo().Ticks;
		}

		/// <summary>Seconds since 1970-01-01 UTC; an unspecified zone counts as local time.</summary>
		public long vA()
		{
			DateTime value = this.vo();
			DateTime utc = value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime();
			return (utc.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerSecond;
		}

		/// <summary>A copy as a full timestamp, keeping the clock and zone of this value.</summary>
		public DateTimeValue Zk()
		{
			return new DateTimeValue(this.vo(), TimestampKind);
		}

		/// <summary>A single-letter .NET standard format, or a Java-style date pattern.</summary>
		public string aaS(string format)
		{
			DateTime value = this.vo();
			if (format != null && format.Length == 1)
				return value.ToString(format, CultureInfo.InvariantCulture);
			return value.ToString(ToNetPattern(format, value), CultureInfo.InvariantCulture);
		}

		private static string ZoneText(DateTime value, bool colon)
		{
			if (value.Kind == DateTimeKind.Utc) return colon ? "Z" : "+0000";
			TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(value);
			string sign = offset < TimeSpan.Zero ? "-" : "+";
			offset = offset.Duration();
			return sign + offset.Hours.ToString("00") + (colon ? ":" : "") + offset.Minutes.ToString("00");
		}

		/// <summary>
		/// Java letters mapped to .NET: E day name, S fraction, a am/pm; Z, X and z become the
		/// literal zone of the value. Quoted text stays quoted.
		/// </summary>
		private static string ToNetPattern(string pattern, DateTime value)
		{
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				int run = 1;
				while (i + run < pattern.Length && pattern[i + run] == c) run++;
				if (c == '\'')
				{
					int end = pattern.IndexOf('\'', i + 1);
					if (end < 0) end = pattern.Length - 1;
					result.Append(pattern, i, end - i + 1);
					i = end;
					continue;
				}
				switch (c)
				{
					case 'E': result.Append(run >= 4 ? "dddd" : "ddd"); break;
					case 'S': result.Append('f', Math.Min(run, 7)); break;
					case 'a': result.Append("tt"); break;
					case 'Z': result.Append('\'').Append(ZoneText(value, false)).Append('\''); break;
					case 'X': result.Append('\'').Append(ZoneText(value, true)).Append('\''); break;
					case 'z': result.Append('\'').Append(value.Kind == DateTimeKind.Utc ? "GMT" : ZoneText(value, true)).Append('\''); break;
					case 'y': case 'M': case 'd': case 'H': case 'h': case 'm': case 's': case 'f':
						result.Append(c, run); break;
					default:
						if (char.IsLetter(c)) result.Append('\'').Append(c, run).Append('\'');
						else if (c == '%' || c == '\\' || c == '"') result.Append('\\').Append(c);
						else result.Append(c, run);
						break;
				}
				i += run - 1;
			}
			return result.ToString();
		}

		/// <summary>Parses an ISO 8601 text such as 2024-05-01T10:00:00.000Z, kept in UTC.</summary>
		public static DateTimeValue K(string text)
		{
			return new DateTimeValue(DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
		}

		/// <summary>
		/// Parses text with a Java-style pattern. A trailing zone name (z) is read as GMT/UTC, the
		/// only zone HTTP dates use.
		/// </summary>
		public static DateTimeValue L(string text, string pattern)
		{
			string body = text.Trim();
			string format = pattern;
			DateTimeStyles styles = DateTimeStyles.AllowWhiteSpaces;
			int zone = format.IndexOf('z');
			if (zone >= 0)
			{
				format = format.Substring(0, zone).TrimEnd();
				int space = body.LastIndexOf(' ');
				if (space > 0) body = body.Substring(0, space);
				styles |= DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal;
			}
			DateTime value = DateTime.ParseExact(body, ToNetPattern(format, DateTime.UtcNow), CultureInfo.InvariantCulture, styles);
			return new DateTimeValue(value);
		}

		/// <summary>
		/// Parses a date (yyyy-MM-dd), time (HH:mm:ss[.f]) or timestamp literal; the kind follows
		/// the form of the text.
		/// </summary>
		public static DateTimeValue Parse(string text)
		{
			string s = text.Trim();
			DateTime value;
			if (DateTime.TryParseExact(s, new[] { "yyyy-MM-dd", "yyyy/MM/dd", "yyyyMMdd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
				return new DateTimeValue(value, DateKind);
			if (DateTime.TryParseExact(s, new[] { "HH:mm:ss", "HH:mm", "HH:mm:ss.FFFFFFF" }, CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out value))
				return new DateTimeValue(0, 0, 0, value.Hour, value.Minute, value.Second, (int)(value.Ticks % TimeSpan.TicksPerSecond) * 100, TimeKind);
			return new DateTimeValue(DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces), TimestampKind);
		}

		public int CompareTo(object other)
		{
			return this.G().CompareTo(((DateTimeValue)other).G());
		}

		public override bool Equals(object other)
		{
			return other is DateTimeValue && ((DateTimeValue)other).G() == this.G();
		}

		public override int GetHashCode()
		{
			return this.G().GetHashCode();
		}

		public override string ToString()
		{
			if (this.kind == DateKind) return this.aaS("yyyy-MM-dd");
			if (this.kind == TimeKind) return this.aaS("HH:mm:ss");
			return this.aaS("yyyy-MM-dd HH:mm:ss.fffffff").TrimEnd('0').TrimEnd('.');
		}
	}
}
