namespace SapHana.Metadata
{
	/// <summary>
	/// Wildcard matching of a whole text: * stands for any run of characters, ? for one character.
	/// Case is compared as given (callers upper-case both sides when case does not matter).
	/// </summary>
	internal static class WildcardMatcher
	{
		public static bool A(string text, string pattern) { return Matches(text, pattern); }
		public static bool v(string text, string pattern) { return Matches(text, pattern); }
		public static bool y(string text, string pattern) { return Matches(text, pattern); }

		private static bool Matches(string text, string pattern)
		{
			if (text == null || pattern == null) return false;
			int t = 0, p = 0, starP = -1, starT = 0;
			while (t < text.Length)
			{
				if (p < pattern.Length && (pattern[p] == '?' || pattern[p] == text[t]))
				{
					t++;
					p++;
				}
				else if (p < pattern.Length && pattern[p] == '*')
				{
					starP = p++;
					starT = t;
				}
				else if (starP >= 0)
				{
					p = starP + 1;
					t = ++starT;
				}
				else
				{
					return false;
				}
			}
			while (p < pattern.Length && pattern[p] == '*') p++;
			return p == pattern.Length;
		}
	}
}
