namespace SapHana.Metadata
{
	/// <summary>A pattern of XmlParser; q scans a text and gives its matches.</summary>
	internal sealed class RegexPattern : RegexWrapper
	{
		public RegexPattern(string pattern) : base(pattern)
		{
		}

		public RegexMatcher q(string text)
		{
			return new RegexMatcher(this.C(text));
		}
	}
}
