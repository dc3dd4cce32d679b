/*
 * ReadBody and WriteBody handle the same fields in the same order: version, signature type, hash,
 * key algorithm, an 8-byte key id and one flag byte. m and W(bool) first load those fields from
 * the encoded packet through checkData, while Set replaces them outright.
 */
namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP one-pass signature packet (tag 4): announces a signature that follows the data. m is
	/// the hash algorithm; W(true) marks it as nested, i.e. another one-pass signature follows.
	/// </summary>
	internal sealed class PgpOnePassSignaturePacket : PgpObjectBase {
		/// <summary>
		/// Defaults to 3 for a new packet; only ReadBody replaces it, and WriteBody writes it back
		/// unchanged.
		/// </summary>
		private int version = 3;
		internal int SignatureType;
		internal int HashAlgorithm;
		internal int KeyAlgorithm;
		internal byte[] KeyId = new byte[8];
		private bool nested;

		public PgpOnePassSignaturePacket() {
			setPacketTag(4);
		}

		public int m() {
			checkData();
			return HashAlgorithm;
		}

		public void W(bool value) {
			checkData();
			nested = value;
			setDirty();
		}

		/// <summary>
		/// Set skips checkData, but setDirty marks the fields as parsed, so a later ReadBody cannot
		/// overwrite these values.
		/// </summary>
		internal void Set(int signatureType, int hashAlgorithm, int keyAlgorithm, byte[] keyId) {
			SignatureType = signatureType;
			HashAlgorithm = hashAlgorithm;
			KeyAlgorithm = keyAlgorithm;
			KeyId = keyId;
			setDirty();
		}

		protected internal override void ReadBody() {
			version = readInt(1);
			SignatureType = readInt(1);
			HashAlgorithm = readInt(1);
			KeyAlgorithm = readInt(1);
			TextBuffer id = new TextBuffer();
			readRemaining(id, 8);
			KeyId = id.q();
			// The flag byte is inverted: 0 on the wire means another one-pass signature follows,
			// so WriteBody writes 0 for nested and 1 otherwise.
			nested = readInt(1) == 0;
		}

		protected internal override void WriteBody(TextBuffer output) {
			output.F(version);
			output.F(SignatureType);
			output.F(HashAlgorithm);
			output.F(KeyAlgorithm);
			output.L(KeyId, 8);
			output.F(nested ? 0 : 1);
		}

		public override string ToString() {
			base.ToString();
			sb.H("\r\n\tSignature Type: ");
			sb.v(SignatureType);
			sb.H("\r\n\tHash Algorithm: ");
			sb.H(PgpUtilities.kX(HashAlgorithm));
			sb.H("\r\n\tKey ID: ");
			PgpUtilities.KU(KeyId, 8, sb);
			return sb.i();
		}
	}
}
