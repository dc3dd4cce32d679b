/*
 * Builds an HTTP Digest Authorization header from a parsed challenge, stored credentials and
 * request details. Parsing a challenge fills a case-insensitive name/value map and resets the
 * nonce count, while the credential and request setters only store values, with null replaced by
 * defaults. u then picks a qop, bumps the count, draws a client nonce and hashes the pieces. The
 * challenge must be parsed before u, since u yields an empty string while no nonce is stored.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// HTTP Digest authentication (RFC 7616): i(challenge) takes the WWW-Authenticate or
	/// Proxy-Authenticate value, i(user, password) the credentials, i(method, uri, body) the
	/// request; u gives the Authorization value, q forgets the challenge.
	/// </summary>
	internal sealed class DigestAuth
	{
		private readonly Dictionary<string, string> challenge = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private string user = "";
		private string password = "";
		private string method = "GET";
		private string uri = "/";
		private byte[] body = new byte[0];
		/// <summary>
		/// This is the nonce count sent as nc. It starts at zero for each challenge, so the first
		/// header carries 00000001.
		/// </summary>
		private int count;

		public void i(string header)
		{
			challenge.Clear();
			count = 0;
			string text = (header ?? "").Trim();
			if (text.StartsWith("Digest", StringComparison.OrdinalIgnoreCase))
			{
				// Drops the six-letter scheme word so that parsing starts at the first parameter.
				text = text.Substring(6);
			}
			int index = 0;
			while (index < text.Length)
			{
				while (index < text.Length && (text[index] == ',' || char.IsWhiteSpace(text[index])))
				{
					index++;
				}
				int equals = text.IndexOf('=', index);
				// Text with no further '=' ends parsing, and any trailing fragment is ignored.
				if (equals < 0)
				{
					break;
				}
				string name = text.Substring(index, equals - index).Trim();
				index = equals + 1;
				string value;
				// A quoted value runs to the next quote, or to the end when none follows. The
				// index then sits past the quote, and the next pass skips the comma.
				if (index < text.Length && text[index] == '"')
				{
					int end = text.IndexOf('"', index + 1);
					if (end < 0)
					{
						end = text.Length;
					}
					value = text.Substring(index + 1, end - index - 1);
					index = end + 1;
				}
				else
				{
					int end = text.IndexOf(',', index);
					if (end < 0)
					{
						end = text.Length;
					}
					value = text.Substring(index, end - index).Trim();
					index = end;
				}
				// A repeated parameter name keeps its last value.
				challenge[name] = value;
			}
		}

		public void i(string userName, string secret)
		{
			user = userName ?? "";
			password = secret ?? "";
		}

		public void i(string requestMethod, string requestUri, byte[] requestBody)
		{
			method = requestMethod ?? "GET";
			uri = requestUri ?? "/";
			body = requestBody ?? new byte[0];
		}

		public void q()
		{
			challenge.Clear();
			count = 0;
		}

		public string u()
		{
			if (!challenge.ContainsKey("nonce"))
			{
				return "";
			}
			string realm = Value("realm");
			string nonce = Value("nonce");
			string algorithm = challenge.ContainsKey("algorithm") ? Value("algorithm") : "MD5";
			bool session = algorithm.EndsWith("-sess", StringComparison.OrdinalIgnoreCase);
			string qopOffered = Value("qop");
			string qop = "";
			// auth wins whenever it is offered; auth-int is kept only if nothing was picked yet.
			// For "auth-int, auth" the loop picks auth-int, then replaces it with auth. With no
			// qop the value stays empty, and the shorter nonce:ha2 form below is used.
			foreach (string option in qopOffered.Split(','))
			{
				string candidate = option.Trim();
				if (candidate.Equals("auth", StringComparison.OrdinalIgnoreCase) || (qop.Length == 0 && candidate.Equals("auth-int", StringComparison.OrdinalIgnoreCase)))
				{
					qop = candidate.ToLowerInvariant();
				}
			}
			count++;
			// The third call after a challenge gives nc 00000003.
			string nc = count.ToString("x8");
			string cnonce = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant();
			string ha1 = Hash(algorithm, user + ":" + realm + ":" + password);
			if (session)
			{
				// For -sess algorithms HA1 is rehashed with the nonce and cnonce, so it changes on
				// each call.
				ha1 = Hash(algorithm, ha1 + ":" + nonce + ":" + cnonce);
			}
			string ha2 = qop == "auth-int"
				? Hash(algorithm, method + ":" + uri + ":" + Hash(algorithm, body))
				: Hash(algorithm, method + ":" + uri);
			string response = qop.Length > 0
				? Hash(algorithm, ha1 + ":" + nonce + ":" + nc + ":" + cnonce + ":" + qop + ":" + ha2)
				: Hash(algorithm, ha1 + ":" + nonce + ":" + ha2);
			StringBuilder header = new StringBuilder("Digest ");
			header.Append("username=\"").Append(user).Append("\", realm=\"").Append(realm).Append("\", nonce=\"").Append(nonce);
			header.Append("\", uri=\"").Append(uri).Append("\", algorithm=").Append(algorithm).Append(", response=\"").Append(response).Append('"');
			if (qop.Length > 0)
			{
				header.Append(", qop=").Append(qop).Append(", nc=").Append(nc).Append(", cnonce=\"").Append(cnonce).Append('"');
			}
			if (challenge.ContainsKey("opaque"))
			{
				header.Append(", opaque=\"").Append(Value("opaque")).Append('"');
			}
			return header.ToString();
		}

		private string Value(string name)
		{
			string value;
			return challenge.TryGetValue(name, out value) ? value : "";
		}

		private static string Hash(string algorithm, string text)
		{
			return Hash(algorithm, Encoding.UTF8.GetBytes(text));
		}

		private static string Hash(string algorithm, byte[] data)
		{
			// Matching is by prefix, so SHA-256-sess hashes with SHA-256. The SHA-512-256 branch
			// keeps the first 32 bytes of a SHA-512 digest, and any other name falls back to MD5.
			byte[] digest = algorithm.StartsWith("SHA-256", StringComparison.OrdinalIgnoreCase) ? SHA256.HashData(data)
				: algorithm.StartsWith("SHA-512-256", StringComparison.OrdinalIgnoreCase) ? SHA512.HashData(data).AsSpan(0, 32).ToArray()
				: MD5.HashData(data);
			return Convert.ToHexString(digest).ToLowerInvariant();
		}
	}
}
