/*
 * Converts raw driver values to a requested kind using invariant culture. Each getter returns its
 * default for null, passes through a value already of the target kind, parses text and converts
 * other numbers. GetValueAsObject picks a getter by the driver's type code and also rounds
 * decimals to a scale.
 */
using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// Invariant-culture conversions between the value kinds of the driver. A null value gives the
	/// default; text is parsed, numbers are converted, dates are read from DateTime or text. Type
	/// codes: 16 text, 3 boolean, 2 byte, 10 short, 11 int, 12 long, 15 float, 8 double, 7/21
	/// decimal, 5/6/17 date, timestamp and time, 9 uuid, 1 binary.
	/// </summary>
	internal class DefaultNumberConverter : IValueConverter
	{
		public DefaultNumberConverter()
		{
		}

		/// <summary>
		/// The mode is not kept, so conversions behave the same under any mode.
		/// </summary>
		public DefaultNumberConverter(ResultSetMode mode)
		{
		}

		public string GetValueAsString(object value, string defaultValue)
		{
			if (value == null) return defaultValue;
			if (value is string) return (string)value;
			if (value is bool) return (bool)value ? "true" : "false";
			// Binary becomes uppercase hex with no separators; for example, bytes 0x0A 0xFF give
			// "0AFF".
			if (value is byte[]) return Convert.ToHexString((byte[])value);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		public bool GetValueAsBoolean(object value, bool defaultValue)
		{
			if (value == null) return defaultValue;
			if (value is bool) return (bool)value;
			if (value is string)
			{
				int parsed = BooleanParser.Parse((string)value);
				// A negative parser result marks unrecognized text, which throws here rather than
				// falling back to the default.
				if (parsed < 0) throw new FormatException("Not a boolean value: '" + value + "'.");
				return parsed == 1;
			}
			// Any other value counts as a number, and nonzero is true, so 0.5 gives true.
			return Convert.ToDouble(value, CultureInfo.InvariantCulture) != 0d;
		}

		/// <summary>
		/// Text is parsed as a decimal with exponents allowed ("1e3" gives 1000), and booleans
		/// become 1 or 0, so the integer getters accept both. Out-of-range results throw
		/// OverflowException, e.g. "300" as a byte, and fractions round half to even ("2.5" gives 2
		/// as an int).
		/// </summary>
		private static object Number(object value)
		{
			if (value is string) return decimal.Parse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
			if (value is bool) return (bool)value ? 1 : 0;
			return value;
		}

		public byte GetValueAsByte(object value, byte defaultValue)
		{
			return value == null ? defaultValue : Convert.ToByte(Number(value), CultureInfo.InvariantCulture);
		}

		public int GetValueAsInt(object value, int defaultValue)
		{
			return value == null ? defaultValue : Convert.ToInt32(Number(value), CultureInfo.InvariantCulture);
		}

		public long GetValueAsLong(object value, long defaultValue)
		{
			return value == null ? defaultValue : Convert.ToInt64(Number(value), CultureInfo.InvariantCulture);
		}

		public float GetValueAsFloat(object value, float defaultValue)
		{
			if (value == null) return defaultValue;
			// Text is parsed straight to float, not through Number, so it is not bound by the
			// decimal range: "1e30" works here, while decimal.Parse would overflow.
			// GetValueAsDouble does the same.
			if (value is string) return float.Parse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
			return Convert.ToSingle(Number(value), CultureInfo.InvariantCulture);
		}

		public double GetValueAsDouble(object value, double defaultValue)
		{
			if (value == null) return defaultValue;
			if (value is string) return double.Parse(((string)value).Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
			return Convert.ToDouble(Number(value), CultureInfo.InvariantCulture);
		}

		public decimal GetValueAsDecimal(object value, decimal defaultValue)
		{
			if (value == null) return defaultValue;
			if (value is DecimalValue) return decimal.Parse(((DecimalValue)value).ToString(), NumberStyles.Float, CultureInfo.InvariantCulture);
			return Convert.ToDecimal(Number(value), CultureInfo.InvariantCulture);
		}

		public DateTimeValue GetValueAsRSBDateTime(object value, DateTimeValue defaultValue)
		{
			if (value == null) return defaultValue;
			if (value is DateTimeValue) return (DateTimeValue)value;
			if (value is DateTime) return new DateTimeValue((DateTime)value);
			if (value is TimeValue)
			{
				TimeValue time = (TimeValue)value;
				// A time value fills only the last three fields, from Zr, ZN and Zd in that order.
				// The first three stay zero.
				return new DateTimeValue(0, 0, 0, (int)time.Zr(), (int)time.ZN(), (int)time.Zd());
			}
			return DateTimeValue.Parse(Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		/// <summary>A decimal is rounded to the scale when one is given (scale >= 0).</summary>
		public object GetValueAsObject(object value, int dataType, int scale, object defaultValue)
		{
			if (value == null) return defaultValue;
			switch (dataType)
			{
				case 16: return this.GetValueAsString(value, null);
				case 3: return this.GetValueAsBoolean(value, false);
				case 2: return this.GetValueAsByte(value, 0);
				case 10: return (short)this.GetValueAsInt(value, 0);
				case 11: return this.GetValueAsInt(value, 0);
				case 12: return this.GetValueAsLong(value, 0L);
				case 15: return this.GetValueAsFloat(value, 0f);
				case 8: return this.GetValueAsDouble(value, 0d);
				case 7:
				case 21:
					decimal d = this.GetValueAsDecimal(value, 0m);
					// Math.Round on a decimal accepts scales 0 to 28 only, so a negative or larger
					// scale returns the value unrounded. With scale 2, 2.345 gives 2.35 and -2.345
					// gives -2.35.
					return scale >= 0 && scale <= 28 ? Math.Round(d, scale, MidpointRounding.AwayFromZero) : d;
				case 5:
				case 6:
				case 17: return this.GetValueAsRSBDateTime(value, null);
				// A Guid passes through, and any other value is parsed from its text.
				case 9: return value is Guid ? value : Guid.Parse(this.GetValueAsString(value, null));
				default: return value;
			}
		}
	}
}
