namespace SapHana.Metadata
{
	/// <summary>
	/// A prefix (X) bound to a namespace URI (W). B tells whether it binds the given URI; n and H
	/// read and set whether the writer has already written the declaration out.
	/// </summary>
	internal sealed class NamespaceBinding
	{
		private readonly string uri;
		private readonly string prefix;
		private bool written;

		public NamespaceBinding(string uri, string prefix)
		{
			this.uri = uri ?? "";
			this.prefix = prefix ?? "";
		}

		public string X() { return this.prefix; }
		public string W() { return this.uri; }
		public bool B(string namespaceUri) { return this.uri.Equals(namespaceUri ?? ""); }
		public bool n() { return this.written; }
		public void H(bool value) { this.written = value; }
	}
}
