using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// Formats a time given in milliseconds since 1970 (UTC): u sets it, i writes it in a .NET
	/// style format where "xxx" stands for the milliseconds.
	/// </summary>
	internal sealed class DateFormatter2
	{
		private DateTime time = DateTime.UnixEpoch;

		public void u(long milliseconds)
		{
			time = DateTime.UnixEpoch.AddMilliseconds(milliseconds);
		}

		public void i(TextBuffer result, string format)
		{
			result.u(time.ToString((format ?? "").Replace("xxx", "fff"), CultureInfo.InvariantCulture));
		}
	}
}
