/*
 * Decrypts one WinZip AES zip entry as it is read. The constructor consumes the salt and the
 * password check and sets up the counter cipher and the HMAC. Read passes on decrypted data, and
 * reaching the end of the data checks the trailing authentication code once.
 */
using System;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads a WinZip AES encrypted zip entry: the salt and the two-byte password check come
	/// first (a wrong password fails there), then the encrypted data, then ten bytes of
	/// HMAC-SHA1, checked at the end.
	/// </summary>
	internal sealed class AesDecryptStream : ContentStream
	{
		private readonly ContentStream source;
		private readonly AesExtraState.Counter counter;
		private readonly IncrementalHash mac;
		private long remaining;
		private bool verified;

		public AesDecryptStream(ContentStream source, byte[] password, int strength, long compressedSize, AesExtraState state)
		{
			this.source = source;
			// Strength 1, 2 or 3 gives keys of 16, 24 or 32 bytes and salts of 8, 12 or 16 bytes.
			int keyLength = AesExtraState.KeyLength(strength);
			byte[] salt = ReadFully(AesExtraState.SaltLength(strength));
			byte[] check = ReadFully(2);
			byte[] derived = (state ?? new AesExtraState()).Derive(password, salt, strength);
			// The derived bytes hold the encryption key, then the authentication key, then the two
			// check bytes. For strength 3, the check bytes therefore sit at indexes 64 and 65.
			if (derived[2 * keyLength] != check[0] || derived[2 * keyLength + 1] != check[1])
			{
				throw new ArchiveException(105, "The password supplied is incorrect.");
			}
			counter = new AesExtraState.Counter(derived.AsSpan(0, keyLength).ToArray());
			mac = IncrementalHash.CreateHMAC(HashAlgorithmName.SHA1, derived.AsSpan(keyLength, keyLength).ToArray());
			// What remains is only the encrypted data. For strength 1 and compressedSize 100, that
			// is 100 - 8 - 2 - 10 = 80 bytes.
			remaining = compressedSize - salt.Length - 2 - 10;
			if (remaining < 0)
			{
				throw new ArchiveException(104, "The AES entry is too short.");
			}
		}

		private byte[] ReadFully(int count)
		{
			byte[] data = new byte[count];
			int done = 0;
			while (done < count)
			{
				int read = source.Yr(data, done, count - done);
				if (read <= 0)
				{
					throw new ArchiveException(104, "The AES entry is truncated.");
				}
				done += read;
			}
			return data;
		}

		public override int Read(byte[] array, int offset, int length)
		{
			if (remaining <= 0 || length == 0)
			{
				Verify();
				return 0;
			}
			int read = source.Yr(array, offset, (int)Math.Min(length, remaining));
			if (read <= 0)
			{
				throw new ArchiveException(104, "The AES entry is truncated.");
			}
			// The MAC covers the encrypted bytes, so it must be fed before Transform decrypts them
			// in place.
			mac.AppendData(array, offset, read);
			counter.Transform(array, offset, read);
			remaining -= read;
			return read;
		}

		private void Verify()
		{
			if (verified)
			{
				return;
			}
			verified = true;
			byte[] expected = ReadFully(10);
			byte[] actual = mac.GetHashAndReset();
			for (int index = 0; index < 10; index++)
			{
				if (expected[index] != actual[index])
				{
					throw new ArchiveException(102, "The AES authentication code does not match.");
				}
			}
		}

		public override void Close()
		{
			source.Close();
		}
	}
}
