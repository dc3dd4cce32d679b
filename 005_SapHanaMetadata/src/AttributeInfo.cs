namespace SapHana.Metadata
{
	/// <summary>One attribute of a parsed element: local name, namespace, prefix and value. H is the name, C the value.</summary>
	internal sealed class AttributeInfo
	{
		private readonly string name;
		private readonly string namespaceUri;
		private readonly string prefix;
		private readonly string value;

		public AttributeInfo(string name, string namespaceUri, string prefix, string value)
		{
			this.name = name;
			this.namespaceUri = namespaceUri;
			this.prefix = prefix;
			this.value = value;
		}

		public string H() { return this.name; }
		public string C() { return this.value; }
	}
}
