namespace SapHana.Metadata
{
	/// <summary>The matches of a RegexPattern: i tells whether one was found, O reads a group, m moves on.</summary>
	internal sealed class RegexMatcher
	{
		private readonly AttributeScanner matches;

		public RegexMatcher(AttributeScanner matches)
		{
			this.matches = matches;
		}

		public bool i() { return this.matches.L(); }
		public string O(int group) { return this.matches.u(group); }
		public bool m() { return this.matches.v(); }
	}
}
