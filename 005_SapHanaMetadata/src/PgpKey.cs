/*
 * Reads OpenPGP key packets, removing armor first when needed, and groups them into blocks that
 * each start at a primary key packet, with user IDs, attributes, subkeys and their signatures
 * attached. One block is then selected by key ID, fingerprint or user ID text, and queries and
 * operations work on that block. Signing and session-key decryption pick a key with a secret,
 * unlock it with a passphrase from the options handler, and call that key's own sign or decrypt.
 * Encryption and verification use public keys.
 */
using System.Collections.Generic;

namespace SapHana.Metadata {
	/// <summary>
	/// An OpenPGP key of PgpProcessor (the "PacketHeader" its code names): one or more
	/// transferable keys (primary key, user IDs, subkeys, revocations) read from key data, and
	/// selected by L (a user ID or key ID, or "*" for every key in the data; W picks the key with an
	/// ID). q tells a usable secret key, G a public key to encrypt to, Hb an ID of the key; K/n/i
	/// give the preferred hash, symmetric and compression algorithms, J/t the signing key's
	/// algorithm and size, H the features; v signs, O fills a one-pass signature, u checks a
	/// signature, W(packet) encrypts and C decrypts a session key; vv is the public key to verify
	/// with and i tells a revoked or expired key. Secret keys are opened with the passphrase that
	/// Hm's handler gives. Key selection: 0 the primary key first, 1 the first subkey, 2 the newest.
	/// </summary>
	internal sealed class PgpKey {
		/// <summary>
		/// One transferable key: the primary key packet and everything that followed it, up to the
		/// next primary key packet.
		/// </summary>
		private sealed class KeyBlock {
			internal SignatureVerifier Primary;
			internal readonly List<UserIdEntry> UserIds = new List<UserIdEntry>();
			internal readonly List<AttributeEntry> Attributes = new List<AttributeEntry>();
			internal readonly List<SubkeyEntry> Subkeys = new List<SubkeyEntry>();
			internal readonly List<RevocationEntry> Revocations = new List<RevocationEntry>();
		}

		private readonly string selector;
		private readonly List<KeyBlock> blocks = new List<KeyBlock>();
		/// <summary>
		/// The selected block. It is null when nothing matched, which makes most queries return
		/// null, false or 0 and the operations throw.
		/// </summary>
		private KeyBlock block;
		private IPgpOptions options;

		/// <summary>Reads the keys in key data (binary or armored) for the selector.</summary>
		public PgpKey(string selector, byte[] keyData, int length) {
			this.selector = selector ?? "";
			ObjectList packets = new ObjectList();
			// When pm accepts the first byte, the data is read as armor and its decoded body is
			// parsed; otherwise the bytes are parsed as packets directly.
			if (length > 0 && PgpUtilities.pm(keyData[0])) {
				PgpArmorReader armor = new PgpArmorReader();
				TextBuffer text = new TextBuffer();
				text.L(keyData, length);
				armor.m(text, false);
				PacketUtilities.H(packets, armor.C(), armor.D());
			} else {
				PacketUtilities.H(packets, keyData, length);
			}
			Read(packets);
			// The first block that Selected accepts wins. "*" matches no block there and falls
			// back to the first block; an empty selector selects none.
			block = blocks.Find(Selected) ?? (blocks.Count > 0 && this.selector == "*" ? blocks[0] : null);
		}

		private PgpKey(string selector, KeyBlock block, IPgpOptions options) {
			this.selector = selector;
			this.block = block;
			this.options = options;
			blocks.Add(block);
		}

		private void Read(ObjectList packets) {
			KeyBlock current = null;
			// The latest user ID, attribute or subkey entry, to which the signature packets that
			// follow are attached; each primary key packet resets it.
			object owner = null;
			foreach (PgpObjectBase packet in packets) {
				int tag = packet.P();
				if (tag == 5 || tag == 6) {
					current = new KeyBlock();
					current.Primary = (SignatureVerifier)packet;
					blocks.Add(current);
					owner = null;
				} else if (current == null) {
					continue;
				} else if (tag == 13) {
					UserIdEntry entry = new UserIdEntry();
					entry.SetUserId((UserIdPacket)packet);
					current.UserIds.Add(entry);
					owner = entry;
				} else if (tag == 17) {
					AttributeEntry entry = new AttributeEntry();
					entry.SetAttributeHeader((AttributeHeader)packet);
					current.Attributes.Add(entry);
					owner = entry;
				} else if (tag == 7 || tag == 14) {
					SubkeyEntry entry = new SubkeyEntry();
					entry.SetKeyVerifier((SignatureVerifier)packet);
					current.Subkeys.Add(entry);
					owner = entry;
				} else if (tag == 2) {
					KeyPacket signature = (KeyPacket)packet;
					// A 0x20 signature directly after the primary key becomes a revocation; other
					// signatures in that position are dropped.
					if (owner == null && signature.O() == 0x20) {
						RevocationEntry revocation = new RevocationEntry();
						revocation.SetRevocation(current.Primary, signature);
						current.Revocations.Add(revocation);
					} else if (owner is UserIdEntry) {
						// A user ID signature counts as a self-signature when its issuer ID equals
						// the primary key ID and its type is 0x10 to 0x13; any other becomes a
						// certification.
						bool self = Same(signature.z(), current.Primary.KeyId()) && signature.O() >= 0x10 && signature.O() <= 0x13;
						if (self) {
							((UserIdEntry)owner).SetKey(signature, 1);
						} else {
							((UserIdEntry)owner).AddCertification(signature, signature.O());
						}
					} else if (owner is AttributeEntry) {
						((AttributeEntry)owner).AddSignature(signature);
					} else if (owner is SubkeyEntry) {
						// Under a subkey, a 0x18 signature is stored as its binding; any other
						// becomes a certification.
						if (signature.O() == 0x18) {
							((SubkeyEntry)owner).SetPrimaryKey(signature);
						} else {
							((SubkeyEntry)owner).AddCertification(signature);
						}
					}
				}
			}
		}

		/// <summary>
		/// Compares byte by byte; null arrays or different lengths count as unequal.
		/// </summary>
		private static bool Same(byte[] a, byte[] b) {
			if (a == null || b == null || a.Length != b.Length) {
				return false;
			}
			for (int index = 0; index < a.Length; index++) {
				if (a[index] != b[index]) {
					return false;
				}
			}
			return true;
		}

		private bool Selected(KeyBlock candidate) {
			// Matches first on the key or subkey ID, then on a case-insensitive substring of any
			// user ID text.
			if (selector.Length == 0 || selector == "*") {
				return false;
			}
			if (Contains(candidate, selector)) {
				return true;
			}
			foreach (UserIdEntry entry in candidate.UserIds) {
				if (entry.GetUserIdText().IndexOf(selector, System.StringComparison.OrdinalIgnoreCase) >= 0) {
					return true;
				}
			}
			return false;
		}

		private static bool IdMatches(SignatureVerifier key, string keyId) {
			// Spaces are removed, letters upper-cased and a 0x prefix dropped. At least eight
			// characters are needed, and they must match the end of the key ID hex or the whole
			// fingerprint hex; for example "0x1234 abcd" becomes "1234ABCD", which must end the
			// key ID hex.
			string id = (keyId ?? "").Replace(" ", "").ToUpperInvariant();
			if (id.StartsWith("0X")) {
				id = id.Substring(2);
			}
			string full = key.KeyIdHex();
			TextBuffer fingerprint = new TextBuffer();
			TextBuffer hex = new TextBuffer();
			key.e(fingerprint);
			PgpUtilities.KU(fingerprint.q(), fingerprint.u(), hex);
			return id.Length >= 8 && (full.EndsWith(id) || hex.i() == id);
		}

		private static IEnumerable<SignatureVerifier> Keys(KeyBlock candidate) {
			// The primary key comes first, then the subkeys in packet order.
			yield return candidate.Primary;
			foreach (SubkeyEntry entry in candidate.Subkeys) {
				yield return entry.GetKeyVerifier();
			}
		}

		private static bool Contains(KeyBlock candidate, string keyId) {
			foreach (SignatureVerifier key in Keys(candidate)) {
				if (IdMatches(key, keyId)) {
					return true;
				}
			}
			return false;
		}

		private SignatureVerifier Find(string keyId) {
			if (block == null) {
				return null;
			}
			foreach (SignatureVerifier key in Keys(block)) {
				if (IdMatches(key, keyId)) {
					return key;
				}
			}
			return null;
		}

		public string L() { return selector; }

		public bool Hb(string keyId) { return block != null && Contains(block, keyId); }

		public PgpKey W(string keyId) {
			KeyBlock found = blocks.Find(candidate => Contains(candidate, keyId));
			return found == null ? null : new PgpKey(keyId, found, options);
		}

		public PgpKey vv() { return block == null ? null : this; }

		public void Hm(IPgpOptions handler) { options = handler; }

		/// <summary>
		/// A usable secret key means a signing key or at least one decryption key, either of which
		/// has a secret.
		/// </summary>
		public bool q() { return SigningKey(0) != null || DecryptionKeys().Count > 0; }

		public bool G() { return EncryptionKey(0) != null; }

		private UserIdEntry PrimaryUserId() { return block == null || block.UserIds.Count == 0 ? null : block.UserIds[0]; }

		/// <summary>True when the key, or its subkey with the ID, is revoked or has expired.</summary>
		public bool i(string keyId) {
			if (block == null) {
				return false;
			}
			foreach (RevocationEntry revocation in block.Revocations) {
				if (revocation.IsKeyRevocation()) {
					return true;
				}
			}
			UserIdEntry user = PrimaryUserId();
			// Expiration is in seconds after the primary key's y() value and is compared in
			// milliseconds with Rf(); 0 means no expiration. For example, 86400 expires 86,400,000
			// after y().
			long expiration = user == null ? 0 : user.GetExpirationSeconds();
			if (expiration > 0 && PgpUtilities.Rf() > block.Primary.y() + expiration * 1000L) {
				return true;
			}
			// Only subkeys whose ID matches keyId are checked here; a revoked primary key was
			// already caught above, whatever keyId is.
			foreach (SubkeyEntry entry in block.Subkeys) {
				if (IdMatches(entry.GetKeyVerifier(), keyId) && (entry.HasRevocationSignature() || entry.IsExpired())) {
					return true;
				}
			}
			return false;
		}

		/// <summary>Writes the preferred algorithms this library runs, or the supported list.</summary>
		private void Preferences(TextBuffer target, int kind, byte[] supported) {
			UserIdEntry user = PrimaryUserId();
			TextBuffer preferred = new TextBuffer();
			if (user != null) {
				if (kind == 0) {
					user.WriteSignatureData(preferred);
				} else if (kind == 1) {
					user.WriteKeyData(preferred);
				} else {
					user.WriteCompressionPreferences(preferred);
				}
			}
			// The user's preferred IDs are kept in their own order, but only those in supported.
			// When none remain, or there is no user ID, the whole supported list is written
			// instead.
			int start = target.u();
			for (int index = 0; index < preferred.u(); index++) {
				if (PgpUtilities.KW(supported, preferred.HT(index))) {
					target.F(preferred.HT(index));
				}
			}
			if (target.u() == start) {
				target.m(supported);
			}
		}

		public void K(TextBuffer target) { Preferences(target, 0, PgpUtilities.L()); }

		public void n(TextBuffer target) { Preferences(target, 1, PgpUtilities.W()); }

		public void i(TextBuffer target) { Preferences(target, 2, new byte[] { 1, 2, 3, 0 }); }

		public int H() {
			UserIdEntry user = PrimaryUserId();
			return user == null ? 0 : user.GetKeyBits();
		}

		public int J() {
			KeyTypeVerifier key = SigningKey(2);
			return key == null ? 0 : key.Algorithm;
		}

		public int t() {
			KeyTypeVerifier key = SigningKey(2);
			return key == null ? 0 : key.O();
		}

		private static bool Usable(SubkeyEntry entry, int flags) {
			// A flag value of 0 counts as no restriction; otherwise at least one bit of flags must
			// be set.
			int keyFlags = entry.GetKeyAlgorithmId();
			return !entry.HasRevocationSignature() && !entry.IsExpired() && (keyFlags == 0 || (keyFlags & flags) != 0);
		}

		private KeyTypeVerifier SigningKey(int method) {
			if (block == null) {
				return null;
			}
			KeyTypeVerifier primary = block.Primary as KeyTypeVerifier;
			// The primary key is a candidate only when it has a secret and can sign.
			if (primary != null && (!primary.HasSecret() || !primary.CanSign())) {
				primary = null;
			}
			KeyTypeVerifier chosen = null;
			foreach (SubkeyEntry entry in block.Subkeys) {
				KeyTypeVerifier key = entry.GetKeyVerifier() as KeyTypeVerifier;
				// Among usable subkeys the first one wins, except with method 2, where a later
				// subkey with a larger y() replaces it.
				if (key != null && key.HasSecret() && key.CanSign() && Usable(entry, 0x02) && (chosen == null || (method == 2 && key.y() > chosen.y()))) {
					chosen = key;
				}
			}
			// Method 0 prefers the primary key, and other methods prefer the chosen subkey; for
			// example, with both present, method 1 returns the first usable subkey.
			return method == 0 ? primary ?? chosen : chosen ?? primary;
		}

		private SignatureVerifier EncryptionKey(int method) {
			if (block == null) {
				return null;
			}
			// No secret is needed to encrypt; subkeys are filtered the same way, using the mask
			// 0x0C.
			SignatureVerifier primary = block.Primary.CanEncrypt() ? block.Primary : null;
			SignatureVerifier chosen = null;
			foreach (SubkeyEntry entry in block.Subkeys) {
				SignatureVerifier key = entry.GetKeyVerifier();
				if (key.CanEncrypt() && Usable(entry, 0x0C) && (chosen == null || (method == 2 && key.y() > chosen.y()))) {
					chosen = key;
				}
			}
			return method == 0 ? primary ?? chosen : chosen ?? primary;
		}

		private List<KeyTypeVerifier> DecryptionKeys() {
			List<KeyTypeVerifier> keys = new List<KeyTypeVerifier>();
			if (block == null) {
				return keys;
			}
			foreach (SignatureVerifier key in Keys(block)) {
				KeyTypeVerifier secret = key as KeyTypeVerifier;
				if (secret != null && secret.HasSecret() && secret.CanEncrypt()) {
					keys.Add(secret);
				}
			}
			return keys;
		}

		private void Unlock(KeyTypeVerifier key) {
			// An unlocked key, or an unprotected key that unlocks with an empty passphrase, needs
			// no request. Otherwise the options handler writes the passphrase into the one-element
			// array; without a handler the empty string is tried, and a failed unlock throws.
			if (key.IsUnlocked() || (!key.IsProtected() && key.Unlock(""))) {
				return;
			}
			string[] result = new string[] { "" };
			UserIdEntry user = PrimaryUserId();
			if (options != null) {
				options.RequestPassphrase(user == null ? "" : user.GetUserIdText(), key.KeyIdHex(), result);
			}
			if (!key.Unlock(result[0])) {
				throw new ArchiveException(130, "The passphrase of key " + key.KeyIdHex() + " is not valid.");
			}
		}

		public void O(byte hashAlgorithm, PgpOnePassSignaturePacket packet, int method) {
			KeyTypeVerifier key = SigningKey(method);
			if (key == null) {
				throw new ArchiveException(120, "A signing key was not specified.");
			}
			// Only the public identity of the signing key is needed here, so the key is not
			// unlocked.
			packet.Set(0, hashAlgorithm, key.Algorithm, key.KeyId());
		}

		public void v(PgpCipherState hash, byte hashAlgorithm, KeyPacket signature, int method, bool version3) {
			KeyTypeVerifier key = SigningKey(method);
			if (key == null) {
				throw new ArchiveException(120, "A signing key was not specified.");
			}
			Unlock(key);
			// Begin fills the signature fields and Finish returns the digest from hash; the key
			// signs that digest, and SetValues stores both.
			signature.Begin(0, key.Algorithm, hashAlgorithm, key.KeyId(), version3);
			byte[] digest = signature.Finish(hash);
			signature.SetValues(digest, key.Sign(digest, hashAlgorithm));
		}

		public bool u(KeyPacket signature, string keyId, PgpCipherState hash) {
			// Verification looks only in the selected block, matching keyId as IdMatches does.
			SignatureVerifier key = Find(keyId);
			return key != null && key.Verify(signature, hash);
		}

		public void W(PgpEncryptedKeyPacket packet, int method) {
			SignatureVerifier key = EncryptionKey(method);
			if (key == null) {
				throw new ArchiveException(123, "An encryption key was not specified.");
			}
			// The packet's Message (algorithm, session key and sum) is encrypted for the chosen
			// key, and the result replaces the packet's recipient, algorithm and values.
			packet.SetEncrypted(key.KeyId(), key.Algorithm, key.Encrypt(packet.Message()));
		}

		/// <summary>Decrypts the session key with the secret key the packet names (any, for a hidden recipient).</summary>
		public void C(PgpEncryptedKeyPacket packet) {
			byte[] recipient = packet.F();
			// A recipient ID of eight zero bytes means every decryption key may be tried, and each
			// one's failure is skipped. Otherwise only keys with that ID are tried, and a failure
			// ends the call.
			bool hidden = Same(recipient, new byte[8]);
			foreach (KeyTypeVerifier key in DecryptionKeys()) {
				if (!hidden && !Same(key.KeyId(), recipient)) {
					continue;
				}
				Unlock(key);
				try {
					packet.SetMessage(key.Decrypt(packet.Values()));
					return;
				} catch (System.Security.Cryptography.CryptographicException) {
					if (!hidden) {
						throw new ArchiveException(130, "The session key could not be decrypted.");
					}
				} catch (ArchiveException) {
					if (!hidden) {
						throw;
					}
				}
			}
			// Reached when no key matched the ID or every key tried failed.
			throw new ArchiveException(130, "The required decryption key was not specified.");
		}
	}
}
