namespace SapHana.Metadata
{
	/// <summary>
	/// Names of the aggregate and window functions, used as keys by AggregateColumn and
	/// FormulaColumn. The real names are hidden by the code's own string obfuscation and are not
	/// restored here: each key is a distinct placeholder that no SQL function name can equal.
	/// </summary>
	internal static class su
	{
		public static readonly string M = "su.M";
		public static readonly string E = "su.E";
		public static readonly string h = "su.h";
		public static readonly string x = "su.x";
		public static readonly string O = "su.O";
		public static readonly string u = "su.u";
		public static readonly string B = "su.B";
		public static readonly string L = "su.L";
		public static readonly string K = "su.K";
		public static readonly string y = "su.y";
		public static readonly string d = "su.d";
		public static readonly string A = "su.A";
		public static readonly string g = "su.g";
		public static readonly string C = "su.C";
		public static readonly string N = "su.N";
		public static readonly string T = "su.T";
		public static readonly string s = "su.s";
	}
}
