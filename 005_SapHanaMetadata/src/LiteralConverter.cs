using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// Turns literals into typed values and values into text for the expression engine: @if reads a
	/// timestamp, B reads a literal for a type code (17 time, 5 date, others timestamp), iT a uuid
	/// and dH formats any value.
	/// </summary>
	internal class LiteralConverter
	{
		public DateTimeValue @if(string text)
		{
			return text == null ? null : new DateTimeValue(DateTimeValue.Parse(text).vo());
		}

		public object B(string text, int typeCode, int flags)
		{
			if (text == null) return null;
			DateTimeValue value = DateTimeValue.Parse(text);
			if (typeCode == 17)
				return TimeValue.A(value.vU(), value.vq(), value.vY(), value.vM());
			if (typeCode == 5 && value.vw() != DateTimeValue.TimeKind)
				return new DateTimeValue(value.A(), value.F(), value.D());
			return value;
		}

		public Guid iT(string text)
		{
			return Guid.Parse(text.Trim());
		}

		public string dH(object value)
		{
			if (value == null) return null;
			if (value is byte[]) return Convert.ToHexString((byte[])value);
			if (value is bool) return (bool)value ? "true" : "false";
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
