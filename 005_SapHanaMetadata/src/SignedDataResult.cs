namespace SapHana.Metadata {
	/// <summary>An encoded CMS message (q) and the offset (bqb) where its streamed content goes.</summary>
	internal sealed class SignedDataResult {
		public byte[] q;
		public int bqb;

		public SignedDataResult(byte[] encoded, int split) {
			q = encoded;
			bqb = split;
		}
	}
}
