using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>Table helpers of the markup parser: H counts, L enumerates the keys or stores, m reads.</summary>
	internal static class HashtableHelper2
	{
		public static int H(AttributeTable table) { return table.Count; }
		public static IEnumerator L(AttributeTable table) { return new ArrayList(table.Keys).GetEnumerator(); }
		public static void L(AttributeTable table, string key, object value) { table[key] = value; }
		public static object m(AttributeTable table, string key) { return table[key]; }
	}
}
