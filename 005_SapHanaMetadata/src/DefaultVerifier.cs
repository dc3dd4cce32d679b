namespace SapHana.Metadata {
	/// <summary>OpenPGP public subkey packet (tag 14).</summary>
	internal sealed class DefaultVerifier : SignatureVerifier {
		public DefaultVerifier() {
			setPacketTag(14);
		}
	}
}
