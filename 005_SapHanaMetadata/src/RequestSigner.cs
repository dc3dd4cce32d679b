/*
 * Computes a Shared Key authorization value by joining the method, a fixed list of standard
 * headers, the x-ms- headers, the account-qualified path and the query parameters into
 * newline-separated text, then signing that text with HMAC-SHA256 under the Base64-decoded key.
 * O(account, key) must run before signing. L sets a length that only the next signing uses, after
 * which it is cleared. The signed text is kept for u, and i is a separate helper for building blob
 * URLs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Signs blob storage requests with the account's shared key: O(account, key) sets the
	/// credentials, L the content length of the next request, O(method, url, query, headers,
	/// result) adds x-ms-date when missing and writes "SharedKey account:signature" into result; u
	/// gives the last string that was signed. i appends a blob name to a URL, encoding each part
	/// of its path.
	/// </summary>
	internal sealed class RequestSigner
	{
		private string account = "";
		private string key = "";
		/// <summary>
		/// Only the next signing reads this, and it is reset to 0 afterwards; a value of 0 or less
		/// leaves the length line empty.
		/// </summary>
		private long contentLength;
		private string lastSigned = "";

		public RequestSigner(object context)
		{
		}

		public void O(string accountName, string accountKey)
		{
			account = accountName ?? "";
			key = accountKey ?? "";
		}

		public void L(long length)
		{
			contentLength = length;
		}

		public void L(int length)
		{
			contentLength = length;
		}

		public string u()
		{
			return lastSigned;
		}

		public static void i(string blob, TextBuffer url)
		{
			// Slashes separate the segments and are written back unchanged between them; a null
			// blob gives a single empty segment.
			string[] parts = (blob ?? "").Split('/');
			for (int index = 0; index < parts.Length; index++)
			{
				if (index > 0)
				{
					url.C('/');
				}
				url.HC(parts[index]);
			}
		}

		public void O(string method, string url, ObjectList query, ObjectList headers, TextBuffer result)
		{
			// The date goes into the caller's header list before the text is built, so the signed
			// date and the sent date are the same value.
			if (FindHeader(headers, "x-ms-date") == null)
			{
				headers.Add(new QueryParameter2("x-ms-date", DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture)));
			}
			StringBuilder text = new StringBuilder();
			text.Append(method).Append('\n');
			foreach (string name in new[] { "Content-Encoding", "Content-Language" })
			{
				text.Append(FindHeader(headers, name) ?? "").Append('\n');
			}
			text.Append(contentLength > 0 ? contentLength.ToString(CultureInfo.InvariantCulture) : "").Append('\n');
			foreach (string name in new[] { "Content-MD5", "Content-Type", "Date", "If-Modified-Since", "If-Match", "If-None-Match", "If-Unmodified-Since", "Range" })
			{
				text.Append(FindHeader(headers, name) ?? "").Append('\n');
			}
			SortedDictionary<string, string> canonical = new SortedDictionary<string, string>(StringComparer.Ordinal);
			foreach (QueryParameter2 header in headers)
			{
				string name = header.H().Trim().ToLowerInvariant();
				if (name.StartsWith("x-ms-", StringComparison.Ordinal))
				{
					// Names are trimmed, lowercased and kept in ordinal order; a repeated name
					// joins its values with commas, so x-ms-meta-a given 1 then 2 yields
					// x-ms-meta-a:1,2.
					canonical[name] = canonical.ContainsKey(name) ? canonical[name] + "," + header.L().Trim() : header.L().Trim();
				}
			}
			foreach (KeyValuePair<string, string> header in canonical)
			{
				text.Append(header.Key).Append(':').Append(header.Value).Append('\n');
			}
			Uri target = new Uri(url);
			text.Append('/').Append(account).Append(target.AbsolutePath);
			SortedDictionary<string, List<string>> parameters = new SortedDictionary<string, List<string>>(StringComparer.Ordinal);
			foreach (QueryParameter2 parameter in query)
			{
				string name = parameter.H().ToLowerInvariant();
				if (!parameters.ContainsKey(name))
				{
					parameters[name] = new List<string>();
				}
				parameters[name].Add(parameter.L());
			}
			foreach (KeyValuePair<string, List<string>> parameter in parameters)
			{
				// Each query name gets its own line, with its values sorted ordinally and joined
				// by commas.
				parameter.Value.Sort(StringComparer.Ordinal);
				text.Append('\n').Append(parameter.Key).Append(':').Append(string.Join(",", parameter.Value));
			}
			lastSigned = text.ToString();
			// The length is cleared before the key is decoded, so an invalid key still leaves no
			// length for the next call.
			contentLength = 0;
			byte[] secret;
			try
			{
				secret = Convert.FromBase64String(key);
			}
			catch (FormatException e)
			{
				throw new ArchiveException(e, 603, "The account key is not valid Base64.");
			}
			using (HMACSHA256 hmac = new HMACSHA256(secret))
			{
				result.u("SharedKey " + account + ":" + Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(lastSigned))));
			}
		}

		private static string FindHeader(ObjectList headers, string name)
		{
			QueryParameter2 header = headers.Cast<QueryParameter2>().FirstOrDefault(item => string.Equals(item.H(), name, StringComparison.OrdinalIgnoreCase));
			return header == null ? null : header.L();
		}
	}
}
