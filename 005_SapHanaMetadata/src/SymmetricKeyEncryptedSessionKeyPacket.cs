/*
 * Holds a session key packet that pairs a symmetric algorithm code and an S2K specifier with an
 * optional encrypted session key. DeriveSessionKey turns a pass phrase into a key through the S2K.
 * When encrypted key bytes are present, it then uses that key with a zero IV in CFB mode to
 * decrypt them into the caller's state. WriteBody and ReadBody use the same order: version byte,
 * algorithm byte, S2K, then the encrypted key.
 */
using System;
using System.Security;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
	internal sealed class SymmetricKeyEncryptedSessionKeyPacket : PgpObjectBase
	{
		/// <summary>
		/// The version of this packet.  Only version 4 is supported.
		/// </summary>
		int version;

		/// <summary>
		/// The constructor sets 3, and SetAlgorithm marks the packet dirty only when the value
		/// changes.
		/// </summary>
		byte algorithm;

		S2K s2k = new S2K();

		/// <summary>
		/// When this is empty, DeriveSessionKey returns the derived key itself as the session key.
		/// </summary>
		TextBuffer encryptedKey = new TextBuffer();

		public SymmetricKeyEncryptedSessionKeyPacket()
		{
			setPacketTag(3);
			version = 4;
			algorithm = 3;
		}

		public int GetVersion()
		{
			checkData();
			return version;
		}

		public byte GetAlgorithm()
		{
			checkData();
			return algorithm;
		}

		public void SetAlgorithm(byte alg)
		{
			if (algorithm != alg)
			{
				algorithm = alg;
				setDirty();
			}
		}

		public S2K GetStringToKey()
		{
			checkData();
			return s2k;
		}

		public byte[] GetEncryptedKey()
		{
			checkData();
			return encryptedKey.toBytes();
		}

		public int GetEncryptedKeyLength()
		{
			checkData();
			return encryptedKey.getLength();
		}

		/// <summary>
		/// Derives the key from the pass phrase and, if the packet carries an
		/// encrypted session key, decrypts it into the given state.
		/// </summary>
		public void DeriveSessionKey(string passPhrase, BufferState sessionKey)
		{
			try
			{
				// Fills sessionKey with a key of the algorithm's length.
				GetStringToKey().deriveKey(sessionKey, passPhrase, PgpUtilities.getKeyLength(algorithm));
				if (GetEncryptedKey() != null && GetEncryptedKeyLength() > 0)
				{
					PgpCipherState cipher = PgpUtilities.createCipher(algorithm, sessionKey.getBytes(), new byte[PgpUtilities.getKeySize(algorithm) / 8], true, CipherMode.CFB, PaddingMode.None);
					// Overwrites sessionKey with the decrypted session key.
					sessionKey.setBytes(cipher.decrypt(GetEncryptedKey(), 0, GetEncryptedKeyLength(), true));
				}
			}
			catch (Exception f)
			{
				throw new ArchiveException(f, 130, PgpUtilities.getRes(130));
			}
		}

		protected internal override void WriteBody(TextBuffer output)
		{
			PgpObjectBase.writeInt(output, version, 1);
			// Masked to a single unsigned byte.
			PgpObjectBase.writeInt(output, algorithm & 255, 1);
			PgpObjectBase.writeS2K(output, s2k);
			if (encryptedKey.getLength() >= 0)
			{
				output.append(encryptedKey.toBytes(), encryptedKey.getLength());
			}
		}

		protected internal override void ReadBody()
		{
			version = readInt(1);
			algorithm = (byte)readInt(1);
			readS2K(s2k);
			encryptedKey.clear();
			readRemaining(encryptedKey, -1);
			// The whole body is read before the version check, so an unsupported version raises
			// code 108 only after the body has been read.
			if (version != 4)
			{
				TextBuffer message = new TextBuffer();
				message.appendString("Do not support version ");
				message.appendNumber(version);
				message.appendText(" symmetric key encrypted session key packet.");
				throw new ArchiveException(108, message.toText());
			}
		}

		public override string ToString()
		{
			base.ToString();
			sb.Append("\r\n\tVersion: ");
			sb.Append(GetVersion());
			sb.Append("\r\n\tSymmetric Algorithm: ");
			sb.Append(PgpUtilities.getAlgorithmName(GetAlgorithm()));
			sb.Append("\r\n\tS2K: ");
			sb.Append(s2k.ToString());
			sb.Append("\r\n\tEncrypted Session Key: ");
			PgpUtilities.ExpByteToStr(GetEncryptedKey(), GetEncryptedKeyLength(), sb);
			return sb.toText();
		}
	}
}
