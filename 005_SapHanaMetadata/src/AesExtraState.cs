using System.Collections.Generic;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
	/// <summary>
	/// The WinZip AES keys of an archive: Derive gives the encryption key, the authentication key
	/// and the two-byte password check for a password, salt and strength (1, 2, 3 for 128, 192,
	/// 256 bits), by PBKDF2-HMAC-SHA1 with 1000 rounds, kept per password and salt so an archive's
	/// entries do not derive them again. Transform applies AES in counter mode (a little-endian
	/// counter from 1) in place.
	/// </summary>
	internal sealed class AesExtraState
	{
		private readonly Dictionary<string, byte[]> keys = new Dictionary<string, byte[]>();

		public static int KeyLength(int strength)
		{
			return 8 + 8 * strength;
		}

		public static int SaltLength(int strength)
		{
			return 4 + 4 * strength;
		}

		public byte[] Derive(byte[] password, byte[] salt, int strength)
		{
			string id = System.Convert.ToBase64String(password) + ":" + System.Convert.ToBase64String(salt) + ":" + strength;
			lock (keys)
			{
				if (!keys.TryGetValue(id, out byte[] derived))
				{
					derived = Rfc2898DeriveBytes.Pbkdf2(password, salt, 1000, HashAlgorithmName.SHA1, 2 * KeyLength(strength) + 2);
					keys[id] = derived;
				}
				return derived;
			}
		}

		/// <summary>
		/// AES-CTR over a stream of bytes; Transform continues where the last call stopped.
		/// </summary>
		internal sealed class Counter
		{
			private readonly ICryptoTransform cipher;
			private readonly byte[] counter = new byte[16];
			private readonly byte[] stream = new byte[16];
			private int used = 16;

			public Counter(byte[] key)
			{
				Aes aes = Aes.Create();
				aes.Mode = CipherMode.ECB;
				aes.Padding = PaddingMode.None;
				aes.Key = key;
				cipher = aes.CreateEncryptor();
			}

			public void Transform(byte[] data, int offset, int count)
			{
				for (int index = 0; index < count; index++)
				{
					if (used == 16)
					{
						for (int position = 0; position < 16 && ++counter[position] == 0; position++)
						{
						}
						cipher.TransformBlock(counter, 0, 16, stream, 0);
						used = 0;
					}
					data[offset + index] ^= stream[used++];
				}
			}
		}
	}
}
