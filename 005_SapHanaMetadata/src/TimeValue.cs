namespace SapHana.Metadata
{
	/// <summary>
	/// A time of day without a date: hours, minutes, seconds and nanoseconds, as ValueBase builds it
	/// from a DateTimeValue (vU, vq, vY, vM). aal orders two times; Zr, ZN and Zd read the parts.
	/// </summary>
	internal sealed class TimeValue
	{
		private readonly int hours, minutes, seconds, nanos;

		private TimeValue(int hours, int minutes, int seconds, int nanos)
		{
			this.hours = hours;
			this.minutes = minutes;
			this.seconds = seconds;
			this.nanos = nanos;
		}

		public static TimeValue A(int hours, int minutes, int seconds, int nanos)
		{
			return new TimeValue(hours, minutes, seconds, nanos);
		}

		public long Zr() { return this.hours; }
		public long ZN() { return this.minutes; }
		public long Zd() { return this.seconds; }

		private long TotalNanos()
		{
			return ((this.hours * 60L + this.minutes) * 60L + this.seconds) * 1000000000L + this.nanos;
		}

		public int aal(TimeValue other)
		{
			return this.TotalNanos().CompareTo(other.TotalNanos());
		}

		public override bool Equals(object other)
		{
			return other is TimeValue && ((TimeValue)other).TotalNanos() == this.TotalNanos();
		}

		public override int GetHashCode()
		{
			return this.TotalNanos().GetHashCode();
		}

		public override string ToString()
		{
			string text = this.hours.ToString("00") + ":" + this.minutes.ToString("00") + ":" + this.seconds.ToString("00");
			return this.nanos == 0 ? text : text + "." + this.nanos.ToString("000000000").TrimEnd('0');
		}
	}
}
