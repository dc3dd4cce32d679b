namespace SapHana.Metadata {
	/// <summary>
	/// Signature state of one level of streamed decoding: b the running hashes, p their hash
	/// algorithm ids (one byte each, index-aligned with b), g the one-pass signatures still open.
	/// </summary>
	internal sealed class PgpRecursionState {
		public ObjectList b = new ObjectList();
		public TextBuffer p = new TextBuffer();
		public int g;
	}
}
