// Stand-in in part: cipher modes 4 (CTS), 5 (8-bit OFB) and 9 (XTS) are refused (ArchiveException 1000); the other modes are real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace SapHana.Metadata
{
	/// <summary>
	/// The AES engine behind the CipherWrapper component: W sets the cipher mode (0 CBC, 1 ECB,
	/// 2 OFB, 3 CFB, 6 GCM, 7 8-bit CFB, 8 CTR; 4 CTS, 5 8-bit OFB and 9 XTS are refused), G the
	/// padding (0 PKCS7, 1 zeros, 2 none, 3 ANSI X9.23, 4 ISO 10126), O(key) the key, K the IV or
	/// nonce, P the input. SC encrypts the input into the output (O()); t and m encrypt and decrypt
	/// in pieces (final ends the message, SL drops a message in progress). J, KP, B, z and v are
	/// string and flag settings: they are kept and answered through lr under their own names,
	/// like any "Name=Value" setting.
	/// </summary>
	internal class AesCipherEngine : MimeBase, IDisposable
	{
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private int mode;
		private int padding;
		private byte[] key = new byte[0];
		private byte[] iv = new byte[0];
		private byte[] input = new byte[0];
		private byte[] output = new byte[0];
		private Aes aes;
		private ICryptoTransform transform;
		private bool transformEncrypts;
		private byte[] counter;
		private readonly List<byte> pending = new List<byte>();

		public AesCipherEngine(object owner, object context) : base(context)
		{
		}

		public void W(int value)
		{
			mode = value;
			SL();
		}

		public void G(int value)
		{
			padding = value;
			SL();
		}

		public void O(byte[] value)
		{
			key = value ?? new byte[0];
			SL();
		}

		public void K(byte[] value)
		{
			iv = value ?? new byte[0];
			SL();
		}

		public void P(byte[] value)
		{
			input = value ?? new byte[0];
		}

		public byte[] O()
		{
			return output;
		}

		public void J(string value)
		{
			settings["J"] = value ?? "";
		}

		public void KP(string value)
		{
			settings["KP"] = value ?? "";
		}

		public void B(string value)
		{
			settings["B"] = value ?? "";
		}

		public void z(bool value)
		{
			settings["z"] = value ? "true" : "false";
		}

		public void v(bool value)
		{
			settings["v"] = value ? "true" : "false";
		}

		public string lr(string setting)
		{
			int equals = setting == null ? -1 : setting.IndexOf('=');
			if (equals >= 0)
			{
				settings[setting.Substring(0, equals).Trim()] = setting.Substring(equals + 1);
				return "";
			}
			string value;
			return setting != null && settings.TryGetValue(setting.Trim(), out value) ? value : "";
		}

		/// <summary>Encrypts the whole input as one message into the output.</summary>
		public void SC()
		{
			SL();
			output = t(input, true);
		}

		public byte[] t(byte[] data, bool final)
		{
			return Run(data, final, true);
		}

		public byte[] m(byte[] data, bool final)
		{
			return Run(data, final, false);
		}

		/// <summary>Drops a message in progress, so the next piece starts a new one.</summary>
		public void SL()
		{
			if (transform != null)
			{
				transform.Dispose();
			}
			transform = null;
			counter = null;
			pending.Clear();
		}

		public void Dispose()
		{
			SL();
			if (aes != null)
			{
				aes.Dispose();
			}
			aes = null;
		}

		private Aes Cipher()
		{
			if (key.Length != 16 && key.Length != 24 && key.Length != 32)
			{
				throw new ArchiveException(1000, "The key must be 128, 192 or 256 bits long.");
			}
			if (aes == null)
			{
				aes = Aes.Create();
			}
			aes.Key = key;
			return aes;
		}

		private byte[] Iv(int length)
		{
			if (iv.Length != length)
			{
				throw new ArchiveException(1000, "The IV must be " + length + " bytes long.");
			}
			return iv;
		}

		private byte[] Run(byte[] data, bool final, bool encrypt)
		{
			data = data ?? new byte[0];
			switch (mode)
			{
				case 0:
				case 1:
				case 3:
				case 7:
					return RunBlocks(data, final, encrypt);
				case 2:
				case 8:
					return RunStream(data, final);
				case 6:
					return RunGcm(data, final, encrypt);
				default:
					throw new ArchiveException(1000, "Cipher mode " + mode + " is not supported.");
			}
		}

		private byte[] RunBlocks(byte[] data, bool final, bool encrypt)
		{
			if (transform == null || transformEncrypts != encrypt)
			{
				Aes cipher = Cipher();
				cipher.Mode = mode == 1 ? CipherMode.ECB : mode == 0 ? CipherMode.CBC : CipherMode.CFB;
				cipher.FeedbackSize = mode == 7 ? 8 : 128;
				cipher.Padding = padding == 1 ? PaddingMode.Zeros : padding == 2 ? PaddingMode.None : padding == 3 ? PaddingMode.ANSIX923 : padding == 4 ? PaddingMode.ISO10126 : PaddingMode.PKCS7;
				if (mode != 1)
				{
					cipher.IV = Iv(16);
				}
				SL();
				transform = encrypt ? cipher.CreateEncryptor() : cipher.CreateDecryptor();
				transformEncrypts = encrypt;
			}
			pending.AddRange(data);
			byte[] buffered = pending.ToArray();
			pending.Clear();
			if (final)
			{
				byte[] last = transform.TransformFinalBlock(buffered, 0, buffered.Length);
				SL();
				return last;
			}
			int whole = buffered.Length - buffered.Length % transform.InputBlockSize;
			if (!encrypt && whole == buffered.Length && whole > 0)
			{
				whole -= transform.InputBlockSize;
			}
			for (int index = whole; index < buffered.Length; index++)
			{
				pending.Add(buffered[index]);
			}
			byte[] result = new byte[whole];
			int written = whole == 0 ? 0 : transform.TransformBlock(buffered, 0, whole, result, 0);
			Array.Resize(ref result, written);
			return result;
		}

		/// <summary>OFB and CTR: the data XORed with a key stream of encrypted feedback or counter blocks.</summary>
		private byte[] RunStream(byte[] data, bool final)
		{
			if (counter == null)
			{
				counter = (byte[])Iv(16).Clone();
				pending.Clear();
			}
			Aes cipher = Cipher();
			byte[] result = new byte[data.Length];
			for (int index = 0; index < data.Length; index++)
			{
				if (pending.Count == 0)
				{
					byte[] block = cipher.EncryptEcb(counter, PaddingMode.None);
					if (mode == 2)
					{
						counter = block;
					}
					else
					{
						for (int position = 15; position >= 0 && ++counter[position] == 0; position--)
						{
						}
					}
					pending.AddRange(block);
				}
				result[index] = (byte)(data[index] ^ pending[0]);
				pending.RemoveAt(0);
			}
			if (final)
			{
				SL();
			}
			return result;
		}

		/// <summary>GCM works on whole messages: the pieces are collected and the tag (16 bytes) follows the text.</summary>
		private byte[] RunGcm(byte[] data, bool final, bool encrypt)
		{
			pending.AddRange(data);
			if (!final)
			{
				return new byte[0];
			}
			byte[] message = pending.ToArray();
			pending.Clear();
			using (AesGcm gcm = new AesGcm(Cipher().Key, 16))
			{
				byte[] nonce = Iv(12);
				if (encrypt)
				{
					byte[] result = new byte[message.Length + 16];
					byte[] tag = new byte[16];
					gcm.Encrypt(nonce, message, result.AsSpan(0, message.Length), tag);
					tag.CopyTo(result, message.Length);
					return result;
				}
				if (message.Length < 16)
				{
					throw new ArchiveException(1000, "The data is shorter than a GCM tag.");
				}
				byte[] plain = new byte[message.Length - 16];
				try
				{
					gcm.Decrypt(nonce, message.AsSpan(0, plain.Length), message.AsSpan(plain.Length), plain);
				}
				catch (CryptographicException error)
				{
					throw new ArchiveException(error, 1000, "The GCM tag does not match: " + error.Message);
				}
				return plain;
			}
		}
	}
}
