using System;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Encodes or decodes data in one format: R sets the format (0 none, 1 Base64, 3 URL
	/// encoding, 6 MD5, 7 SHA-1, 8 hex), J the data, oJ runs it (1 decode, 2 encode) and m gives
	/// the result. G marks a character that URL encoding must escape (true) or may keep (false).
	/// </summary>
	internal sealed class DigestCalculator : IDisposable
	{
		private int format;
		private byte[] data = new byte[0];
		private byte[] result = new byte[0];
		private string escaped = "";
		private string kept = "";

		public DigestCalculator(object owner, object context)
		{
		}

		public void R(int value)
		{
			format = value;
		}

		public void J(byte[] value)
		{
			data = value ?? new byte[0];
		}

		public void G(char character, bool escape)
		{
			escaped = escaped.Replace(character.ToString(), "");
			kept = kept.Replace(character.ToString(), "");
			if (escape)
			{
				escaped += character;
			}
			else
			{
				kept += character;
			}
		}

		public void oJ(int action)
		{
			if (action == 1)
			{
				result = Decode();
			}
			else
			{
				result = Encode();
			}
		}

		public byte[] m()
		{
			return result;
		}

		private byte[] Encode()
		{
			switch (format)
			{
				case 1:
					return Encoding.ASCII.GetBytes(Convert.ToBase64String(data));
				case 3:
					StringBuilder text = new StringBuilder();
					foreach (byte b in data)
					{
						char c = (char)b;
						bool plain = (char.IsAsciiLetterOrDigit(c) || "-_.~".IndexOf(c) >= 0 || kept.IndexOf(c) >= 0) && escaped.IndexOf(c) < 0;
						text.Append(plain ? c.ToString() : "%" + b.ToString("X2"));
					}
					return Encoding.ASCII.GetBytes(text.ToString());
				case 6:
					return MD5.HashData(data);
				case 7:
					return SHA1.HashData(data);
				case 8:
					return Encoding.ASCII.GetBytes(Convert.ToHexString(data));
				default:
					return (byte[])data.Clone();
			}
		}

		private byte[] Decode()
		{
			try
			{
				switch (format)
				{
					case 1:
						return Convert.FromBase64String(Encoding.ASCII.GetString(data));
					case 3:
						return Encoding.Latin1.GetBytes(Uri.UnescapeDataString(Encoding.Latin1.GetString(data)));
					case 8:
						return Convert.FromHexString(Encoding.ASCII.GetString(data));
					default:
						return (byte[])data.Clone();
				}
			}
			catch (FormatException e)
			{
				throw new ArchiveException(e, 202, "The data cannot be decoded: " + e.Message);
			}
		}

		public void Dispose()
		{
			data = new byte[0];
			result = new byte[0];
		}
	}
}
