using System;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Encrypts the persisted OAuth settings: H makes one for a cipher name (AES256, AES256PK,
	/// AES256PKNEW or PASSWORD) and a key; ajg encrypts a text and ajU decrypts one (AES-256 in CBC
	/// mode with a random IV in front, Base64 encoded; the AES key is derived from the given key
	/// with PBKDF2-SHA256), aYh gives the cipher name and aYZ forgets the key. jld is the key of the
	/// PASSWORD cipher, which is used when no key is given.
	/// </summary>
	internal sealed class Encryptor
	{
		public static readonly byte[] jld = SHA256.HashData(Encoding.UTF8.GetBytes(typeof(Encryptor).FullName + ".PASSWORD"));

		private readonly string algorithm;
		private byte[] key;

		private Encryptor(string algorithm, byte[] key)
		{
			this.algorithm = algorithm;
			this.key = key;
		}

		public static Encryptor H(string algorithm, string key)
		{
			byte[] salt = Encoding.UTF8.GetBytes("OAuthSettings:" + algorithm);
			byte[] derived = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key ?? ""), salt, 10000, HashAlgorithmName.SHA256, 32);
			return new Encryptor(algorithm, derived);
		}

		public string aYh()
		{
			return algorithm;
		}

		public string ajg(string text)
		{
			using (Aes aes = Aes.Create())
			{
				aes.Key = key;
				aes.GenerateIV();
				byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
				byte[] cipher = aes.EncryptCbc(plain, aes.IV);
				byte[] result = new byte[aes.IV.Length + cipher.Length];
				Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
				Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
				return Convert.ToBase64String(result);
			}
		}

		/// <summary>The decrypted text; text that cannot be decrypted with this key gives an error.</summary>
		public string ajU(string text)
		{
			try
			{
				byte[] data = Convert.FromBase64String(text ?? "");
				using (Aes aes = Aes.Create())
				{
					aes.Key = key;
					byte[] iv = new byte[16];
					Buffer.BlockCopy(data, 0, iv, 0, 16);
					byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv);
					return Encoding.UTF8.GetString(plain);
				}
			}
			catch (Exception e) when (e is FormatException || e is CryptographicException || e is ArgumentException)
			{
				throw ErrorFactory.i("CredentialsException", "Can't decrypt the OAuthSettings file correctly, please specify the valid encryption key.", new object[0]);
			}
		}

		public void aYZ()
		{
			if (key != null)
			{
				Array.Clear(key, 0, key.Length);
				key = null;
			}
		}
	}
}
