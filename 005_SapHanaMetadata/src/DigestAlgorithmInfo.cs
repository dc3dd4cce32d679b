namespace SapHana.Metadata {
	/// <summary>A digest AlgorithmIdentifier: i.b is the OID; Encode gives its DER with NULL parameters.</summary>
	internal sealed class DigestAlgorithmInfo {
		public ContentInfoBuilder.ObjectId i = new ContentInfoBuilder.ObjectId();

		internal byte[] Encode() {
			return ContentInfoBuilder.Der(0x30, ContentInfoBuilder.Oid(i.b), new byte[] { 5, 0 });
		}
	}
}
