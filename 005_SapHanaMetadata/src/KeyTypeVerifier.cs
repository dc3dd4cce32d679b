// Stand-in in part: signing and decrypting with EC keys (ECDH, ECDSA, EdDSA) are refused (ArchiveException 127); RSA, DSA and ElGamal are real.
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP secret key packet (tag 7 subkey, or 5 primary key): the public key followed by the
	/// secret values, protected by a passphrase through S2K and CFB. Unlock opens them; then it
	/// signs (RSA, DSA) and decrypts session keys (RSA, ElGamal). q sets the label shown for it.
	/// </summary>
	internal sealed class KeyTypeVerifier : SignatureVerifier {
		/// <summary>
		/// The S2K usage byte read after the public part. 0 stores the secret values in the clear;
		/// 254 and 255 are followed by a cipher id and an S2K specifier; any other value is itself
		/// the cipher id.
		/// </summary>
		private int usage;
		private int cipher;
		private S2K s2k = new S2K();
		/// <summary>
		/// Stays empty for unprotected keys and for S2K type 101, since ReadBody reads no IV for
		/// them.
		/// </summary>
		private byte[] iv = new byte[0];
		/// <summary>
		/// The secret part exactly as stored, still encrypted while usage is not 0; WriteBody
		/// writes it back unchanged.
		/// </summary>
		private byte[] secret = new byte[0];
		/// <summary>
		/// Null while locked. Unlock fills it with the secret MPIs as unsigned big-endian byte
		/// arrays, and ReadBody and ClearSecret set it back to null.
		/// </summary>
		private ObjectList secretValues;
		private string label = "";

		public KeyTypeVerifier() {
			setPacketTag(7);
		}

		public void q(string value) { label = value ?? ""; }

		internal bool HasSecret() { checkData(); return secret.Length > 0; }

		protected override void ClearSecret() {
			// Clearing usage also makes IsProtected and ToString report the key as unprotected.
			usage = 0;
			secret = new byte[0];
			secretValues = null;
		}

		protected internal override void ReadBody() {
			ReadPublic();
			usage = readInt(1);
			// With 254 or 255, the cipher id and S2K specifier follow the usage byte explicitly.
			if (usage == 254 || usage == 255) {
				cipher = readInt(1);
				readS2K(s2k);
			} else if (usage != 0) {
				cipher = usage;
				s2k.Set(0, 1, new byte[0], 0);
			}
			TextBuffer buffer = new TextBuffer();
			// The IV takes getKeySize(cipher) / 8 bytes; with S2K type 101 none is read.
			if (usage != 0 && s2k.Type != 101) {
				readRemaining(buffer, PgpUtilities.getKeySize(cipher) / 8);
				iv = buffer.q();
				buffer = new TextBuffer();
			}
			// A length of -1 reads to the end of the packet, so the check value stays at the end
			// of secret.
			readRemaining(buffer, -1);
			secret = buffer.q();
			// New bytes invalidate any values unlocked from the previous body.
			secretValues = null;
		}

		protected internal override void WriteBody(TextBuffer output) {
			// Fields are written in the order ReadBody reads them, so a read followed by a write
			// reproduces the body.
			WritePublic(output);
			output.F(usage);
			if (usage == 254 || usage == 255) {
				output.F(cipher);
				writeS2K(output, s2k);
			}
			if (usage != 0) {
				output.L(iv, iv.Length);
			}
			output.L(secret, secret.Length);
		}

		internal bool IsUnlocked() { return secretValues != null; }

		internal bool IsProtected() { checkData(); return usage != 0; }

		/// <summary>Opens the secret values with the passphrase; false when it does not fit.</summary>
		internal bool Unlock(string passphrase) {
			checkData();
			// An already unlocked key returns true without looking at the passphrase.
			if (secretValues != null) {
				return true;
			}
			byte[] plain = secret;
			try {
				if (usage != 0) {
					byte[] key = s2k.Derive(passphrase, PgpUtilities.getKeyLength(cipher));
					// CFB without padding keeps the plaintext the same length as the stored bytes,
					// so the check value sits at a known place.
					plain = PgpUtilities.createCipher(cipher, key, iv, true, CipherMode.CFB, PaddingMode.None).decrypt(secret, 0, secret.Length, true);
				}
				// Usage 254 ends the plaintext with a 20-byte SHA-1 of the data before it. Every
				// other usage, unprotected keys included, ends it with a 2-byte sum.
				int checkLength = usage == 254 ? 20 : 2;
				if (plain.Length < checkLength) {
					return false;
				}
				int dataLength = plain.Length - checkLength;
				if (usage == 254) {
					byte[] sha1 = SHA1.HashData(StringUtil2.subArray(plain, 0, dataLength));
					for (int index = 0; index < 20; index++) {
						if (sha1[index] != plain[dataLength + index]) {
							return false;
						}
					}
				} else {
					// Every data byte is added modulo 65536 and compared big-endian: data bytes
					// 0x01 and 0xFF sum to 0x0100, so the last two bytes must be 0x01 0x00.
					int sum = 0;
					for (int index = 0; index < dataLength; index++) {
						sum += plain[index];
					}
					if ((sum & 0xFFFF) != (plain[dataLength] << 8 | plain[dataLength + 1])) {
						return false;
					}
				}
				ObjectList values = new ObjectList();
				// Algorithms 1, 2 and 3 hold four MPIs, of which PrivateRsa uses the first three
				// (d, p, q); every other algorithm holds one, the secret x.
				int count = Algorithm == 1 || Algorithm == 2 || Algorithm == 3 ? 4 : 1;
				for (int index = 0, position = 0; index < count; index++) {
					// Each MPI is a 2-byte big-endian bit count and then (bits + 7) / 8 bytes: a
					// 1023-bit value takes 128 bytes, so position moves on by 130.
					int bits = plain[position] << 8 | plain[position + 1];
					int length = (bits + 7) / 8;
					values.Add(StringUtil2.subArray(plain, position + 2, length));
					position += 2 + length;
				}
				secretValues = values;
				return true;
			} catch (Exception ex) when (ex is CryptographicException || ex is IndexOutOfRangeException || ex is ArgumentException) {
				return false;
			}
		}

		/// <summary>
		/// Reads the bytes as an unsigned big-endian number, the way MPIs are stored.
		/// </summary>
		private static BigInteger Number(object value) { return new BigInteger((byte[])value, true, true); }

		private RSA PrivateRsa() {
			byte[] modulus = (byte[])Values[0];
			// RSAParameters needs D as long as the modulus, and P, Q, DP, DQ and InverseQ half
			// that length rounded up; a 256-byte modulus gives 128.
			int half = (modulus.Length + 1) / 2;
			BigInteger d = Number(secretValues[0]);
			BigInteger p = Number(secretValues[1]);
			BigInteger q = Number(secretValues[2]);
			RSAParameters parameters = new RSAParameters();
			parameters.Modulus = modulus;
			parameters.Exponent = (byte[])Values[1];
			parameters.D = Pad((byte[])secretValues[0], modulus.Length);
			parameters.P = Pad(p.ToByteArray(true, true), half);
			parameters.Q = Pad(q.ToByteArray(true, true), half);
			// The CRT exponents are not among the stored values, so they are derived: d mod (p -
			// 1) and d mod (q - 1).
			parameters.DP = Pad((d % (p - 1)).ToByteArray(true, true), half);
			parameters.DQ = Pad((d % (q - 1)).ToByteArray(true, true), half);
			// For prime p, q^(p-2) mod p is the inverse of q modulo p, which is what InverseQ
			// holds.
			parameters.InverseQ = Pad(BigInteger.ModPow(q, p - 2, p).ToByteArray(true, true), half);
			return RSA.Create(parameters);
		}

		/// <summary>Signs the digest; returns the signature values (one for RSA, r and s for DSA).</summary>
		internal ObjectList Sign(byte[] digest, int hashAlgorithm) {
			ObjectList result = new ObjectList();
			// Sign accepts RSA algorithms 1 and 3; algorithm 2 is taken only by Decrypt.
			if (Algorithm == 1 || Algorithm == 3) {
				using (RSA rsa = PrivateRsa()) {
					result.Add(rsa.SignHash(digest, PgpUtilities.HashName(hashAlgorithm), RSASignaturePadding.Pkcs1));
				}
				return result;
			}
			if (Algorithm == 17) {
				// The digest is cut to QLength() bytes before signing.
				int q = QLength();
				DSAParameters parameters = PublicDsa().ExportParameters(false);
				parameters.X = Pad((byte[])secretValues[0], q);
				using (DSA dsa = DSA.Create(parameters)) {
					// The fixed-field format returns r and s, each padded to q bytes, so the
					// result is split at q.
					byte[] value = dsa.CreateSignature(StringUtil2.subArray(digest, 0, Math.Min(q, digest.Length)), DSASignatureFormat.IeeeP1363FixedFieldConcatenation);
					result.Add(StringUtil2.subArray(value, 0, q));
					result.Add(StringUtil2.subArray(value, q, q));
				}
				return result;
			}
			throw new ArchiveException(127, "Unsupported public key algorithm: " + PgpUtilities.kF(Algorithm) + ".");
		}

		/// <summary>Decrypts the encrypted session key values to the PKCS #1 message inside them.</summary>
		internal byte[] Decrypt(ObjectList values) {
			if (Algorithm == 1 || Algorithm == 2) {
				using (RSA rsa = PrivateRsa()) {
					// The ciphertext MPI can lack leading zero bytes, so it is padded back to the
					// modulus length before decrypting.
					return rsa.Decrypt(Pad((byte[])values[0], ((byte[])Values[0]).Length), RSAEncryptionPadding.Pkcs1);
				}
			}
			if (Algorithm == 16 || Algorithm == 20) {
				BigInteger p = Number(Values[0]);
				BigInteger x = Number(secretValues[0]);
				// Multiplying by c1^(p-1-x) divides c2 by c1^x, because c1^(p-1) is 1 modulo p.
				BigInteger m = Number(values[1]) * BigInteger.ModPow(Number(values[0]), p - 1 - x, p) % p;
				byte[] padded = Pad(m.ToByteArray(true, true), ((byte[])Values[0]).Length);
				// PKCS #1 v1.5 type 2 is 00 02, at least eight nonzero padding bytes, then 00, so
				// the first zero at or after index 2 must sit at index 10 or later.
				int separator = Array.IndexOf(padded, (byte)0, 2);
				if (padded[0] != 0 || padded[1] != 2 || separator < 10) {
					throw new ArchiveException(130, "The session key could not be decrypted.");
				}
				return StringUtil2.subArray(padded, separator + 1, padded.Length - separator - 1);
			}
			throw new ArchiveException(127, "Unsupported public key algorithm: " + PgpUtilities.kF(Algorithm) + ".");
		}

		public override string ToString() {
			// base.ToString fills sb, which this method then extends and returns.
			base.ToString();
			if (label.Length > 0) {
				sb.H("\r\n\tLabel: ");
				sb.H(label);
			}
			sb.H("\r\n\tProtected: ");
			sb.H(usage != 0 ? "True" : "False");
			return sb.i();
		}
	}
}
