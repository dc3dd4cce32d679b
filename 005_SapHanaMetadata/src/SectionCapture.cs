/*
 * Collects text values seen while walking paths and turns them into an EvaluationException.
 * BeginCapture starts capturing at the first path that begins with startPrefix, or at any path
 * when it is null; EndCapture records each non-null value and stops when that start path ends.
 * Capture compares each path with ruleNames to find a MatchRule, and sorts non-empty values into
 * labels, excludes and values by path patterns. Build prefers a matched rule; otherwise it joins
 * the values into a message whose status is the first label, or DefaultGroup when there are no
 * labels.
 */
using System;

namespace SapHana.Metadata { 
		internal class SectionCapture : CaptureBase {
		protected internal static readonly string DefaultGroup = "500";
		private static readonly string FormatName = "json";

		protected internal ItemList<string> excludePatterns;

		protected internal ItemList<string> labelPatterns;

		protected internal ItemList<string> valuePatterns;

		protected internal ItemList<string> excludeAlternates;

		protected internal ItemList<string> labelAlternates;

		protected internal ItemList<string> valueAlternates;

		protected internal ItemList<string> ruleNames;

		protected internal ItemList<MatchRule> rules;

		private MatchRule matchedRule = null;

		private bool capturing = false;

		private bool useAlternateForm = false;

		private string startPrefix = null;

		private string startPath = null;

		private readonly ItemList<string> labels;

		private readonly ItemList<string> excludes;

		private readonly ItemList<string> values;

		/// <summary>
		/// Example: labels ["404"] and values ["Not found", "Retry."] give max 1, so the text is
		/// "[404] Not found. " with status "404"; once labels exist, values without a matching
		/// label are dropped.
		/// </summary>
		public virtual EvaluationException Build() {
			if (matchedRule != null) {
				return matchedRule;
			}

			EvaluationException r = null;
			if (values.i() > 0) {
				string status = DefaultGroup;
				TextBuilder text = new TextBuilder();
				if (labels.i() > 0) {
					status = labels.W(0);
					int max = System.Math.Min(values.i(), labels.i());
					for (int i = 0; i < max; i++) {
						string c = labels.W(i);
						string m = values.W(i);
						// A value that already ends with a period gets only a space; any other
						// value gets ". ", so sentences are separated once.
						text.acM("[").acM(c).acM("] ").acM(m).acM(m.EndsWith(".")? " ": ". ");
					}

				} else {
					foreach (string m in values) {
						text.acM(m).acM(m.EndsWith(".") ? " " : ". ");
					}
				}

				// The exclude check runs after the text is built; if StringUtil.SD accepts the
				// status with any excluded value, Build returns null instead of an exception.
				foreach (string m in excludes) {
					if (StringUtil.SD(status, m)) {
						return null;
					}
				}
				r = new EvaluationException(status, text.ToString());
			}
			return r;
		}

		public void BeginCapture(TextBuilder path) {
			string m = path.ToString();
			// While capturing, later begins are ignored, so startPath stays the outermost path
			// that matched.
			if (!capturing) {
				if (startPrefix == null || m.StartsWith(startPrefix)) {
					capturing = true;
					startPath = m;
				}
			}
		}

		public void EndCapture(TextBuilder path, string m) {
			if (capturing) {
				string key = path.ToString();
				if (m != null) {
					Capture(key, m);
				}
				// Values at deeper paths are recorded first; capture ends only when the path that
				// started it ends.
				if (key.Equals(startPath)) {
					capturing = false;
				}
			}
		}

		private void Capture(string path, string m) {
			if (ruleNames != null && ruleNames.Contains(path)) {
				// rules is read at the index of path in ruleNames, so the two lists line up by
				// position; a "CONTAINS" rule only needs the value to contain C(), any other rule
				// needs equality.
				MatchRule value = rules.W(ruleNames.IndexOf(path));
				if (StringUtil.SD(value.K(), "CONTAINS")) {
					if (m.Contains(value.C())) {
						// A later match replaces an earlier one, and once any rule has matched,
						// Build ignores the collected lists.
						matchedRule = new MatchRule("", m);
						matchedRule.O(value);
					}
				} else if (m.Equals(value.C())) {
					matchedRule = new MatchRule("", m);
					matchedRule.O(value);
				}
			}
			// Empty values are still checked against the rules above, but they never enter the
			// lists.
			if (m.Length > 0) {
				// Each list is checked on its own, so one path can feed labels, excludes and
				// values together.
				if (!StringUtil.aYV(FindMatch(path, labelPatterns, labelAlternates))) {
					if (useAlternateForm) {
						labels.Add(StringUtil.ajQ(m));
					} else {
						labels.Add(StringUtil.ajS(m));
					}
				}
				if (!StringUtil.aYV(FindMatch(path, excludePatterns, excludeAlternates))) {
					if (useAlternateForm) {
						excludes.Add(StringUtil.ajQ(m));
					} else {
						excludes.Add(StringUtil.ajS(m));
					}
				}
				if (!StringUtil.aYV(FindMatch(path, valuePatterns, valueAlternates))) {
					if (useAlternateForm) {
						values.Add(StringUtil.ajQ(m));
					} else {
						values.Add(StringUtil.ajS(m));
					}
				}
			}
		}

		/// <summary>
		/// Patterns are tried before alternates, each with a different StringUtil comparison; the
		/// first hit wins, and null means no match.
		/// </summary>
		private static string FindMatch(string path, ItemList<string> patterns, ItemList<string> alternates) {
			foreach (string key in patterns) {
				if (StringUtil.SD(key, path)) {
					return key;
				}
			}
			foreach (string key in alternates) {
				if (StringUtil.HD(key, path)) {
					return key;
				}
			}
			return null;
		}
	}
}
