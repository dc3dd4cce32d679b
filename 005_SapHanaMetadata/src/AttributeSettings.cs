namespace SapHana.Metadata
{
	/// <summary>
	/// A configuration request to MarkupParser ("Name" reads, "Name=Value" sets): H tests the name, K
	/// tells a read, C gives the value as a bool and W as text.
	/// </summary>
	internal sealed class AttributeSettings : ArgumentReader
	{
		public AttributeSettings(string request) : base(request)
		{
		}

		public bool H(string name) { return this.L(name); }
		public bool K() { return this.J(); }
		public bool C() { return this.A(); }
		public string W() { return this.G(); }
	}
}
