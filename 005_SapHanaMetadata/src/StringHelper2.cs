/*
 * Static string helpers for substrings by start and exclusive end index, suffixes, splitting on a
 * string separator, and ordinal case-insensitive equality.
 */
using System;

namespace SapHana.Metadata
{
	/// <summary>Substring (start, end), split and case-insensitive equality helpers of the parsers.</summary>
	internal static class StringHelper2
	{
		/// <summary>
		/// End is exclusive: L("abcdef", 1, 4) takes 4 - 1 = 3 characters, giving "bcd"; an end
		/// below start throws.
		/// </summary>
		public static string L(string value, int start, int end) { return value.Substring(start, end - start); }
		public static string SubstringBetween(string value, int start, int end) { return value.Substring(start, end - start); }
		public static string F(string value, int start) { return value.Substring(start); }
		public static string SubstringFrom(string value, int start) { return value.Substring(start); }
		public static string X(TextBuilder value, int start, int end) { return value.ToString().Substring(start, end - start); }
		/// <summary>
		/// A null value gives an empty array, and empty parts between adjacent separators are kept.
		/// </summary>
		public static string[] C(string value, string separator) { return value == null ? new string[0] : value.Split(new[] { separator }, StringSplitOptions.None); }
		public static bool q(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
	}
}
