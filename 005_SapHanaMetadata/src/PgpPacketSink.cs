namespace SapHana.Metadata {
	/// <summary>Where a streamed OpenPGP packet writes: wI takes bytes, Nd ends (and with true closes the chain).</summary>
	internal interface PgpPacketSink {
		void wI(byte[] data, int count);

		void Nd(bool close);
	}
}
