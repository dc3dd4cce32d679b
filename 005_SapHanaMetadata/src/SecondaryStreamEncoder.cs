namespace SapHana.Metadata {
	/// <summary>
	/// Writes zlib data (RFC 1950): the two header bytes, the deflated bytes and the Adler-32 of the
	/// input, high byte first. q sets the level.
	/// </summary>
	internal sealed class SecondaryStreamEncoder : CompressionStream2 {
		private uint adlerA = 1;
		private uint adlerB;

		public SecondaryStreamEncoder(ContentStream target) : base(target) {
		}

		public void q(int level) {
			SetStoreLevel(level);
		}

		public override void Write(byte[] data, int offset, int count) {
			base.Write(data, offset, count);
			for (int index = offset; index < offset + count; index++) {
				adlerA = (adlerA + data[index]) % 65521;
				adlerB = (adlerB + adlerA) % 65521;
			}
		}

		protected internal override void WriteHeader() {
			ByteSink.WriteData(new byte[] { 0x78, 0x9C }, 0, 2);
		}

		protected internal override void WriteTrailer() {
			uint adler = adlerB << 16 | adlerA;
			ByteSink.WriteData(new byte[] { (byte)(adler >> 24), (byte)(adler >> 16), (byte)(adler >> 8), (byte)adler }, 0, 4);
		}
	}
}
