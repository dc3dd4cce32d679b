namespace SapHana.Metadata
{
	/// <summary>
	/// A plain value with a type code. The code -99 means "not given": the code is then derived
	/// from the stored value (the codes GetZeroValue maps back to a default of the same kind).
	/// </summary>
	internal class ScalarValue : ValueBase
	{
		public const int UnknownType = -99;
		private readonly int typeCode;

		public ScalarValue(object value) : this(value, UnknownType, false)
		{
		}

		public ScalarValue(object value, int typeCode, bool timeOnly) : base(value, timeOnly)
		{
			this.typeCode = typeCode;
		}

		public override int GetTypeCode()
		{
			return this.typeCode != UnknownType ? this.typeCode : TypeCodeOf(this.GetValue());
		}

		internal static int TypeCodeOf(object value)
		{
			if (value == null) return UnknownType;
			if (value is byte) return 2;
			if (value is short) return 10;
			if (value is int) return 11;
			if (value is long) return 12;
			if (value is float) return 15;
			if (value is double) return 8;
			if (value is decimal) return 7;
			if (value is string) return 16;
			if (value is bool) return 3;
			if (value is byte[]) return 1;
			if (value is TimeValue) return 17;
			if (value is System.Guid) return 9;
			if (value is DateTimeValue)
			{
				int kind = ((DateTimeValue)value).vw();
				return kind == DateTimeValue.DateKind ? 5 : kind == DateTimeValue.TimeKind ? 17 : 6;
			}
			return UnknownType;
		}

		public virtual void Assign(object value)
		{
			this.SetValue(value);
		}

		public virtual void AssignValue(object value)
		{
			this.Assign(value);
		}

		/// <summary>Stores a value the way Assign does; running totals override it to collect.</summary>
		public virtual void AddValue(object value)
		{
			this.Assign(value);
		}

		/// <summary>A value is empty when nothing is stored; collecting values override it.</summary>
		public virtual bool IsEmpty()
		{
			return this.IsNull();
		}
	}
}
