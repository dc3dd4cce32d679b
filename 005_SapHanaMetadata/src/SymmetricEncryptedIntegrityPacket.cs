/*
 * Handles an integrity-protected encrypted packet made of a version byte and then a CFB-encrypted
 * stream. The stream holds a random prefix, the payload, two fixed trailer bytes and a 20-byte
 * digest over everything before the digest. DecryptPacket or InitEncrypt must run first: they set
 * keyBytes, the direction and the cipher, and they start integrityHash. Whole-packet work uses
 * DecryptTo followed by VerifyIntegrity, or EncryptSegment. Streaming uses ProcessInput, which
 * collects cipher output in decryptedData and never releases its last 22 bytes, then
 * FlushFullBlocks and FlushFinal. The digest is fed step by step across these calls, so they must
 * run in order on one instance.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
	/// <summary>
	/// This is a symmetrically encrypted and integrity protected packet.
	/// This packet uses CFB mode while gradually reading/writing data
	/// and ends with a SHA-1 hash of the plain data.
	/// </summary>
	internal sealed class SymmetricEncryptedIntegrityPacket : BufferedPacketBase
	{
		/// <summary>
		/// Bytes requested per read in ProcessInput, and the output limit below which ProcessInput
		/// takes the final cipher call.
		/// </summary>
		const int READ_SIZE = 131072;

		/// <summary>
		/// The constructor sets 1, and ReadBody rejects any other value.
		/// </summary>
		int version;

		int keyBytes;

		bool isDecrypt;

		PgpCipherState cipher;

		/// <summary>
		/// Count of bytes at the front of inputBuffer that have not yet gone through the cipher.
		/// </summary>
		int inputLen;

		/// <summary>
		/// Running digest over the plaintext. It is created by DecryptPacket or InitEncrypt and
		/// finished by VerifyIntegrity, EncryptSegment or FlushFinal.
		/// </summary>
		internal PgpCipherState integrityHash;

		/// <summary>
		/// Body after the version byte, exposed through GetOutput and GetOutputLength.
		/// </summary>
		TextBuffer encryptedData = new TextBuffer();

		/// <summary>
		/// After fixed-size decryption this holds the plaintext read past the prefix, and when
		/// encrypting it holds the plain prefix; FlushFullBlocks sends it out ahead of the first
		/// output.
		/// </summary>
		TextBuffer prefixData = new TextBuffer();

		/// <summary>
		/// Cipher output not yet released. During streaming it keeps the trailing 22 bytes, and
		/// after DecryptTo it holds exactly the 22-byte trailer that VerifyIntegrity checks.
		/// </summary>
		TextBuffer decryptedData = new TextBuffer();

		/// <summary>
		/// Twice READ_SIZE, so a full read fits on top of a carried remainder.
		/// </summary>
		byte[] inputBuffer = new byte[262144];

		public SymmetricEncryptedIntegrityPacket()
		{
			setPacketTag(18);
			version = 1;
			isDecrypt = false;
			keyBytes = 0;
			inputLen = 0;
		}

		public int GetVersion()
		{
			checkData();
			return version;
		}

		public byte[] GetOutput()
		{
			checkData();
			return encryptedData.toBytes();
		}

		public int GetOutputLength()
		{
			checkData();
			return encryptedData.getLength();
		}

		public override int GetFormatCode()
		{
			return 1;
		}

		/// <summary>
		/// Reads the prefix, checks its repeated bytes against the key, and seeds integrityHash
		/// with the minLen decrypted prefix bytes. Unlike the plain packet, the cipher is kept as
		/// created and is not rebuilt with a new IV.
		/// </summary>
		public void DecryptPacket(byte[] key, int keyOff, int symAlgo)
		{
			try
			{
				isDecrypt = true;
				keyBytes = PgpUtilities.getKeySize(symAlgo) / 8;

				// Create the cipher directly.
				cipher = PgpUtilities.createCipher(symAlgo, key, new byte[keyBytes], true, CipherMode.CFB, PaddingMode.None);

				TextBuffer decrypted = new TextBuffer();

				// The prefix is one block of random data plus two check bytes.
				int minLen = keyBytes + 2;
				int tempLen = (keyBytes * 2);
				byte[] tempBytes = new byte[tempLen];

				if (isDynamic())
				{
					// Decrypt enough data to get the prefix.
					int n = readBytes(tempBytes, tempLen);
					// A short first read is topped up in a loop until tempLen bytes arrive, input
					// ends, or a read returns nothing.
					if (n < tempLen && hasMoreInput())
					{
						int total = n;
						byte[] more = new byte[tempLen];
						while (total < tempLen && (hasMoreInput() && n > 0))
						{
							// Each extra read asks only for the bytes still missing.
							n = readBytes(more, tempLen - total);
							if (n <= 0)
							{
								break;
							}
							PgpUtilities.copyBytes(more, 0, tempBytes, total, n);
							total += n;
						}
						n = total;
					}
					// If input runs out early, tempLen drops to what arrived and the length check
					// below decides.
					tempLen = PgpUtilities.min(tempLen, n);
				}
				else
				{
					// Decrypt enough data to get the prefix.
					tempLen = PgpUtilities.min(tempLen, GetOutputLength());
					// Fixed-size packets take the prefix from the stored body.
					PgpUtilities.copyBytes(GetOutput(), 0, tempBytes, 0, tempLen);
				}

				if (tempLen < minLen)
				{
					throw new ArchiveException(130, "Not enough data.");
				}

				byte[] temp = cipher.decrypt(tempBytes, 0, tempLen, false);
				// With keyBytes 16, minLen is 18, and the check compares decrypted byte 15 with 17
				// and byte 14 with 16.
				decrypted.setBytes(temp);

				// The last two bytes of the prefix repeat the two bytes before them.
				if (decrypted.byteAt(minLen - 3) != decrypted.byteAt(minLen - 1) ||
				   decrypted.byteAt(minLen - 4) != decrypted.byteAt(minLen - 2))
				{
					throw new ArchiveException(130, "The key is invalid.");
				}

				integrityHash = PgpUtilities.createDigest(2);
				// Only the minLen prefix bytes are hashed here, and the bytes after them are
				// hashed later with the payload.
				PgpUtilities.updateDigest(integrityHash, decrypted.toBytes(), minLen);

				// Keeps the decrypted bytes past the prefix: with tempLen 32 and minLen 18, 14
				// plaintext bytes remain.
				prefixData.appendBuffer(decrypted);
				prefixData.discard(minLen);

				// In dynamic mode those bytes join decryptedData so ProcessInput releases them in
				// order.
				if (isDynamic())
				{
					decryptedData.appendBuffer(prefixData);
					prefixData.clear();
				}
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		/// <summary>
		/// Decrypts the whole packet into output and hashes everything except the last 22 bytes,
		/// which move to decryptedData for VerifyIntegrity.
		/// </summary>
		public void DecryptTo(byte[] key, int keyOff, int symAlgo, TextBuffer output)
		{
			try
			{
				DecryptPacket(key, keyOff, symAlgo);
				// Skips the bytes DecryptPacket already read: with keyBytes 16 and 14 leftover
				// bytes the offset is 14 + 18 = 32, which equals tempLen.
				int offset = prefixData.getLength() + keyBytes + 2;
				output.appendBuffer(prefixData);
				output.appendAll(cipher.decrypt(GetOutput(), offset, GetOutputLength() - offset, true));

				// The last 22 bytes are the integrity trailer.
				PgpUtilities.updateDigest(integrityHash, output.toBytes(), output.getLength() - 22);
				decryptedData.copyFrom(output.bytesFrom(output.getLength() - 22), 22);
				// Trims the trailer so output ends at the payload.
				output.setLength(output.getLength() - 22);
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		/// <summary>
		/// Sets up encryption: builds a random prefix, creates a zero-IV cipher and starts a fresh
		/// digest. Exceptions here are not wrapped.
		/// </summary>
		public void InitEncrypt(byte[] key, int keyOff, int symAlgo)
		{
			isDecrypt = false;
			keyBytes = PgpUtilities.getKeySize(symAlgo) / 8;

			// Create the random prefix; its last two bytes repeat the two before them.
			TextBuffer prefix = new TextBuffer();
			// With keyBytes 16 the prefix is 18 bytes, and bytes 17 and 16 are copies of bytes 15
			// and 14, which is the pairing DecryptPacket checks.
			PgpUtilities.fillRandom(prefix, keyBytes + 2);
			prefix.setByteAt(prefix.getLength() - 1, prefix.byteAt(prefix.getLength() - 3));
			prefix.setByteAt(prefix.getLength() - 2, prefix.byteAt(prefix.getLength() - 4));
			prefixData.appendBuffer(prefix);

			cipher = PgpUtilities.createCipher(symAlgo, key, new byte[keyBytes], false, CipherMode.CFB, PaddingMode.None);
			integrityHash = PgpUtilities.createDigest(2);
		}

		/// <summary>
		/// Hashes the prefix, the payload and the two trailer bytes, adds the digest after them,
		/// and encrypts the whole plaintext into encryptedData in one final call.
		/// </summary>
		public void EncryptSegment(byte[] key, int keyOff, int symAlgo, byte[] data, int dataLen)
		{
			try
			{
				InitEncrypt(key, keyOff, symAlgo);
				PgpUtilities.updateDigest(integrityHash, prefixData.toBytes(), prefixData.getLength());
				PgpUtilities.updateDigest(integrityHash, data, dataLen);

				byte[] trailer = new byte[2];
				trailer[0] = 0xd3;
				trailer[1] = 0x14;
				// The trailer bytes go into the digest as well, matching what VerifyIntegrity
				// hashes before comparing.
				PgpUtilities.hashBytes(integrityHash, trailer, 2);

				BufferState plain = new BufferState();
				plain.append(prefixData.toBytes(), prefixData.getLength());
				plain.append(data, dataLen);
				plain.append(trailer, 2);
				// The digest is written into plain after the trailer bytes, which completes the 22
				// trailing bytes.
				PgpUtilities.finishDigest(integrityHash, plain);

				encryptedData.setBytes(cipher.encrypt(plain.getBytes(), 0, plain.getLength(), true));
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		/// <summary>
		/// Checks that decryptedData holds 22 bytes starting with the two fixed bytes, and that the
		/// last 20 equal the digest once those two bytes are hashed. Any other length or start
		/// counts as modified and raises code 123; on success decryptedData is emptied.
		/// </summary>
		public void VerifyIntegrity()
		{
			bool modified = true;
			if (decryptedData.getLength() == 22 && decryptedData.byteAt(0) == 0xd3 && decryptedData.byteAt(1) == 0x14)
			{
				try
				{
					// 22 - 20 = 2, so only the two fixed bytes are hashed.
					PgpUtilities.hashBytes(integrityHash, decryptedData.toBytes(), decryptedData.getLength() - 20);
				}
				catch (Exception f)
				{
					throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
				}
				// Drops the fixed bytes so only the 20 stored digest bytes are compared.
				decryptedData.discard(2);
				BufferState digest = new BufferState();
				PgpUtilities.finishDigest(integrityHash, digest);
				modified = !digest.matches(decryptedData.toBytes(), decryptedData.getLength());
			}
			if (modified)
			{
				throw new ArchiveException(123, "The decrypted data was modified.");
			}
			decryptedData.clear();
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			// The version byte is written before the length check, so it reaches output even when
			// the write then fails with code 113.
			PgpObjectBase.writeInt(output, version, 1);
			if (!isWritingDynamic() && encryptedData.getLength() <= 0)
			{
				throw new ArchiveException(113, PgpUtilities.getRes(113));
			}
			output.append(encryptedData.toBytes(), encryptedData.getLength());
		}

		protected internal override void ReadBody()
		{
			// Only version 1 reads the body; any other version raises code 108 with the number in
			// the message.
			version = readInt(1);
			if (version == 1)
			{
				encryptedData.clear();
				readRemaining(encryptedData, -1);
				return;
			}
			TextBuffer message = new TextBuffer();
			message.appendString("Do not support version ");
			message.appendNumber(version);
			message.appendText(" symmetrically encrypted integrity protected data packet.");
			throw new ArchiveException(108, message.toText());
		}

		/// <summary>
		/// Reads input, runs whole multiples of keyBytes through the cipher into decryptedData,
		/// then moves all but the last 22 held bytes into outputBuffer and the digest.
		/// </summary>
		protected internal override void ProcessInput()
		{
			outputPos = 0;
			outputLen = 0;
			byte[] buffer = new byte[READ_SIZE];
			bool isLast = !hasMoreInput();
			int n = 0;
			// Repeats until input ends, a read returns nothing, or more than 22 bytes are held, so
			// something beyond the trailer window is ready.
			do
			{
				n = readBytes(buffer, READ_SIZE);
				if (!isLast && getCurrentLen() == 0)
				{
					isLast = true;
				}
				if (n > 0)
				{
					PgpUtilities.copyBytes(buffer, 0, inputBuffer, inputLen, n);
					inputLen += n;
				}
				if (inputLen > 0)
				{
					try
					{
						// Example: inputLen 50 with keyBytes 16 processes 48 bytes and shifts 2 to
						// the front of inputBuffer.
						int blockLen = inputLen / keyBytes * keyBytes;
						// On the last input everything held goes through a final call and
						// inputBuffer empties.
						if (isLast && blockLen + outputLen < READ_SIZE)
						{
							if (isDecrypt)
							{
								decryptedData.appendAll(cipher.decrypt(inputBuffer, 0, inputLen, true));
							}
							else
							{
								decryptedData.appendAll(cipher.encrypt(inputBuffer, 0, inputLen, true));
							}
							inputLen = 0;
						}
						else
						{
							if (isDecrypt)
							{
								decryptedData.appendAll(cipher.decrypt(inputBuffer, 0, blockLen, false));
							}
							else
							{
								decryptedData.appendAll(cipher.encrypt(inputBuffer, 0, blockLen, false));
							}
							if (blockLen < inputLen)
							{
								PgpUtilities.copyBytes(inputBuffer, blockLen, inputBuffer, 0, inputLen - blockLen);
								inputLen -= blockLen;
							}
							else
							{
								inputLen = 0;
							}
						}
					}
					catch (Exception f)
					{
						throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
					}
				}
			}
			while (!isLast && (decryptedData.getLength() <= 22 && n > 0));

			// Hold back the last 22 bytes, they may be the integrity trailer.
			if (decryptedData.getLength() > 22)
			{
				// Example: with 100 bytes held, 78 go to outputBuffer and the digest and 22 stay.
				PgpUtilities.copyBytes(decryptedData.toBytes(), 0, outputBuffer, outputLen, decryptedData.getLength() - 22);
				outputLen = outputLen + (decryptedData.getLength() - 22);
				try
				{
					PgpUtilities.updateDigest(integrityHash, decryptedData.toBytes(), decryptedData.getLength() - 22);
				}
				catch (CryptographicException f)
				{
					throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
				}
				decryptedData.discard(decryptedData.getLength() - 22);
			}
		}

		/// <summary>
		/// Sends the whole-multiple part of the held prefix (on the first call only) plus
		/// outputBuffer out, hashing it before the cipher call, and moves the rest to the front of
		/// outputBuffer.
		/// </summary>
		protected internal override void FlushFullBlocks()
		{
			TextBuffer combined = new TextBuffer();
			byte[] data = outputBuffer;
			int dataLen = outputLen;
			if (prefixData.getLength() > 0)
			{
				combined.append(prefixData.toBytes(), prefixData.getLength());
				prefixData.clear();
				combined.append(outputBuffer, outputLen);
				data = combined.toBytes();
				dataLen = combined.getLength();
			}
			// Example: an 18-byte prefix plus 40 output bytes makes 58; with keyBytes 16, 48 bytes
			// go out and 10 are kept.
			int blockLen = dataLen / keyBytes * keyBytes;
			if (blockLen > 0)
			{
				byte[] processed;
				try
				{
					PgpUtilities.updateDigest(integrityHash, data, blockLen);
					if (isDecrypt)
					{
						processed = cipher.decrypt(data, 0, blockLen, false);
					}
					else
					{
						processed = cipher.encrypt(data, 0, blockLen, false);
					}
				}
				catch (Exception f)
				{
					throw new ArchiveException(f, 123, PgpUtilities.getRes(123));
				}
				writeOutput(processed, blockLen);
			}
			outputLen = dataLen - blockLen;
			PgpUtilities.copyBytes(data, blockLen, outputBuffer, 0, outputLen);
		}

		/// <summary>
		/// Hashes what remains, appends the two fixed bytes (also hashed) and then the digest, and
		/// passes all of it through one final cipher call before writing.
		/// </summary>
		protected internal override void FlushFinal()
		{
			TextBuffer processed = new TextBuffer();
			try
			{
				BufferState remaining = new BufferState();
				if (outputLen > 0)
				{
					remaining.append(outputBuffer, outputLen);
					PgpUtilities.updateDigest(integrityHash, outputBuffer, outputLen);
				}
				byte[] trailer = new byte[2];
				trailer[0] = 0xd3;
				trailer[1] = 0x14;
				PgpUtilities.hashBytes(integrityHash, trailer, 2);
				remaining.append(trailer, 2);
				PgpUtilities.finishDigest(integrityHash, remaining);
				if (isDecrypt)
				{
					processed.setBytes(cipher.decrypt(remaining.getBytes(), 0, remaining.getLength(), true));
				}
				else
				{
					processed.setBytes(cipher.encrypt(remaining.getBytes(), 0, remaining.getLength(), true));
				}
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 123, PgpUtilities.getRes(123));
			}
			writeOutput(processed.toBytes(), processed.getLength());
		}

		/// <summary>
		/// Adds the version and then the body to the base class's sb text, showing only a marker
		/// for dynamic packets.
		/// </summary>
		public override string ToString()
		{
			base.ToString();
			sb.Append("\r\n\tVersion: ");
			sb.Append(GetVersion());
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
				PgpUtilities.ExpByteToStr(GetOutput(), GetOutputLength(), sb);
			}
			return sb.toText();
		}
	}
}
