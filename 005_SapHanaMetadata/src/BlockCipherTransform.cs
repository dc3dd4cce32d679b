/*
 * Runs a subclass's one-block cipher step over whole messages in ECB, CBC, CFB or OFB mode.
 * TransformBlock and TransformFinalBlock pass blocks to Block in order, and Block chains each
 * block through register. The final call pads or unpads, then resets register to the IV for the
 * next message. Padded decryption holds back the last block of each call, because only the final
 * call may strip its padding.
 */
using System;
using System.Security.Cryptography;

namespace SapHana.Metadata {
	/// <summary>
	/// Block cipher transform over one block operation: the subclass's wT enciphers bhk in place.
	/// Handles the ECB, CBC, CFB and OFB modes and the padding; bhh and bhi are the reuse and
	/// multiple-block flags, bhm the mode. BlockCipherDecryptTransform builds the decrypting side on the same loop.
	/// </summary>
	internal abstract class BlockCipherTransform : ICryptoTransform {
		protected internal bool bhh;
		protected internal bool bhi;
		protected internal byte[] bhk;
		protected internal CipherMode bhm;
		private readonly PaddingMode padding;
		private readonly int blockSize;
		private readonly byte[] iv;
		/// <summary>
		/// Chaining value: the previous ciphertext block in CBC and CFB, or the last key-stream
		/// block in OFB. It starts as a copy of iv.
		/// </summary>
		private byte[] register;
		private byte[] held;
		private readonly bool decrypting;

		protected BlockCipherTransform(byte[] iv, int blockBytes, int outputBytes, CipherMode mode, PaddingMode padding, int feedbackSize) : this(iv, blockBytes, outputBytes, mode, padding, feedbackSize, false) {
		}

		internal BlockCipherTransform(byte[] iv, int blockBytes, int outputBytes, CipherMode mode, PaddingMode padding, int feedbackSize, bool decrypting) {
			// CFB and OFB run only with full-block feedback: with 16-byte blocks, feedbackSize
			// must be 128.
			if (mode == CipherMode.CTS || ((mode == CipherMode.CFB || mode == CipherMode.OFB) && feedbackSize != blockBytes * 8)) {
				throw new CryptographicException("Unsupported cipher mode.");
			}
			blockSize = blockBytes;
			bhm = mode;
			this.padding = padding;
			this.decrypting = decrypting;
			// A shorter IV is zero-filled to the block size and a longer one is cut; a null IV
			// gives all zeros.
			this.iv = new byte[blockBytes];
			if (iv != null) {
				Array.Copy(iv, this.iv, Math.Min(iv.Length, blockBytes));
			}
			bhk = new byte[blockBytes];
			Reset();
		}

		protected abstract void wT();

		public int InputBlockSize { get { return blockSize; } }

		public int OutputBlockSize { get { return blockSize; } }

		public bool CanTransformMultipleBlocks { get { return bhi; } }

		public bool CanReuseTransform { get { return bhh; } }

		private void Reset() {
			register = (byte[])iv.Clone();
			held = null;
		}

		private bool Padded { get { return padding != PaddingMode.None && (bhm == CipherMode.ECB || bhm == CipherMode.CBC); } }

		/// <summary>One block from input to output in the current mode.</summary>
		private void Block(byte[] input, int offset, byte[] output, int outputOffset, int count) {
			byte[] source = new byte[blockSize];
			Array.Copy(input, offset, source, 0, count);
			switch (bhm) {
			case CipherMode.ECB:
			case CipherMode.CBC:
				Array.Copy(source, bhk, blockSize);
				if (bhm == CipherMode.CBC && !decrypting) {
					for (int i = 0; i < blockSize; i++) bhk[i] ^= register[i];
				}
				wT();
				// Decrypting CBC XORs the deciphered block with the previous ciphertext, then
				// keeps this block's ciphertext as the next chaining value.
				if (bhm == CipherMode.CBC && decrypting) {
					for (int i = 0; i < blockSize; i++) bhk[i] ^= register[i];
					register = source;
				} else if (bhm == CipherMode.CBC) {
					Array.Copy(bhk, register, blockSize);
				}
				Array.Copy(bhk, 0, output, outputOffset, count);
				break;
			default:
				// Stream modes encipher the register to get key stream and XOR it with the data.
				// OFB chains the key stream and CFB chains the ciphertext, which is the input when
				// decrypting and the output when encrypting.
				Array.Copy(register, bhk, blockSize);
				wT();
				for (int i = 0; i < count; i++) output[outputOffset + i] = (byte)(bhk[i] ^ source[i]);
				if (bhm == CipherMode.OFB) {
					Array.Copy(bhk, register, blockSize);
				} else {
					Array.Copy(decrypting ? source : output, decrypting ? 0 : outputOffset, register, 0, count);
				}
				break;
			}
		}

		public int TransformBlock(byte[] input, int offset, int count, byte[] output, int outputOffset) {
			int written = 0;
			// Example with 16-byte blocks and 48 input bytes: a held block is emitted first, the
			// next 32 bytes are decrypted, and the last 16 become the new held block, so 48 bytes
			// are written. count must be a whole number of blocks.
			if (decrypting && Padded) {
				if (held != null) {
					Block(held, 0, output, outputOffset, blockSize);
					written += blockSize;
				}
				held = new byte[blockSize];
				Array.Copy(input, offset + count - blockSize, held, 0, blockSize);
				count -= blockSize;
			}
			for (int done = 0; done < count; done += blockSize) {
				Block(input, offset + done, output, outputOffset + written, blockSize);
				written += blockSize;
			}
			return written;
		}

		public byte[] TransformFinalBlock(byte[] input, int offset, int count) {
			byte[] data;
			if (!decrypting && Padded) {
				// With 16-byte blocks, 20 bytes get 12 pad bytes and 32 bytes get a whole extra
				// block of 16, except with Zeros, which adds none.
				int pad = blockSize - count % blockSize;
				if (padding == PaddingMode.Zeros && count % blockSize == 0) {
					pad = 0;
				}
				data = new byte[count + pad];
				Array.Copy(input, offset, data, 0, count);
				for (int i = count; i < data.Length; i++) {
					// PKCS7 repeats the pad length, ISO10126 uses random bytes, and Zeros and
					// ANSIX923 use zeros. The last byte is the pad length in every mode except
					// Zeros.
					data[i] = padding == PaddingMode.PKCS7 ? (byte)pad : padding == PaddingMode.ISO10126 && i < data.Length - 1 ? (byte)RandomNumberGenerator.GetInt32(256) : padding == PaddingMode.Zeros || i < data.Length - 1 ? (byte)0 : (byte)pad;
				}
			} else {
				int heldCount = held == null ? 0 : blockSize;
				data = new byte[heldCount + count];
				if (held != null) {
					Array.Copy(held, data, blockSize);
				}
				Array.Copy(input, offset, data, heldCount, count);
				held = null;
			}
			if (Padded && data.Length % blockSize != 0) {
				throw new CryptographicException("The input data is not a complete block.");
			}
			byte[] result = new byte[data.Length];
			for (int done = 0; done < data.Length; done += blockSize) {
				Block(data, done, result, done, Math.Min(blockSize, data.Length - done));
			}
			Reset();
			if (decrypting && Padded && padding != PaddingMode.Zeros && result.Length > 0) {
				// The last byte gives the pad length, from 1 to blockSize, and that many bytes are
				// cut. Zeros padding is left in place.
				int pad = result[result.Length - 1];
				if (pad < 1 || pad > blockSize) {
					throw new CryptographicException("Padding is invalid and cannot be removed.");
				}
				Array.Resize(ref result, result.Length - pad);
			}
			return result;
		}

		public void Dispose() {
			Array.Clear(bhk, 0, bhk.Length);
		}
	}
}
