namespace SapHana.Metadata {
	/// <summary>
	/// A capture rule that is also the error it raises: K is the match kind ("CONTAINS" or an exact
	/// match), C the text to look for; O takes the kind, text and source of a configured rule.
	/// </summary>
	internal sealed class MatchRule : EvaluationException {
		private string kind = "";
		private string text = "";

		public MatchRule(string source, string message) : base(source, message) {
		}

		public string K() { return kind; }

		public string C() { return text; }

		public void O(MatchRule rule) {
			kind = rule.kind;
			text = rule.text;
			if (!string.IsNullOrEmpty(rule.Source)) {
				Source = rule.Source;
			}
		}
	}
}
