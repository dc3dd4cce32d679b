namespace SapHana.Metadata
{
	/// <summary>
	/// An attribute read by the XML text parser: local name (O), name as written with its prefix
	/// (GetName), value (H, GetValue), prefix (v) and namespace URI, which K sets when the prefix is
	/// declared after the attribute in the same tag.
	/// </summary>
	internal sealed class AttributeEntry2
	{
		private readonly string name;
		private readonly string prefix;
		private readonly string value;
		private string namespaceUri;

		public AttributeEntry2(string name, string namespaceUri, string prefix, string value)
		{
			this.name = name ?? "";
			this.namespaceUri = namespaceUri ?? "";
			this.prefix = prefix ?? "";
			this.value = value ?? "";
		}

		public string O() { return this.name; }
		public string GetName() { return this.prefix.Length > 0 ? this.prefix + ":" + this.name : this.name; }
		public string H() { return this.value; }
		public string GetValue() { return this.value; }
		public string v() { return this.prefix; }
		public void K(string uri) { this.namespaceUri = uri ?? ""; }
	}
}
