using System.Text.RegularExpressions;

namespace SapHana.Metadata
{
	/// <summary>
	/// A compiled pattern. The option number is read as RegexOptions (5 = ignore case; explicit
	/// capture is never used, since callers read numbered groups). C and Match scan a text; Replace
	/// replaces every match.
	/// </summary>
	internal class RegexWrapper
	{
		private readonly Regex regex;

		public RegexWrapper(string pattern) : this(pattern, 0)
		{
		}

		public RegexWrapper(string pattern, int options)
		{
			this.regex = new Regex(pattern, (RegexOptions)options & ~RegexOptions.ExplicitCapture);
		}

		public AttributeScanner C(string text) { return new AttributeScanner(this.regex.Match(text ?? "")); }
		public AttributeScanner Match(string text) { return new AttributeScanner(this.regex.Match(text ?? "")); }
		public static string Replace(string text, string pattern, string replacement) { return text == null ? null : Regex.Replace(text, pattern, replacement); }
	}
}
