/*
 * State carries from call to call. SetChallenge replaces the directive table, and CreateResponse
 * and GetRspAuth read realm, nonce, charset and rspauth from it, so a challenge has to be set
 * first. Mode and digestUri are read again on each response, and a missing directive reads as an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The SASL DIGEST-MD5 mechanism (RFC 2831), client side, qop "auth". SetChallenge takes the
	/// server's challenge (base64 in mode 1), CreateResponse computes the digest response for the
	/// user, password and optional authorization id, and GetRspAuth gives the rspauth value of the
	/// server's final challenge.
	/// </summary>
	internal sealed class SaslDigestMd5
	{
		private int mode;
		private string digestUri = "";
		private readonly Dictionary<string, string> directives = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void SetMode(int value)
		{
			mode = value;
		}

		public void SetDigestUri(string value)
		{
			digestUri = value ?? "";
		}

		public void SetChallenge(string challenge)
		{
			string text = challenge ?? "";
			// In mode 1 the base64 challenge is decoded before parsing. Text that is not valid
			// base64 makes Convert throw a FormatException.
			if (mode == 1) text = Encoding.UTF8.GetString(Convert.FromBase64String(text.Trim()));
			directives.Clear();
			int i = 0;
			while (i < text.Length)
			{
				while (i < text.Length && (text[i] == ',' || char.IsWhiteSpace(text[i]))) i++;
				int eq = text.IndexOf('=', i);
				if (eq < 0) break;
				string key = text.Substring(i, eq - i).Trim();
				i = eq + 1;
				StringBuilder value = new StringBuilder();
				// Quoted values keep backslash-escaped characters literally: nonce="a\"b" stores
				// a"b. An unclosed quote takes the rest of the text.
				if (i < text.Length && text[i] == '"')
				{
					for (i++; i < text.Length && text[i] != '"'; i++)
					{
						if (text[i] == '\\' && i + 1 < text.Length) i++;
						value.Append(text[i]);
					}
					i++;
				}
				else
				{
					for (; i < text.Length && text[i] != ','; i++) value.Append(text[i]);
				}
				// A repeated key keeps its last value, and keys match without regard to case.
				directives[key] = value.ToString().Trim();
			}
		}

		private string Directive(string name)
		{
			string value;
			return directives.TryGetValue(name, out value) ? value : "";
		}

		public string GetRspAuth()
		{
			return Directive("rspauth");
		}

		public string CreateResponse(string user, string password, string authorizationId)
		{
			string realm = Directive("realm");
			string nonce = Directive("nonce");
			string cnonce = Hex(RandomNumberGenerator.GetBytes(16));
			// The nonce count is fixed at one, since each response uses a fresh 16-byte cnonce.
			const string nc = "00000001";
			const string qop = "auth";
			// This first MD5 is kept as its raw 16 bytes, not as hex. The nonce, the cnonce and
			// the optional authzid are appended to it to form A1.
			byte[] secret = MD5.HashData(Encoding.UTF8.GetBytes(user + ":" + realm + ":" + password));
			string tail = ":" + nonce + ":" + cnonce + (string.IsNullOrEmpty(authorizationId) ? "" : ":" + authorizationId);
			byte[] tailBytes = Encoding.UTF8.GetBytes(tail);
			byte[] a1 = new byte[secret.Length + tailBytes.Length];
			Buffer.BlockCopy(secret, 0, a1, 0, secret.Length);
			Buffer.BlockCopy(tailBytes, 0, a1, secret.Length, tailBytes.Length);
			string ha1 = Hex(MD5.HashData(a1));
			// For qop auth, A2 is AUTHENTICATE: followed by the digest URI.
			string ha2 = Hex(MD5.HashData(Encoding.UTF8.GetBytes("AUTHENTICATE:" + digestUri)));
			string response = Hex(MD5.HashData(Encoding.UTF8.GetBytes(ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + ha2)));
			StringBuilder text = new StringBuilder();
			text.Append("username=\"").Append(user).Append("\"");
			if (realm.Length > 0) text.Append(",realm=\"").Append(realm).Append("\"");
			text.Append(",nonce=\"").Append(nonce).Append("\",cnonce=\"").Append(cnonce).Append("\",nc=").Append(nc);
			text.Append(",qop=").Append(qop).Append(",digest-uri=\"").Append(digestUri).Append("\",response=").Append(response);
			if (Directive("charset").Length > 0) text.Append(",charset=").Append(Directive("charset"));
			if (!string.IsNullOrEmpty(authorizationId)) text.Append(",authzid=\"").Append(authorizationId).Append("\"");
			return mode == 1 ? Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString())) : text.ToString();
		}

		private static string Hex(byte[] bytes)
		{
			// Lowercase hex is used for the cnonce and for every digest.
			return Convert.ToHexString(bytes).ToLowerInvariant();
		}
	}
}
