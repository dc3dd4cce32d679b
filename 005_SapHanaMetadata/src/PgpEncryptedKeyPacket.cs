using System;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP public-key encrypted session key packet (tag 1). F is the recipient key ID, L the
	/// public-key algorithm; u/W give and set the symmetric algorithm, u(key, length) the session
	/// key to encrypt, and A/i the session key once a PgpKey has decrypted it.
	/// </summary>
	internal sealed class PgpEncryptedKeyPacket : PgpObjectBase {
		private int version = 3;
		private byte[] keyId = new byte[8];
		private int keyAlgorithm;
		private ObjectList values = new ObjectList();
		private byte symmetricAlgorithm;
		private byte[] sessionKey = new byte[0];

		public PgpEncryptedKeyPacket() {
			setPacketTag(1);
		}

		public byte[] F() { checkData(); return keyId; }

		public new int L() { checkData(); return keyAlgorithm; }

		public byte u() { return symmetricAlgorithm; }

		public void W(byte algorithm) { symmetricAlgorithm = algorithm; }

		public void u(byte[] key, int length) {
			sessionKey = new byte[length];
			Array.Copy(key, sessionKey, length);
		}

		public byte[] A() { return sessionKey; }

		public int i() { return sessionKey.Length; }

		internal ObjectList Values() { checkData(); return values; }

		/// <summary>The block that is encrypted: algorithm, session key and its 16-bit sum.</summary>
		internal byte[] Message() {
			byte[] message = new byte[sessionKey.Length + 3];
			message[0] = symmetricAlgorithm;
			Array.Copy(sessionKey, 0, message, 1, sessionKey.Length);
			int sum = 0;
			foreach (byte b in sessionKey) {
				sum += b;
			}
			message[message.Length - 2] = (byte)(sum >> 8);
			message[message.Length - 1] = (byte)sum;
			return message;
		}

		/// <summary>Takes the algorithm and session key from a decrypted block, checking its sum.</summary>
		internal void SetMessage(byte[] message) {
			int sum = 0;
			for (int index = 1; index < message.Length - 2; index++) {
				sum += message[index];
			}
			if (message.Length < 4 || (sum & 0xFFFF) != (message[message.Length - 2] << 8 | message[message.Length - 1])) {
				throw new ArchiveException(130, "The session key could not be decrypted.");
			}
			symmetricAlgorithm = message[0];
			sessionKey = StringUtil2.subArray(message, 1, message.Length - 3);
		}

		internal void SetEncrypted(byte[] recipient, int algorithm, ObjectList encrypted) {
			keyId = recipient;
			keyAlgorithm = algorithm;
			values = encrypted;
			setDirty();
		}

		protected internal override void ReadBody() {
			version = readInt(1);
			TextBuffer id = new TextBuffer();
			readRemaining(id, 8);
			keyId = id.q();
			keyAlgorithm = readInt(1);
			values = new ObjectList();
			int count = keyAlgorithm == 16 || keyAlgorithm == 20 ? 2 : 1;
			for (int index = 0; index < count; index++) {
				values.Add(readMpi());
			}
		}

		protected internal override void WriteBody(TextBuffer output) {
			output.F(version);
			output.L(keyId, 8);
			output.F(keyAlgorithm);
			for (int index = 0; index < values.Count; index++) {
				WriteMpi(output, (byte[])values[index]);
			}
		}

		public override string ToString() {
			base.ToString();
			sb.H("\r\n\tKey ID: ");
			PgpUtilities.KU(F(), 8, sb);
			sb.H("\r\n\tPublic Key Algorithm: ");
			sb.H(PgpUtilities.kF(keyAlgorithm));
			return sb.i();
		}
	}
}
