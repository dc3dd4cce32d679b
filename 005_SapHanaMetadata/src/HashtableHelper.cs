using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>Table helpers of the XML parser: H stores, L reads, P counts.</summary>
	internal static class HashtableHelper
	{
		public static void H(IDictionary table, object key, object value) { table[key] = value; }
		public static object L(AttributeTable table, string key) { return table[key]; }
		public static int P(AttributeTable table) { return table.Count; }
	}
}
