/*
 * Maps algorithm names to the framework's cipher, hash and HMAC objects and sets their properties
 * through thin wrappers. Each factory first drops hyphens and underscores and uppercases the name,
 * so "aes-256" and "AES256" match alike; an unknown name raises CryptographicException. Callers
 * set mode, padding, IV and key on the returned object; KeySize through i should come before A,
 * because setting the key size clears a key already set.
 */
using System;
using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>
	/// Creates and sets up the framework's ciphers and hashes by name: Qi a symmetric cipher, Qz a
	/// hash, CreateKeyedHash an HMAC; W/t/A/u/i set mode, IV, key, padding and key size; QP reads a
	/// finished hash; Rk gives random bytes.
	/// </summary>
	internal static class CryptoHelper2 {
		public static SymmetricAlgorithm Qi(string name) {
			string key = (name ?? "").Replace("-", "").Replace("_", "").ToUpperInvariant();
			SymmetricAlgorithm algorithm;
			// Prefixes are tested in this order because "DESEDE" also starts with "DES"; moving
			// the DES test up would turn Triple DES names into single DES.
			if (key.StartsWith("AES") || key.StartsWith("RIJNDAEL")) {
				algorithm = Aes.Create();
			} else if (key.StartsWith("3DES") || key.StartsWith("TRIPLEDES") || key.StartsWith("DESEDE")) {
				algorithm = TripleDES.Create();
			} else if (key.StartsWith("DES")) {
				algorithm = DES.Create();
			} else if (key.StartsWith("RC2")) {
				algorithm = RC2.Create();
			} else {
				throw new CryptographicException("Unsupported symmetric algorithm: " + name);
			}
			// Counts trailing digits: "AES256" gives 3 digits, 256 bits and a key size of 256,
			// while "RC2" gives 2 bits, which the 40-bit floor skips so the default key size
			// stays.
			int digits = 0;
			while (digits < key.Length && char.IsDigit(key[key.Length - 1 - digits])) {
				digits++;
			}
			if (digits > 0 && !(algorithm is TripleDES) && int.TryParse(key.Substring(key.Length - digits), out int bits) && bits >= 40) {
				algorithm.KeySize = bits;
			}
			return algorithm;
		}

		public static void W(SymmetricAlgorithm algorithm, CipherMode mode) { algorithm.Mode = mode; }

		public static void t(SymmetricAlgorithm algorithm, byte[] iv) { algorithm.IV = iv; }

		public static void A(SymmetricAlgorithm algorithm, byte[] key) { algorithm.Key = key; }

		public static void u(SymmetricAlgorithm algorithm, PaddingMode padding) { algorithm.Padding = padding; }

		public static void i(SymmetricAlgorithm algorithm, int keySize) { algorithm.KeySize = keySize; }

		public static HashAlgorithm Qz(string name) {
			switch ((name ?? "").Replace("-", "").Replace("_", "").ToUpperInvariant()) {
			case "MD5": return MD5.Create();
			// A bare "SHA" is read as SHA-1.
			case "SHA": case "SHA1": return SHA1.Create();
			case "SHA256": return SHA256.Create();
			case "SHA384": return SHA384.Create();
			case "SHA512": return SHA512.Create();
			default: throw new CryptographicException("Unsupported hash algorithm: " + name);
			}
		}

		/// <summary>
		/// Hash is available only once the hash has been finished.
		/// </summary>
		public static byte[] QP(HashAlgorithm hash) { return hash.Hash; }

		/// <summary>
		/// A new array from a cryptographically strong generator.
		/// </summary>
		public static byte[] Rk(int count) { return RandomNumberGenerator.GetBytes(count); }

		public static KeyedHashAlgorithm CreateKeyedHash(string name) {
			switch ((name ?? "").Replace("-", "").Replace("_", "").ToUpperInvariant()) {
			case "HMACMD5": return new HMACMD5();
			case "HMACSHA1": return new HMACSHA1();
			case "HMACSHA256": return new HMACSHA256();
			case "HMACSHA384": return new HMACSHA384();
			case "HMACSHA512": return new HMACSHA512();
			default: throw new CryptographicException("Unsupported keyed hash algorithm: " + name);
			}
		}

		public static void SetKey(KeyedHashAlgorithm hash, byte[] key) { hash.Key = key; }
	}
}
