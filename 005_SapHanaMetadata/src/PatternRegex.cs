namespace SapHana.Metadata
{
	/// <summary>A pattern of MarkupParser; O scans a text and gives its matches.</summary>
	internal sealed class PatternRegex : RegexWrapper
	{
		public PatternRegex(string pattern) : base(pattern)
		{
		}

		public PatternMatch O(string text)
		{
			return new PatternMatch(this.C(text));
		}
	}
}
