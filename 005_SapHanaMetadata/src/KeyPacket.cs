/*
 * Reads, writes and checks one OpenPGP signature packet. ReadBody fills the fields from the packet
 * body and WriteBody writes them back in the same layout; for version 4 the hashed and unhashed
 * subpacket areas are kept as raw bytes and searched again on each getter call. Signing runs
 * Begin, then Finish over the hashed data to get the digest, then SetValues. W rebuilds the hash
 * that a certification covers and hands it, together with this packet, to the key's Verify. The
 * getters reach checkData, either directly or through Subpacket.
 */
using System;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP signature packet (tag 2), version 3 or 4. O is the signature type, i the hash
	/// algorithm, X and hO the public-key algorithm, z the issuer key ID, hp the creation time (ms),
	/// hh the key expiration (s), ha the key flags, hl the features, e/t/q the preferred hash,
	/// symmetric and compression algorithms, hX the revocation reason, hW the signature value,
	/// hV tells whether the signature is still in force. W(key, target) checks a certification.
	/// </summary>
	internal sealed class KeyPacket : PgpObjectBase {
		private int version = 4;
		private int signatureType;
		private int keyAlgorithm;
		private int hashAlgorithm = 8;
		private long created;
		private byte[] issuer = new byte[8];
		/// <summary>
		/// The version 4 subpacket areas as stored in the packet, length prefixes included; both
		/// stay empty for version 3.
		/// </summary>
		private byte[] hashed = new byte[0];
		private byte[] unhashed = new byte[0];
		/// <summary>
		/// The first two bytes of the signed digest, which Matches compares against.
		/// </summary>
		private byte[] left16 = new byte[2];
		private ObjectList values = new ObjectList();

		public KeyPacket() {
			setPacketTag(2);
		}

		public int O() { checkData(); return signatureType; }

		public int i() { checkData(); return hashAlgorithm; }

		public new int X() { checkData(); return keyAlgorithm; }

		public int hO() { return X(); }

		public byte[] z() {
			checkData();
			byte[] sub = Subpacket(16);
			// The issuer subpacket is used when it is present with at least 8 bytes; otherwise the
			// issuer field, which version 3 packets and Begin set, is used.
			return sub != null && sub.Length >= 8 ? sub : issuer;
		}

		public long hp() {
			checkData();
			byte[] sub = Subpacket(2);
			// Creation time in milliseconds: the subpacket's four-byte seconds value, or the
			// version 3 field, multiplied by 1000.
			return (sub != null && sub.Length >= 4 ? Number(sub, 0, 4) : created) * 1000L;
		}

		public uint hh() {
			byte[] sub = Subpacket(9);
			return sub != null && sub.Length >= 4 ? (uint)Number(sub, 0, 4) : 0u;
		}

		public int ha() {
			byte[] sub = Subpacket(27);
			return sub != null && sub.Length > 0 ? sub[0] : 0;
		}

		public int hl() {
			byte[] sub = Subpacket(30);
			return sub != null && sub.Length > 0 ? sub[0] : 0;
		}

		public void e(TextBuffer target) { Preferences(21, target); }

		public void t(TextBuffer target) { Preferences(11, target); }

		public void q(TextBuffer target) { Preferences(22, target); }

		public string hX() {
			byte[] sub = Subpacket(29);
			return sub == null || sub.Length < 1 ? "" : Encoding.UTF8.GetString(sub, 1, sub.Length - 1);
		}

		public byte[] hW() {
			checkData();
			TextBuffer data = new TextBuffer();
			for (int index = 0; index < values.Count; index++) {
				byte[] value = (byte[])values[index];
				data.L(value, value.Length);
			}
			return data.q();
		}

		/// <summary>False once the signature expiration time (if any) has passed.</summary>
		public bool hV() {
			byte[] sub = Subpacket(3);
			long seconds = sub != null && sub.Length >= 4 ? Number(sub, 0, 4) : 0;
			// The expiration counts seconds after creation, and 0 means none: created at 1,000 s
			// with 3,600 s set, the signature holds until 4,600,000 ms.
			return seconds == 0 || PgpUtilities.Rf() < hp() + seconds * 1000L;
		}

		internal ObjectList Values() { checkData(); return values; }

		private void Preferences(int type, TextBuffer target) {
			byte[] sub = Subpacket(type);
			if (sub != null) {
				target.L(sub, sub.Length);
			}
		}

		private static long Number(byte[] data, int offset, int count) {
			long value = 0;
			for (int index = 0; index < count; index++) {
				// Big-endian: the bytes 00 00 01 00 give 256.
				value = value << 8 | data[offset + index];
			}
			return value;
		}

		/// <summary>The data of the first subpacket of the type, hashed ones first; null when absent.</summary>
		private byte[] Subpacket(int type) {
			checkData();
			return Find(hashed, type) ?? Find(unhashed, type);
		}

		private static byte[] Find(byte[] area, int type) {
			int position = 0;
			while (position < area.Length) {
				int length = area[position++];
				// A first byte below 192 is the length itself, 192 to 254 starts a two-byte
				// length, and 255 is followed by a four-byte length; C5 10 gives ((197-192) << 8)
				// + 16 + 192 = 1488.
				if (length >= 192 && length < 255) {
					length = ((length - 192) << 8) + area[position++] + 192;
				} else if (length == 255) {
					length = (int)Number(area, position, 4);
					position += 4;
				}
				// A zero or overrunning length ends the search with null rather than reading past
				// the area.
				if (length <= 0 || position + length > area.Length) {
					return null;
				}
				// The length includes the type byte, whose top bit is masked off so that a
				// subpacket matches either way; the data returned is the length minus that byte.
				if ((area[position] & 0x7F) == type) {
					byte[] data = new byte[length - 1];
					Array.Copy(area, position + 1, data, 0, data.Length);
					return data;
				}
				position += length;
			}
			return null;
		}

		private static void AddSubpacket(TextBuffer area, int type, byte[] data) {
			WriteLength(area, data.Length + 1);
			area.F(type);
			area.L(data, data.Length);
		}

		protected internal override void ReadBody() {
			version = readInt(1);
			TextBuffer buffer = new TextBuffer();
			if (version == 3) {
				// A one-byte field is read and dropped; WriteBody writes 5 in its place.
				readInt(1);
				signatureType = readInt(1);
				created = readInt(4) & 0xFFFFFFFFL;
				readRemaining(buffer, 8);
				issuer = buffer.q();
				keyAlgorithm = readInt(1);
				hashAlgorithm = readInt(1);
			} else {
				signatureType = readInt(1);
				keyAlgorithm = readInt(1);
				hashAlgorithm = readInt(1);
				readRemaining(buffer, readInt(2));
				hashed = buffer.q();
				buffer = new TextBuffer();
				readRemaining(buffer, readInt(2));
				unhashed = buffer.q();
			}
			buffer = new TextBuffer();
			readRemaining(buffer, 2);
			left16 = buffer.q();
			values = new ObjectList();
			// The listed algorithms carry two values and all others carry one; the count only
			// decides how many readMpi calls follow.
			int count = keyAlgorithm == 17 || keyAlgorithm == 19 || keyAlgorithm == 22 || keyAlgorithm == 16 || keyAlgorithm == 20 ? 2 : 1;
			for (int index = 0; index < count; index++) {
				values.Add(readMpi());
			}
		}

		protected internal override void WriteBody(TextBuffer output) {
			output.F(version);
			if (version == 3) {
				output.F(5);
				output.F(signatureType);
				L(output, (int)created, 4);
				output.L(issuer, 8);
				output.F(keyAlgorithm);
				output.F(hashAlgorithm);
			} else {
				output.F(signatureType);
				output.F(keyAlgorithm);
				output.F(hashAlgorithm);
				L(output, hashed.Length, 2);
				output.L(hashed, hashed.Length);
				L(output, unhashed.Length, 2);
				output.L(unhashed, unhashed.Length);
			}
			output.L(left16, 2);
			for (int index = 0; index < values.Count; index++) {
				WriteMpi(output, (byte[])values[index]);
			}
		}

		/// <summary>Sets up a new signature of the type by the key (hashed: creation time and issuer).</summary>
		internal void Begin(int type, int keyAlgorithm, int hashAlgorithm, byte[] keyId, bool v3) {
			version = v3 ? 3 : 4;
			signatureType = type;
			this.keyAlgorithm = keyAlgorithm;
			this.hashAlgorithm = hashAlgorithm;
			// In hV, Rf is compared with millisecond times, so dividing by 1000 stores whole
			// seconds, as the packet format holds them.
			created = PgpUtilities.Rf() / 1000L;
			issuer = keyId;
			TextBuffer area = new TextBuffer();
			TextBuffer time = new TextBuffer();
			L(time, (int)created, 4);
			AddSubpacket(area, 2, time.q());
			AddSubpacket(area, 16, keyId);
			// Version 3 keeps the time and issuer in fixed fields, so its hashed area stays empty;
			// setDirty marks the body as changed.
			hashed = v3 ? new byte[0] : area.q();
			unhashed = new byte[0];
			setDirty();
		}

		/// <summary>Adds the signature trailer to the hash of the signed data and returns the digest.</summary>
		internal byte[] Finish(PgpCipherState hash) {
			checkData();
			TextBuffer trailer = new TextBuffer();
			if (version == 3) {
				trailer.F(signatureType);
				L(trailer, (int)created, 4);
			} else {
				trailer.F(4);
				trailer.F(signatureType);
				trailer.F(keyAlgorithm);
				trailer.F(hashAlgorithm);
				L(trailer, hashed.Length, 2);
				trailer.L(hashed, hashed.Length);
				// The length is taken before the last six bytes, so it counts from the version
				// through the hashed area: a 10-byte hashed area gives 6 + 10 = 16.
				int length = trailer.u();
				trailer.F(4);
				trailer.F(0xFF);
				L(trailer, length, 4);
			}
			PgpUtilities.K(hash, trailer.q(), trailer.u());
			return hash.Hash.GetHashAndReset();
		}

		internal bool Matches(byte[] digest) {
			checkData();
			// Only two bytes are compared, so a match only lets a full verification go ahead,
			// while a mismatch rejects the digest cheaply.
			return digest.Length >= 2 && digest[0] == left16[0] && digest[1] == left16[1];
		}

		internal void SetValues(byte[] digest, ObjectList signatureValues) {
			left16 = new byte[] { digest[0], digest[1] };
			values = signatureValues;
			setDirty();
		}

		/// <summary>Checks this certification of target (a user ID, attribute or subkey) made by key.</summary>
		public bool W(SignatureVerifier key, PgpObjectBase target) {
			PgpCipherState hash = PgpUtilities.C(i());
			key.HashKey(hash);
			// A subkey binding hashes the signing key first and then the target key; when target
			// is the signing key itself, the key is hashed once.
			if (target is SignatureVerifier && target != key) {
				((SignatureVerifier)target).HashKey(hash);
			} else if (target is UserIdPacket || target is AttributeHeader) {
				byte[] body = target.Body();
				if (version == 4) {
					TextBuffer prefix = new TextBuffer();
					// For version 4, the body is preceded by a one-byte marker, which differs for
					// user IDs and attributes, and by its four-byte length; version 3 hashes the
					// body alone.
					prefix.F(target is UserIdPacket ? 0xB4 : 0xD1);
					L(prefix, body.Length, 4);
					PgpUtilities.K(hash, prefix.q(), prefix.u());
				}
				PgpUtilities.K(hash, body, body.Length);
			}
			return key.Verify(this, hash);
		}

		public override string ToString() {
			base.ToString();
			sb.H("\r\n\tVersion: ");
			sb.v(version);
			sb.H("\r\n\tSignature Type: ");
			sb.v(signatureType);
			sb.H("\r\n\tPublic Key Algorithm: ");
			sb.H(PgpUtilities.kF(keyAlgorithm));
			sb.H("\r\n\tHash Algorithm: ");
			sb.H(PgpUtilities.kX(hashAlgorithm));
			sb.H("\r\n\tIssuer: ");
			PgpUtilities.KU(z(), 8, sb);
			return sb.i();
		}
	}
}
