namespace SapHana.Metadata {
	/// <summary>
	/// A parsed attribute name "prefix:name#index" (see AttributeNames.uM): x the name without the
	/// index (D is the same key), C the prefix, f the local name, l a wildcard, H an index was
	/// given, J the 1-based index (-1 for a bare #, which asks for the count).
	/// </summary>
	internal sealed class AttributeSpec {
		public string x;
		public string C;
		public string f;
		public bool l;
		public bool H;
		public int J;

		public string D {
			get { return x; }
		}
	}
}
