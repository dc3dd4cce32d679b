namespace SapHana.Metadata
{
	/// <summary>An attribute read by MarkupParser: its local name (C) and value (F).</summary>
	internal sealed class AttributeEntry3
	{
		private readonly string name;
		private readonly string value;

		public AttributeEntry3(string name, string namespaceUri, string prefix, string value)
		{
			this.name = name ?? "";
			this.value = value ?? "";
		}

		public string C() { return this.name; }
		public string F() { return this.value; }
	}
}
