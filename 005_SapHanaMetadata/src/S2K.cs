using System;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP string-to-key specifier: simple (0), salted (1) or iterated and salted (3). A new
	/// one is iterated and salted with SHA-256, a random salt and 65536 hashed bytes.
	/// </summary>
	internal sealed class S2K {
		internal int Type = 3;
		internal int Hash = 8;
		internal byte[] Salt = RandomNumberGenerator.GetBytes(8);
		internal int Count = 0x60;

		internal void Set(int type, int hash, byte[] salt, int count) {
			Type = type;
			Hash = hash;
			Salt = salt;
			Count = count;
		}

		internal byte[] Derive(string passphrase, int keyLength) {
			byte[] pass = Encoding.UTF8.GetBytes(passphrase ?? "");
			byte[] input = new byte[(Type == 1 || Type == 3 ? 8 : 0) + pass.Length];
			if (input.Length > pass.Length) {
				Array.Copy(Salt, input, 8);
			}
			Array.Copy(pass, 0, input, input.Length - pass.Length, pass.Length);
			long total = Type == 3 ? Math.Max((long)(16 + (Count & 15)) << ((Count >> 4) + 6), input.Length) : input.Length;
			byte[] key = new byte[keyLength];
			for (int done = 0, round = 0; done < keyLength; round++) {
				using (IncrementalHash hash = IncrementalHash.CreateHash(PgpUtilities.HashName(Hash))) {
					hash.AppendData(new byte[round]);
					for (long left = total; left > 0 && input.Length > 0; left -= input.Length) {
						hash.AppendData(input, 0, (int)Math.Min(left, input.Length));
					}
					byte[] digest = hash.GetHashAndReset();
					int n = Math.Min(digest.Length, keyLength - done);
					Array.Copy(digest, 0, key, done, n);
					done += n;
				}
			}
			return key;
		}

		/// <summary>Sets the key made from the passphrase (keyLength bytes) into target.</summary>
		public void deriveKey(BufferState target, string passphrase, int keyLength) {
			target.i(Derive(passphrase, keyLength));
		}

		public override string ToString() {
			return "Type " + Type + ", Hash " + PgpUtilities.kX(Hash) + (Type == 3 ? ", Count " + Count : "");
		}
	}
}
