namespace SapHana.Metadata
{
	/// <summary>A namespace declaration read by XmlParser: its URI (L) and prefix (v).</summary>
	internal sealed class NamespaceEntry
	{
		private readonly string uri;
		private readonly string prefix;

		public NamespaceEntry(string uri, string prefix)
		{
			this.uri = uri ?? "";
			this.prefix = prefix ?? "";
		}

		public string L() { return this.uri; }
		public string v() { return this.prefix; }
	}
}
