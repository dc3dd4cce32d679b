namespace SapHana.Metadata {
	/// <summary>OpenPGP user attribute packet (tag 17), kept as it was read.</summary>
	internal sealed class AttributeHeader : PgpObjectBase {
		public AttributeHeader() {
			setPacketTag(17);
		}
	}
}
