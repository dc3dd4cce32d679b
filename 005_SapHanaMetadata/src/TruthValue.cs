namespace SapHana.Metadata
{
	/// <summary>
	/// The three truth values of a condition: O is true, u is false and f is unknown (SQL NULL).
	/// P and K combine two operands with AND and OR under three-valued logic.
	/// </summary>
	internal sealed class TruthValue : ConstantValue
	{
		public static TruthValue O = new TruthValue(true, "TRUE");
		public static TruthValue u = new TruthValue(false, "FALSE");
		public static TruthValue f = new TruthValue(null, "UNKNOWN");

		private TruthValue(object value, string label) : base(value, label)
		{
		}

		private static bool? Truth(IValue value)
		{
			if (value == null || value.IsNull()) return null;
			object v = value.GetValue();
			if (v is bool) return (bool)v;
			return System.Convert.ToBoolean(v, System.Globalization.CultureInfo.InvariantCulture);
		}

		/// <summary>AND: false wins over unknown, unknown wins over true.</summary>
		public static TruthValue P(IValue left, IValue right)
		{
			bool? a = Truth(left), b = Truth(right);
			if (a == false || b == false) return u;
			if (a == null || b == null) return f;
			return O;
		}

		/// <summary>OR: true wins over unknown, unknown wins over false.</summary>
		public static TruthValue K(IValue left, IValue right)
		{
			bool? a = Truth(left), b = Truth(right);
			if (a == true || b == true) return O;
			if (a == null || b == null) return f;
			return u;
		}
	}
}
