using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The Kerberos exchange of a WS-Trust SPNEGO request: K gives the raw token, and two settings
	/// act on the reply: "ParseAPRep=" takes the server's AP-REP (Base64) and
	/// "DecryptIssuedKey=" opens the issued key (Base64) with the session key and gives it back
	/// Base64 encoded.
	/// </summary>
	internal sealed class SoapTokenBuilder : KerberosAuth
	{
		private static readonly byte[] KerberosOid = { 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x12, 0x01, 0x02, 0x02 };

		public SoapTokenBuilder(object owner, object context) : base(null, context, null)
		{
		}

		public override string lr(string setting)
		{
			string text = setting ?? "";
			if (text.StartsWith("ParseAPRep=", StringComparison.OrdinalIgnoreCase))
			{
				byte[] apRep = Convert.FromBase64String(text.Substring("ParseAPRep=".Length));
				Continue(WrapGssToken(apRep));
				return "";
			}
			if (text.StartsWith("DecryptIssuedKey=", StringComparison.OrdinalIgnoreCase))
			{
				byte[] cipher = Convert.FromBase64String(text.Substring("DecryptIssuedKey=".Length));
				return Convert.ToBase64String(Unwrap(cipher));
			}
			return base.lr(setting);
		}

		/// <summary>Puts the GSS framing (Kerberos OID and reply token id) around an AP-REP.</summary>
		private static byte[] WrapGssToken(byte[] apRep)
		{
			List<byte> content = new List<byte>(KerberosOid);
			content.Add(0x02);
			content.Add(0x00);
			content.AddRange(apRep);
			List<byte> token = new List<byte> { 0x60 };
			if (content.Count < 0x80)
			{
				token.Add((byte)content.Count);
			}
			else
			{
				List<byte> length = new List<byte>();
				for (int value = content.Count; value > 0; value >>= 8)
				{
					length.Insert(0, (byte)value);
				}
				token.Add((byte)(0x80 | length.Count));
				token.AddRange(length);
			}
			token.AddRange(content);
			return token.ToArray();
		}
	}
}
