namespace SapHana.Metadata {
	/// <summary>What streamed OpenPGP packets are read from: wx gives up to count bytes, -1 at the end.</summary>
	internal interface PgpPacketContainer {
		int wx(byte[] buffer, int count);
	}
}
