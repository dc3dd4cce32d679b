/*
 * Reads and writes an encrypted packet body whose payload goes through a CFB cipher behind a
 * random prefix, where the prefix's last two bytes repeat the two before them. Decrypt, or
 * PrepareEncrypt on the write side, must run first. It sets keyBytes, the direction flag and the
 * cipher, which is then re-created with an IV taken from bytes 2 to keyBytes+1 of the prefix
 * ciphertext. Whole-packet work uses DecryptTo or EncryptSegment. Streaming uses ProcessInput to
 * fill outputBuffer from pendingData, then FlushFullBlocks and FlushFinal run outputBuffer through
 * the cipher and hand the result to writeOutput.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
	/// <summary>
	/// This is a symmetrically encrypted data packet.
	/// The data is encrypted in CFB mode while reading/writing.
	/// </summary>
	internal sealed class SymmetricEncryptedDataPacket : BufferedPacketBase
	{
		/// <summary>
		/// Bytes requested per read in ProcessInput; it is also the limit on output that lets
		/// ProcessInput take the final cipher call.
		/// </summary>
		const int READ_SIZE = 131072;

		/// <summary>
		/// Key length in bytes (key bits / 8); the code also uses it as the IV length, as the
		/// prefix length less two, and as the unit that partial lengths are rounded down to.
		/// </summary>
		int keyBytes;

		/// <summary>
		/// Set by the last Decrypt or PrepareEncrypt call; ProcessInput and both flush methods
		/// choose decrypt or encrypt by it.
		/// </summary>
		bool isDecrypt;

		/// <summary>
		/// Cipher shared by every method; it stays unset until Decrypt or PrepareEncrypt runs, so
		/// the streaming methods depend on one of those first.
		/// </summary>
		PgpCipherState cipher;

		/// <summary>
		/// After fixed-size decryption this holds the bytes read past the prefix, and when
		/// encrypting it holds the plain prefix; FlushFullBlocks clears it.
		/// </summary>
		TextBuffer prefixData = new TextBuffer();

		/// <summary>
		/// Streamed input not yet run through the cipher; the part short of a whole multiple of
		/// keyBytes waits for the next ProcessInput.
		/// </summary>
		TextBuffer pendingData = new TextBuffer();

		/// <summary>
		/// Packet body, built by PrepareEncrypt and EncryptSegment or read raw by ReadBody.
		/// </summary>
		TextBuffer encryptedData = new TextBuffer();

		public SymmetricEncryptedDataPacket()
		{
			setPacketTag(9);
		}

		public override int GetFormatCode()
		{
			return 0;
		}

		/// <summary>
		/// Checks the key against the prefix and leaves a cipher set up for the body. The two
		/// ArchiveExceptions thrown inside are caught and wrapped again with code 130.
		/// </summary>
		public void Decrypt(byte[] key, int keyOff, int symAlgo)
		{
			try
			{
				isDecrypt = true;
				// Example: a 128-bit algorithm gives keyBytes = 16, so minLen = 18 and tempLen =
				// 32.
				keyBytes = PgpUtilities.getKeySize(symAlgo) / 8;
				// Create the cipher directly.
				cipher = PgpUtilities.createCipher(symAlgo, key, new byte[keyBytes], true, CipherMode.CFB, PaddingMode.None);

				// The prefix is one block of random data plus two check bytes.
				int minLen = keyBytes + 2;
				int tempLen = (keyBytes * 2);
				byte[] tempBytes = new byte[tempLen];

				// Dynamic packets take the prefix from the input stream; others copy it from the
				// body bytes already held.
				if (isDynamic())
				{
					// Decrypt enough data to get the prefix.
					int n = readBytes(tempBytes, tempLen);
					// A short read shrinks tempLen to the bytes actually read, and the length
					// check below then decides.
					tempLen = PgpUtilities.min(tempLen, n);
				}
				else
				{
					// Decrypt enough data to get the prefix.
					tempLen = PgpUtilities.min(tempLen, getDataLen());
					PgpUtilities.copyBytes(getBodyBytes(), 0, tempBytes, 0, tempLen);
				}

				// With fewer than keyBytes + 2 bytes the check bytes cannot be compared.
				if (tempLen < minLen)
				{
					throw new ArchiveException(130, "Not enough data.");
				}

				TextBuffer decrypted = new TextBuffer();
				byte[] temp = cipher.decrypt(tempBytes, 0, tempLen, false);
				// With keyBytes = 16 the check below compares decrypted byte 15 with 17 and byte
				// 14 with 16, so a wrong key almost surely fails.
				decrypted.setBytes(temp);

				// The last two bytes of the prefix repeat the two bytes before them.
				if (decrypted.byteAt(minLen - 3) != decrypted.byteAt(minLen - 1) ||
				   decrypted.byteAt(minLen - 4) != decrypted.byteAt(minLen - 2))
				{
					throw new ArchiveException(130, "The key is invalid.");
				}

				// Resynchronize the cipher after the random prefix.
				cipher = PgpUtilities.createCipher(symAlgo, key, StringUtil2.subArray(tempBytes, 2, keyBytes), true, CipherMode.CFB, PaddingMode.None);

				// Keeps the bytes read beyond the prefix: with tempLen 32 and minLen 18, 14 remain
				// after the discard.
				prefixData.copyFrom(tempBytes, tempLen);

				// Discard the prefix.
				prefixData.discard(minLen);

				// In dynamic mode those bytes start pendingData, so ProcessInput runs them through
				// the cipher together with the rest of the stream.
				if (isDynamic())
				{
					pendingData.appendBuffer(prefixData);
					prefixData.clear();
				}
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		/// <summary>
		/// Runs Decrypt, then decrypts the body after the keyBytes + 2 prefix bytes in one final
		/// call and replaces output's contents with the result. For example, a 100-byte body with
		/// keyBytes 16 decrypts 82 bytes starting at offset 18.
		/// </summary>
		public void DecryptTo(byte[] key, int keyOff, int symAlgo, TextBuffer output)
		{
			try
			{
				Decrypt(key, keyOff, symAlgo);
				output.setBytes(cipher.decrypt(getBodyBytes(), keyBytes + 2, getDataLen() - keyBytes - 2, true));
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		/// <summary>
		/// Builds the encrypted prefix into encryptedData and leaves a re-created cipher ready for
		/// the payload. It must come before EncryptSegment or any streamed write.
		/// </summary>
		public void PrepareEncrypt(byte[] key, int keyOff, int symAlgo)
		{
			try
			{
				isDecrypt = false;
				keyBytes = PgpUtilities.getKeySize(symAlgo) / 8;

				// Create the random prefix; its last two bytes repeat the two before them.
				TextBuffer prefix = new TextBuffer();
				// With keyBytes 16 the prefix is 18 random bytes, and bytes 17 and 16 become
				// copies of bytes 15 and 14, which is the same pairing Decrypt checks.
				PgpUtilities.fillRandom(prefix, keyBytes + 2);
				prefix.setByteAt(prefix.getLength() - 1, prefix.byteAt(prefix.getLength() - 3));
				prefix.setByteAt(prefix.getLength() - 2, prefix.byteAt(prefix.getLength() - 4));
				prefixData.appendBuffer(prefix);

				cipher = PgpUtilities.createCipher(symAlgo, key, new byte[keyBytes], false, CipherMode.CFB, PaddingMode.None);
				// encryptedData is replaced rather than appended to, so the body starts with the
				// prefix ciphertext.
				encryptedData.setBytes(cipher.encrypt(prefixData.toBytes(), 0, prefixData.getLength(), true));
				// The IV is ciphertext bytes 2 to keyBytes+1, the same slice Decrypt uses to
				// resynchronize.
				cipher = PgpUtilities.createCipher(symAlgo, key, StringUtil2.subArray(encryptedData.toBytes(), 2, keyBytes), false, CipherMode.CFB, PaddingMode.None);
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		/// <summary>
		/// Encrypts the first dataLen bytes of data in one final call and appends them after the
		/// prefix made by PrepareEncrypt.
		/// </summary>
		public void EncryptSegment(byte[] key, int keyOff, int symAlgo, byte[] data, int dataLen)
		{
			try
			{
				PrepareEncrypt(key, keyOff, symAlgo);
				encryptedData.appendAll(cipher.encrypt(data, 0, dataLen, true));
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		/// <summary>
		/// Each call resets outputLen, reads up to READ_SIZE bytes into pendingData, and moves the
		/// cipher result into outputBuffer.
		/// </summary>
		protected internal override void ProcessInput()
		{
			outputPos = 0;
			outputLen = 0;
			byte[] buffer = new byte[READ_SIZE];
			// isLast is taken before the read, and it also becomes true when the base reports no
			// current length left.
			bool isLast = !hasMoreInput();
			int n = readBytes(buffer, READ_SIZE);
			if (!isLast && getCurrentLen() == 0)
			{
				isLast = true;
			}
			if (n > 0)
			{
				pendingData.append(buffer, n);
			}
			if (pendingData.getLength() > 0)
			{
				try
				{
					// Rounds down to a multiple of keyBytes: 100 pending bytes with keyBytes 16
					// give 96, and 4 wait for the next call.
					int blockLen = pendingData.getLength() / keyBytes * keyBytes;
					TextBuffer processed = new TextBuffer();
					// On the last input everything pending goes through one final call; outputLen
					// is zero here, so only blockLen is compared with READ_SIZE.
					if (isLast && blockLen + outputLen < READ_SIZE)
					{
						if (isDecrypt)
						{
							processed.setBytes(cipher.decrypt(pendingData.toBytes(), 0, pendingData.getLength(), true));
						}
						else
						{
							processed.setBytes(cipher.encrypt(pendingData.toBytes(), 0, pendingData.getLength(), true));
						}
						pendingData.clear();
						PgpUtilities.copyBytes(processed.toBytes(), 0, outputBuffer, outputLen, processed.getLength());
						outputLen += processed.getLength();
					}
					else
					{
						// Otherwise only blockLen bytes go through the cipher and the rest stay in
						// pendingData.
						if (isDecrypt)
						{
							processed.setBytes(cipher.decrypt(pendingData.toBytes(), 0, blockLen, false));
						}
						else
						{
							processed.setBytes(cipher.encrypt(pendingData.toBytes(), 0, blockLen, false));
						}
						pendingData.discard(blockLen);
						PgpUtilities.copyBytes(processed.toBytes(), 0, outputBuffer, outputLen, processed.getLength());
						outputLen += blockLen;
					}
				}
				catch (Exception f)
				{
					throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
				}
			}
		}

		/// <summary>
		/// Sends the whole-multiple part of outputBuffer through the cipher to writeOutput, then
		/// moves the leftover bytes to the front for the next round or FlushFinal.
		/// </summary>
		protected internal override void FlushFullBlocks()
		{
			// A held prefix is dropped here without being written.
			if (prefixData.getLength() > 0)
			{
				prefixData.clear();
			}
			// Example: outputLen 40 with keyBytes 16 sends out 32 bytes and keeps 8.
			int blockLen = outputLen / keyBytes * keyBytes;
			if (blockLen > 0)
			{
				byte[] processed;
				try
				{
					if (isDecrypt)
					{
						processed = cipher.decrypt(outputBuffer, 0, blockLen, false);
					}
					else
					{
						processed = cipher.encrypt(outputBuffer, 0, blockLen, false);
					}
				}
				catch (Exception f)
				{
					throw new ArchiveException(f, 123, PgpUtilities.getRes(123));
				}
				writeOutput(processed, blockLen);
			}
			outputLen -= blockLen;
			PgpUtilities.copyBytes(outputBuffer, blockLen, outputBuffer, 0, outputLen);
		}

		/// <summary>
		/// Passes whatever is left in outputBuffer through one final cipher call and writes the
		/// result; when outputLen is zero an empty buffer still goes through.
		/// </summary>
		protected internal override void FlushFinal()
		{
			TextBuffer processed = new TextBuffer();
			try
			{
				TextBuffer remaining = new TextBuffer();
				if (outputLen > 0)
				{
					remaining.append(outputBuffer, outputLen);
				}
				if (isDecrypt)
				{
					processed.setBytes(cipher.decrypt(remaining.toBytes(), 0, remaining.getLength(), true));
				}
				else
				{
					processed.setBytes(cipher.encrypt(remaining.toBytes(), 0, remaining.getLength(), true));
				}
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 123, PgpUtilities.getRes(123));
			}
			writeOutput(processed.toBytes(), processed.getLength());
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			// A fixed-length write with no encrypted body fails with code 113.
			if (!isWritingDynamic() && encryptedData.getLength() <= 0)
			{
				throw new ArchiveException(113, PgpUtilities.getRes(113));
			}
			output.append(encryptedData.toBytes(), encryptedData.getLength());
		}

		protected internal override void ReadBody()
		{
			// Cleared first so the body read replaces rather than extends earlier contents.
			encryptedData.clear();
			readRemaining(encryptedData, -1);
		}

		/// <summary>
		/// Adds to the base class's sb text. Dynamic packets show only a marker plus, when read
		/// dynamically, the current length; other packets show their body bytes.
		/// </summary>
		public override string ToString()
		{
			base.ToString();
			sb.Append("\r\n\tEncrypted Data: ");
			if (isDynamic() || isWritingDynamic())
			{
				sb.Append("[Dynamic Data]");
				if (isDynamic())
				{
					sb.Append(", len = ");
					sb.Append(getCurrentLen());
				}
			}
			else
			{
				PgpUtilities.ExpByteToStr(getBodyBytes(), getDataLen(), sb);
			}
			return sb.toText();
		}
	}
}
