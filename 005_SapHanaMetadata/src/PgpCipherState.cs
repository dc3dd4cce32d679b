/*
 * Holds either an incremental hash with its algorithm id or a symmetric cipher set up for one
 * direction. For CFB the cipher is switched to ECB without padding and the feedback is done here,
 * so data can be fed in block-sized pieces with a shorter last piece. Other modes go to the
 * framework transform. The constructor changes the cipher object's Mode and Padding.
 */
using System;
using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>
	/// A running OpenPGP cipher or hash. As a cipher it works in OpenPGP's CFB mode (or a framework
	/// mode) on data given in pieces: encrypt and decrypt take whole blocks until the final call,
	/// which may end in a partial block. As a hash (PgpUtilities.C) it keeps the algorithm id.
	/// </summary>
	internal sealed class PgpCipherState {
		internal IncrementalHash Hash;
		internal int HashAlgorithm;
		private SymmetricAlgorithm cipher;
		private ICryptoTransform blockTransform;
		private ICryptoTransform modeTransform;
		private byte[] register;

		internal PgpCipherState(IncrementalHash hash, int algorithm) {
			Hash = hash;
			HashAlgorithm = algorithm;
		}

		internal PgpCipherState(SymmetricAlgorithm cipher, byte[] iv, bool decrypt, CipherMode mode, PaddingMode padding) {
			this.cipher = cipher;
			int blockBytes = cipher.BlockSize / 8;
			if (mode == CipherMode.CFB) {
				cipher.Mode = CipherMode.ECB;
				cipher.Padding = PaddingMode.None;
				// Encrypting the register with ECB gives the keystream in both directions, so only
				// an encryptor is needed. The IV is cut or zero-padded to one block.
				blockTransform = cipher.CreateEncryptor(cipher.Key, new byte[blockBytes]);
				register = new byte[blockBytes];
				Array.Copy(iv ?? new byte[0], register, Math.Min(blockBytes, iv == null ? 0 : iv.Length));
			} else {
				cipher.Mode = mode;
				cipher.Padding = padding;
				byte[] fullIv = new byte[blockBytes];
				Array.Copy(iv ?? new byte[0], fullIv, Math.Min(blockBytes, iv == null ? 0 : iv.Length));
				modeTransform = decrypt ? cipher.CreateDecryptor(cipher.Key, fullIv) : cipher.CreateEncryptor(cipher.Key, fullIv);
			}
		}

		public byte[] encrypt(byte[] data, int offset, int count, bool final) { return Run(data, offset, count, final, false); }

		public byte[] decrypt(byte[] data, int offset, int count, bool final) { return Run(data, offset, count, final, true); }

		private byte[] Run(byte[] data, int offset, int count, bool final, bool decrypt) {
			// A hash-only state has no cipher.
			if (cipher == null) {
				throw new CryptographicException("Not a cipher.");
			}
			if (modeTransform != null) {
				if (final) {
					return modeTransform.TransformFinalBlock(data, offset, count);
				}
				// TransformBlock may write fewer bytes than it was given, since a decryptor can
				// hold back a block for padding, so the result is cut to the count written.
				byte[] result = new byte[count];
				int written = modeTransform.TransformBlock(data, offset, count, result, 0);
				Array.Resize(ref result, written);
				return result;
			}
			int blockBytes = register.Length;
			// Non-final pieces must be whole blocks so that the register stays aligned. For
			// example, with 16-byte blocks a final call of 40 bytes runs blocks of 16, 16 and 8.
			if (!final && count % blockBytes != 0) {
				throw new CryptographicException("The input data is not a complete block.");
			}
			byte[] output = new byte[count];
			byte[] stream = new byte[blockBytes];
			for (int done = 0; done < count; done += blockBytes) {
				int n = Math.Min(blockBytes, count - done);
				blockTransform.TransformBlock(register, 0, blockBytes, stream, 0);
				for (int i = 0; i < n; i++) {
					output[done + i] = (byte)(data[offset + done + i] ^ stream[i]);
				}
				// The register takes the ciphertext: the input when decrypting, the output when
				// encrypting.
				Array.Copy(decrypt ? data : output, decrypt ? offset + done : done, register, 0, n);
			}
			return output;
		}
	}
}
