using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Comparison helpers of the expression engine: J compares ignoring case, L(a, b) orders ignoring
	/// case, v orders by character code, L(s) tells an empty (or null) text.
	/// </summary>
	internal static class StringHelper
	{
		public static bool J(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static int L(string a, string b) { return string.Compare(a, b, StringComparison.OrdinalIgnoreCase); }
		public static int v(string a, string b) { return string.CompareOrdinal(a, b); }
		public static bool L(string value) { return string.IsNullOrEmpty(value); }
	}
}
