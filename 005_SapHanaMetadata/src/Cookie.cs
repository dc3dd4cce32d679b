using System;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// An HTTP cookie: e name, G value, s expiry date text, W domain, D path, K secure. O reads one
	/// from a Set-Cookie header value, ToString gives the "name=value" form sent back, H tells
	/// whether it has not expired yet. Two cookies are equal when name, domain and path match.
	/// </summary>
	internal sealed class Cookie
	{
		private string name = "";
		private string value = "";
		private string expires = "";
		private string domain = "";
		private string path = "";
		private bool secure;

		public static Cookie O(string header)
		{
			if (string.IsNullOrEmpty(header))
			{
				return null;
			}
			string[] parts = header.Split(';');
			int equals = parts[0].IndexOf('=');
			if (equals <= 0)
			{
				return null;
			}
			Cookie cookie = new Cookie();
			cookie.name = parts[0].Substring(0, equals).Trim();
			cookie.value = parts[0].Substring(equals + 1).Trim();
			for (int index = 1; index < parts.Length; index++)
			{
				string part = parts[index].Trim();
				int sign = part.IndexOf('=');
				string key = sign < 0 ? part : part.Substring(0, sign).Trim();
				string text = sign < 0 ? "" : part.Substring(sign + 1).Trim();
				if (key.Equals("expires", StringComparison.OrdinalIgnoreCase))
				{
					cookie.expires = text;
				}
				else if (key.Equals("max-age", StringComparison.OrdinalIgnoreCase) && long.TryParse(text, out long seconds))
				{
					cookie.expires = DateTime.UtcNow.AddSeconds(seconds).ToString("R", CultureInfo.InvariantCulture);
				}
				else if (key.Equals("domain", StringComparison.OrdinalIgnoreCase))
				{
					cookie.domain = text;
				}
				else if (key.Equals("path", StringComparison.OrdinalIgnoreCase))
				{
					cookie.path = text;
				}
				else if (key.Equals("secure", StringComparison.OrdinalIgnoreCase))
				{
					cookie.secure = true;
				}
			}
			return cookie;
		}

		public string e()
		{
			return name;
		}

		public string G()
		{
			return value;
		}

		public string s()
		{
			return expires;
		}

		public string W()
		{
			return domain;
		}

		public string D()
		{
			return path;
		}

		public bool K()
		{
			return secure;
		}

		/// <summary>Whether the cookie is still valid: it has no expiry date or one in the future.</summary>
		public bool H()
		{
			if (expires.Length == 0)
			{
				return true;
			}
			DateTime when;
			if (!DateTime.TryParse(expires.Replace('-', ' '), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out when))
			{
				return true;
			}
			return when > DateTime.UtcNow;
		}

		public override bool Equals(object other)
		{
			Cookie cookie = other as Cookie;
			return cookie != null && name == cookie.name
				&& string.Equals(domain, cookie.domain, StringComparison.OrdinalIgnoreCase) && path == cookie.path;
		}

		public override int GetHashCode()
		{
			return (name + "\n" + domain.ToLowerInvariant() + "\n" + path).GetHashCode();
		}

		public override string ToString()
		{
			return name + "=" + value;
		}
	}
}
