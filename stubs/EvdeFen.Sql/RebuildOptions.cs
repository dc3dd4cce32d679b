// Stand-in for outside engine code (EvdeFen.Sql): how SQL text is written back from a statement:
// the identifier quoting pattern ({0} is the name), the parameter marker, LIMIT/TOP/OFFSET use and
// the identifier case the source stores.
namespace EvdeFen.Sql
{
	internal class RebuildOptions
	{
		private readonly string identifierPattern;
		private string paraNamePattern;
		private bool useLimit;
		private bool useTop;
		private bool useOffset;
		private bool storesLowercaseIdentifiers;
		private bool storesUpperCaseIdentifiers;
		private bool quoteAllIdentifiers;

		public RebuildOptions(string identifierPattern, string paraNamePattern, bool useLimit, bool useTop, bool useOffset, bool storesLowercaseIdentifiers, bool storesUpperCaseIdentifiers, bool quoteAllIdentifiers)
		{
			this.identifierPattern = identifierPattern ?? "{0}";
			this.paraNamePattern = paraNamePattern;
			this.useLimit = useLimit;
			this.useTop = useTop;
			this.useOffset = useOffset;
			this.storesLowercaseIdentifiers = storesLowercaseIdentifiers;
			this.storesUpperCaseIdentifiers = storesUpperCaseIdentifiers;
			this.quoteAllIdentifiers = quoteAllIdentifiers;
		}

		public void SetParaNamePattern(string pattern) { this.paraNamePattern = pattern; }
		public void SetUseLimit(bool value) { this.useLimit = value; }
		public void SetUseOffset(bool value) { this.useOffset = value; }
		public void SetStoresLowercaseIdentifiers(bool value) { this.storesLowercaseIdentifiers = value; }
		public void SetStoresUpperCaseIdentifiers(bool value) { this.storesUpperCaseIdentifiers = value; }
		public bool GetStoresUpperCaseIdentifiers() { return this.storesUpperCaseIdentifiers; }
		internal bool UsesLimit() { return this.useLimit; }
		internal bool UsesOffset() { return this.useOffset; }

		/// <summary>The name in the quoting pattern; a closing quote inside the name is doubled.</summary>
		public string QuoteIdentifier(string name)
		{
			if (name == null)
			{
				return null;
			}
			int brace = identifierPattern.IndexOf("{0}", System.StringComparison.Ordinal);
			if (brace > 0 && brace + 3 < identifierPattern.Length)
			{
				string close = identifierPattern.Substring(brace + 3);
				name = name.Replace(close, close + close);
			}
			return string.Format(identifierPattern, name);
		}

		/// <summary>Quotes each dot-separated part: a.b gives "a"."b".</summary>
		public string QuoteIdentifierWithDot(string name)
		{
			if (name == null)
			{
				return null;
			}
			string[] parts = name.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i] = QuoteIdentifier(parts[i]);
			}
			return string.Join(".", parts);
		}
	}
}
