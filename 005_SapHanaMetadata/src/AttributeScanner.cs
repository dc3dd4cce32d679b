using System.Text.RegularExpressions;

namespace SapHana.Metadata
{
	/// <summary>
	/// The matches of a RegexWrapper scan: L and Success tell whether the current match was found,
	/// u and Group read its groups ("" when a group did not take part), v moves to the next match.
	/// </summary>
	internal class AttributeScanner
	{
		private Match current;

		public AttributeScanner(Match first)
		{
			this.current = first;
		}

		public bool L() { return this.current.Success; }
		public bool Success() { return this.current.Success; }
		public string u(int group) { return this.current.Groups[group].Value; }
		public string Group(int group) { return this.current.Groups[group].Value; }

		public bool v()
		{
			this.current = this.current.NextMatch();
			return this.current.Success;
		}
	}
}
