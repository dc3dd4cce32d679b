namespace SapHana.Metadata
{
	/// <summary>
	/// A configuration request to XmlParser ("Name" reads, "Name=Value" sets): q tests the name, R
	/// tells a read, W gives the value as a bool and v as text.
	/// </summary>
	internal sealed class OptionReader : ArgumentReader
	{
		public OptionReader(string request) : base(request)
		{
		}

		public bool q(string name) { return this.L(name); }
		public bool R() { return this.J(); }
		public bool W() { return this.A(); }
		public new string v() { return this.G(); }
	}
}
