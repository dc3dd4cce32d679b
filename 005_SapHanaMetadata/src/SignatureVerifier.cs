// Stand-in in part: checking signatures and encrypting with EC keys (ECDH, ECDSA, EdDSA) are refused (ArchiveException 127); RSA, DSA and ElGamal are real.
using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP public key packet (tag 6; DefaultVerifier is the public subkey, KeyTypeVerifier the
	/// secret key). e gives the fingerprint, v the 8-byte key ID, O the key size in bits, y the
	/// creation time (ms); UM copies the whole packet and W(key) only the public key. It checks
	/// signatures (RSA and DSA with the framework's ciphers) and encrypts session keys (RSA,
	/// ElGamal). m checks a signature packet over a text and fails with code 119.
	/// </summary>
	internal class SignatureVerifier : PgpObjectBase {
		/// <summary>
		/// This is 4 unless ReadPublic reads another value. Below 4, the packet also carries
		/// validDays, and the fingerprint and key ID are taken differently.
		/// </summary>
		protected int version = 4;
		/// <summary>
		/// Creation time in seconds, kept non-negative by the 32-bit mask. y() turns it into
		/// milliseconds.
		/// </summary>
		protected long created;
		private int validDays;
		/// <summary>
		/// The algorithm id decides the layout of Values. Id 17 holds four values (P, Q, G, Y for
		/// PublicDsa), 16 and 20 hold three (p, g, y for Encrypt), and the RSA ids hold two
		/// (modulus and exponent).
		/// </summary>
		protected internal int Algorithm;
		/// <summary>
		/// Each entry is a byte array, kept in the order WritePublic writes them back.
		/// </summary>
		protected internal ObjectList Values = new ObjectList();
		/// <summary>
		/// For ids 18, 19 and 22, this holds the raw OID length and OID, the point, and, for 18
		/// only, the KDF field. It is written back unchanged and is empty for every other id.
		/// </summary>
		private byte[] curveData = new byte[0];

		public SignatureVerifier() {
			setPacketTag(6);
		}

		protected void ReadPublic() {
			version = readInt(1);
			created = readInt(4) & 0xFFFFFFFFL;
			if (version < 4) {
				validDays = readInt(2);
			}
			Algorithm = readInt(1);
			Values = new ObjectList();
			curveData = new byte[0];
			// These ids leave Values empty, so O() gives 0 for them, and Verify and Encrypt refuse
			// them with 127.
			if (Algorithm == 18 || Algorithm == 19 || Algorithm == 22) {
				TextBuffer curve = new TextBuffer();
				int oidLength = readInt(1);
				curve.F(oidLength);
				readRemaining(curve, oidLength);
				WriteMpi(curve, readMpi());
				if (Algorithm == 18) {
					int kdfLength = readInt(1);
					curve.F(kdfLength);
					readRemaining(curve, kdfLength);
				}
				curveData = curve.q();
				return;
			}
			int count = Algorithm == 17 ? 4 : Algorithm == 16 || Algorithm == 20 ? 3 : 2;
			for (int index = 0; index < count; index++) {
				Values.Add(readMpi());
			}
		}

		protected void WritePublic(TextBuffer output) {
			output.F(version);
			L(output, (int)created, 4);
			if (version < 4) {
				L(output, validDays, 2);
			}
			output.F(Algorithm);
			// After ReadPublic, only one of curveData and Values is non-empty, so only one of them
			// adds bytes here.
			output.L(curveData, curveData.Length);
			for (int index = 0; index < Values.Count; index++) {
				WriteMpi(output, (byte[])Values[index]);
			}
		}

		protected internal override void ReadBody() { ReadPublic(); }

		protected internal override void WriteBody(TextBuffer output) { WritePublic(output); }

		internal byte[] PublicBody() {
			checkData();
			TextBuffer body = new TextBuffer();
			WritePublic(body);
			return body.q();
		}

		/// <summary>Adds the key as certifications and fingerprints hash it (0x99, length, public key).</summary>
		internal void HashKey(PgpCipherState hash) {
			byte[] body = PublicBody();
			TextBuffer prefix = new TextBuffer();
			prefix.F(0x99);
			L(prefix, body.Length, 2);
			PgpUtilities.K(hash, prefix.q(), prefix.u());
			PgpUtilities.K(hash, body, body.Length);
		}

		internal byte[] Fingerprint() {
			checkData();
			// Keys below version 4 hash the first two values with MD5 instead of the prefixed
			// body.
			if (version < 4 && Values.Count >= 2) {
				using (IncrementalHash md5 = IncrementalHash.CreateHash(HashAlgorithmName.MD5)) {
					md5.AppendData((byte[])Values[0]);
					md5.AppendData((byte[])Values[1]);
					return md5.GetHashAndReset();
				}
			}
			// Version 4 and later keys hash the prefixed public body with the hash state C(2)
			// returns.
			PgpCipherState hash = PgpUtilities.C(2);
			HashKey(hash);
			return hash.Hash.GetHashAndReset();
		}

		internal byte[] KeyId() {
			// Old keys take the key ID from the low bytes of their first value. All others take it
			// from the fingerprint's last 8 bytes.
			byte[] source = version < 4 && Values.Count > 0 ? (byte[])Values[0] : Fingerprint();
			byte[] id = new byte[8];
			// Copies the last 8 bytes, right-aligned. A 5-byte source fills id[3] to id[7] and
			// leaves the first three bytes zero.
			Array.Copy(source, Math.Max(0, source.Length - 8), id, Math.Max(0, 8 - source.Length), Math.Min(8, source.Length));
			return id;
		}

		internal string KeyIdHex() {
			TextBuffer hex = new TextBuffer();
			PgpUtilities.KU(KeyId(), 8, hex);
			return hex.i();
		}

		public void e(TextBuffer target) {
			byte[] fingerprint = Fingerprint();
			target.L(fingerprint, fingerprint.Length);
		}

		public void v(TextBuffer target) { target.L(KeyId(), 8); }

		public int O() {
			checkData();
			if (Values.Count == 0) {
				return 0;
			}
			// Gives the bit length of the first value read as unsigned big-endian. For example, a
			// 256-byte RSA modulus with its top bit set gives 2048.
			return (int)new BigInteger((byte[])Values[0], true, true).GetBitLength();
		}

		public long y() {
			checkData();
			return created * 1000L;
		}

		public void UM(SignatureVerifier source) {
			byte[] data = source.W();
			W(data, data.Length);
		}

		/// <summary>Takes the public key of source.</summary>
		public void W(SignatureVerifier source) {
			source.checkData();
			checkData();
			version = source.version;
			created = source.created;
			validDays = source.validDays;
			Algorithm = source.Algorithm;
			Values = new ObjectList();
			// A new list is built, so later changes to either list do not affect the other. The
			// value arrays themselves are shared.
			Values.AddRange(source.Values.GetRange(0, source.Values.Count));
			curveData = source.curveData;
			// A subclass that holds secret data can override ClearSecret; in this class it does
			// nothing.
			ClearSecret();
			setDirty();
		}

		protected virtual void ClearSecret() {
		}

		/// <summary>
		/// Ids 1 and 3 are the ones Verify handles as RSA, and 17 the one it handles as DSA.
		/// </summary>
		internal bool CanSign() { checkData(); return Algorithm == 1 || Algorithm == 3 || Algorithm == 17; }

		/// <summary>
		/// Ids 1 and 2 are the ones Encrypt handles as RSA, and 16 and 20 the ones it handles as
		/// ElGamal.
		/// </summary>
		internal bool CanEncrypt() { checkData(); return Algorithm == 1 || Algorithm == 2 || Algorithm == 16 || Algorithm == 20; }

		protected static byte[] Pad(byte[] value, int length) {
			if (value.Length == length) {
				return value;
			}
			byte[] result = new byte[length];
			// Left-pads with zeros or keeps the low bytes. For example, [01 02] padded to 4 gives
			// [00 00 01 02], and [01 02 03] cut to 2 gives [02 03].
			int start = Math.Max(0, value.Length - length);
			Array.Copy(value, start, result, length - (value.Length - start), value.Length - start);
			return result;
		}

		/// <summary>
		/// The length of Q in bytes. Verify pads r and s to this length.
		/// </summary>
		protected int QLength() { return ((byte[])Values[1]).Length; }

		internal RSA PublicRsa() {
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = (byte[])Values[0];
			parameters.Exponent = (byte[])Values[1];
			return RSA.Create(parameters);
		}

		internal DSA PublicDsa() {
			DSAParameters parameters = new DSAParameters();
			int length = ((byte[])Values[0]).Length;
			parameters.P = (byte[])Values[0];
			parameters.Q = (byte[])Values[1];
			// G and Y are padded to the length of P, which DSAParameters requires.
			parameters.G = Pad((byte[])Values[2], length);
			parameters.Y = Pad((byte[])Values[3], length);
			return DSA.Create(parameters);
		}

		/// <summary>Finishes the hash of the signed data with the signature's trailer and checks the signature.</summary>
		internal bool Verify(KeyPacket signature, PgpCipherState hash) {
			checkData();
			byte[] digest = signature.Finish(hash);
			// A mismatch from Matches returns false before any key arithmetic is done.
			if (!signature.Matches(digest)) {
				return false;
			}
			ObjectList values = signature.Values();
			try {
				if (Algorithm == 1 || Algorithm == 3) {
					using (RSA rsa = PublicRsa()) {
						// The signature is padded to the modulus length because the framework
						// expects a full-width signature. The hash is the one the signature packet
						// names.
						return rsa.VerifyHash(digest, Pad((byte[])values[0], ((byte[])Values[0]).Length), PgpUtilities.HashName(signature.i()), RSASignaturePadding.Pkcs1);
					}
				}
				if (Algorithm == 17 && values.Count == 2) {
					int q = QLength();
					using (DSA dsa = PublicDsa()) {
						// r and s are each padded to the length of Q and joined, r first, into the
						// fixed-field form the framework reads.
						byte[] value = new byte[2 * q];
						Array.Copy(Pad((byte[])values[0], q), 0, value, 0, q);
						Array.Copy(Pad((byte[])values[1], q), 0, value, q, q);
						// A digest longer than Q is cut to its leftmost bytes. For example, a
						// 32-byte digest with a 20-byte Q keeps its first 20 bytes.
						return dsa.VerifySignature(Pad(StringUtil2.subArray(digest, 0, Math.Min(q, digest.Length)), Math.Min(q, digest.Length)), value, DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
					}
				}
			} catch (CryptographicException) {
				// A framework rejection, such as a malformed key or signature, counts as a failed
				// check rather than an error.
				return false;
			}
			// Reached for ids other than 1, 3 and 17, and for a DSA signature that does not have
			// exactly two values.
			throw new ArchiveException(127, "Unsupported public key algorithm: " + PgpUtilities.kF(Algorithm) + ".");
		}

		/// <summary>Encrypts a session key block for this key: one value for RSA, two for ElGamal.</summary>
		internal ObjectList Encrypt(byte[] message) {
			checkData();
			ObjectList result = new ObjectList();
			if (Algorithm == 1 || Algorithm == 2) {
				using (RSA rsa = PublicRsa()) {
					result.Add(rsa.Encrypt(message, RSAEncryptionPadding.Pkcs1));
				}
				return result;
			}
			if (Algorithm == 16 || Algorithm == 20) {
				BigInteger p = new BigInteger((byte[])Values[0], true, true);
				BigInteger g = new BigInteger((byte[])Values[1], true, true);
				BigInteger y = new BigInteger((byte[])Values[2], true, true);
				int length = ((byte[])Values[0]).Length;
				byte[] padded = new byte[length];
				// The padded block is as long as p: 0x00, 0x02, random nonzero bytes, a zero byte,
				// then the message. With a 256-byte p and a 35-byte message, indexes 2 to 219 are
				// random, index 220 stays zero, and the message fills indexes 221 to 255.
				padded[1] = 2;
				int fill = length - message.Length - 3;
				for (int index = 0; index < fill; index++) {
					padded[2 + index] = (byte)RandomNumberGenerator.GetInt32(1, 256);
				}
				Array.Copy(message, 0, padded, length - message.Length, message.Length);
				// k falls in 1 to p-2, drawn from random bytes as long as p.
				BigInteger k = new BigInteger(RandomNumberGenerator.GetBytes(length), true, true) % (p - 2) + 1;
				// The first value is g^k mod p; the next line adds the padded message times y^k
				// mod p.
				result.Add(BigInteger.ModPow(g, k, p).ToByteArray(true, true));
				result.Add((new BigInteger(padded, true, true) * BigInteger.ModPow(y, k, p) % p).ToByteArray(true, true));
				return result;
			}
			throw new ArchiveException(127, "Unsupported public key algorithm: " + PgpUtilities.kF(Algorithm) + ".");
		}

		/// <summary>Checks the signature packets in signature over the UTF-8 text.</summary>
		public void m(string text, TextBuffer signature) {
			ObjectList packets = new ObjectList();
			PacketUtilities.H(packets, signature.q(), signature.u());
			// Null text is checked as if it were empty.
			byte[] data = Encoding.UTF8.GetBytes(text ?? "");
			for (int index = 0; index < packets.Count; index++) {
				KeyPacket packet = packets[index] as KeyPacket;
				if (packet == null) {
					continue;
				}
				// Each signature packet gets its own hash, built from the algorithm packet.i()
				// names.
				PgpCipherState hash = PgpUtilities.C(packet.i());
				// For packets whose O() is 1, the text is passed through PgpUtilities.v before
				// hashing. All other packets hash the raw UTF-8 bytes.
				if (packet.O() == 1) {
					TextBuffer canonical = new TextBuffer();
					TextBuffer raw = new TextBuffer();
					raw.L(data, data.Length);
					PgpUtilities.v(raw, canonical);
					PgpUtilities.K(hash, canonical.q(), canonical.u());
				} else {
					PgpUtilities.K(hash, data, data.Length);
				}
				// Every signature packet must verify, and the first failure throws 119. A buffer
				// with no signature packets passes without any check.
				if (!Verify(packet, hash)) {
					throw new ArchiveException(119, "The signature could not be verified.");
				}
			}
		}

		public override string ToString() {
			// The return value is ignored; this method reads the text from sb after appending to
			// it.
			base.ToString();
			sb.H("\r\n\tVersion: ");
			sb.v(version);
			sb.H("\r\n\tAlgorithm: ");
			sb.H(PgpUtilities.kF(Algorithm));
			sb.H("\r\n\tKey ID: ");
			sb.H(KeyIdHex());
			return sb.i();
		}
	}
}
