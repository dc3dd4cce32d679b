// Stand-in for outside engine code (EvdeFen.Sql): a SQL syntax-tree node that holds what the
// project code gives it.
using System;
using System.Globalization;
using SapHana.Metadata;

namespace EvdeFen.Sql
{
	/// <summary>
	/// A literal: its kind and its text as written, or a typed value with its data type code.
	/// Data type codes follow the driver: 16 text, 3 boolean, 11/12 integers, 7 decimal, 8 double,
	/// 6 timestamp.
	/// </summary>
	internal class SqlValue
	{
		private readonly SqlValueType type;
		private readonly object value;
		private readonly int dataType;
		private readonly ResultDataType resultType;

		public SqlValue(SqlValueType type, string text)
		{
			this.type = type;
			this.value = type == SqlValueType.NULL ? null : text;
			this.dataType = DataTypeOf(type, text);
		}

		public SqlValue(int dataType, object value, SourceDataTimeFormats formats)
		{
			this.dataType = dataType;
			this.value = value;
			this.type = value == null ? SqlValueType.NULL
				: value is string ? SqlValueType.STRING
				: value is bool ? SqlValueType.BOOLEAN
				: value is DateTime || value is DateTimeValue || value is TimeValue ? SqlValueType.DATETIME
				: SqlValueType.NUMBER;
			this.resultType = Dimensions(dataType, value);
		}

		/// <summary>Text and decimal values carry their own size, precision and scale.</summary>
		private static ResultDataType Dimensions(int dataType, object value)
		{
			if (value is string)
				return new ResultDataType(dataType, ((string)value).Length, ((string)value).Length, 0);
			if (value is decimal)
			{
				decimal d = (decimal)value;
				int scale = (decimal.GetBits(d)[3] >> 16) & 0xFF;
				int digits = Math.Abs(d).ToString(CultureInfo.InvariantCulture).Replace(".", "").TrimStart('0').Length;
				int precision = Math.Max(Math.Max(digits, scale), 1);
				return new ResultDataType(dataType, precision, precision, scale);
			}
			return null;
		}

		private static int DataTypeOf(SqlValueType type, string text)
		{
			switch (type)
			{
				case SqlValueType.STRING: return 16;
				case SqlValueType.BOOLEAN: return 3;
				case SqlValueType.DATETIME: return 6;
				case SqlValueType.NUMBER:
					long l;
					if (long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out l))
						return l >= int.MinValue && l <= int.MaxValue ? 11 : 12;
					return text != null && text.IndexOfAny(new[] { 'e', 'E' }) >= 0 ? 8 : 7;
				default: return -99;
			}
		}

		public static SqlValue GetNullValueInstance()
		{
			return new SqlValue(SqlValueType.NULL, null);
		}

		public static SqlValue GetTrueValueInstance()
		{
			return new SqlValue(SqlValueType.BOOLEAN, "TRUE");
		}

		public SqlValueType GetValueType() { return this.type; }
		public int GetDataType() { return this.dataType; }
		public object GetOriginalValue() { return this.value; }

		/// <summary>Null when the literal does not fix its dimensions (see Dimensions).</summary>
		public ResultDataType GetResultDataType() { return this.resultType; }

		public string GetValueAsString()
		{
			return this.value == null ? null : Convert.ToString(this.value, CultureInfo.InvariantCulture);
		}

		/// <summary>The value as text, or defaultValue for NULL.</summary>
		public string GetValueAsString(string defaultValue)
		{
			return this.GetValueAsString() ?? defaultValue;
		}

		public bool GetValueAsBool()
		{
			if (this.value is bool) return (bool)this.value;
			return BooleanParser.Parse(this.GetValueAsString()) == 1;
		}

		/// <summary>The value as a boolean, or defaultValue for NULL.</summary>
		public bool GetValueAsBool(bool defaultValue)
		{
			return this.value == null ? defaultValue : this.GetValueAsBool();
		}
	}
}
