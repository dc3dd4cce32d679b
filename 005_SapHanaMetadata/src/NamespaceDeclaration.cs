namespace SapHana.Metadata
{
	/// <summary>A namespace declaration read by MarkupParser: its URI (R) and prefix (n).</summary>
	internal sealed class NamespaceDeclaration
	{
		private readonly string uri;
		private readonly string prefix;

		public NamespaceDeclaration(string uri, string prefix)
		{
			this.uri = uri ?? "";
			this.prefix = prefix ?? "";
		}

		public string R() { return this.uri; }
		public string n() { return this.prefix; }
	}
}
