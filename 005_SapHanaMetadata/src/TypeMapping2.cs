namespace SapHana.Metadata
{
	/// <summary>
	/// One row of a provider's type table, from a data type code to the DDL it writes. I is the
	/// source type name, O the data type code it stores, k a further code it also serves (0 for
	/// none), D the largest size it holds, G the DDL pattern ({0} size or precision, {1} scale),
	/// b names the pattern's arguments ("length" or "precision, scale"), x the SQL type family, H
	/// whether it is the type's fixed form, r whether text and binary lengths apply, u and v the
	/// default precision and scale.
	/// </summary>
	internal class TypeMapping2
	{
		public string I;
		public int O;
		public int k;
		public int D;
		public string G;
		public string b;
		public string x;
		public bool H;
		public bool r;
		public string u;
		public string v;
	}
}
