namespace SapHana.Metadata
{
	/// <summary>The matches of a PatternRegex: i() tells whether one was found, i(n) reads a group, q moves on.</summary>
	internal sealed class PatternMatch
	{
		private readonly AttributeScanner matches;

		public PatternMatch(AttributeScanner matches)
		{
			this.matches = matches;
		}

		public bool i() { return this.matches.L(); }
		public string i(int group) { return this.matches.u(group); }
		public bool q() { return this.matches.v(); }
	}
}
