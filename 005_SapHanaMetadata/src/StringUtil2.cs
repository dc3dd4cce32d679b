/*
 * Gathers static helpers that the protocol clients call for case-insensitive comparison,
 * substrings and splitting, text-to-byte conversion in UTF-8, Latin-1 or a named encoding, Base64,
 * URL, hex and SHA-1 coding, big- and little-endian integer packing, and URL splitting. Many
 * members are aliases that forward to one worker, such as pj, Tokenize, Base64EncodeBytes or n, so
 * a change to the worker reaches each alias that calls it. The coding pair n and C share mode
 * numbers, and EncodeText and DecodeText wrap them by moving text through UTF-8 and ASCII.
 * StrictUtf8 is the only stored state, and it is read-only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// String, byte and encoding helpers of the protocol clients. Coding modes, read off the callers:
	/// 1 Base64, 3 URL encoding, 7 SHA-1, 8 hex (lower case). Substring helpers take (start, end);
	/// byte-range helpers take (offset, length); integers in bytes are big-endian except O, which
	/// writes the little-endian GSS checksum fields.
	/// </summary>
	internal static class StringUtil2
	{
		/// <summary>
		/// The second argument true makes decoding throw on invalid bytes instead of substituting
		/// replacement characters, which is what lets UW detect invalid UTF-8.
		/// </summary>
		private static readonly UTF8Encoding StrictUtf8 = new UTF8Encoding(false, true);

		public static bool fL(string value) { return string.IsNullOrEmpty(value); }
		public static bool IsEmpty(string value) { return string.IsNullOrEmpty(value); }
		public static bool IsNullOrEmpty(string value) { return string.IsNullOrEmpty(value); }
		public static bool Kh(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool EqualsIgnoreCase(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool SameText(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool q(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

		public static bool Contains(object[] values, string value)
		{
			if (values == null) return false;
			// The search value is the receiver of Equals, so elements that are not strings never
			// match, and a null value with a non-empty array throws NullReferenceException.
			foreach (object item in values)
				if (value.Equals(item as string)) return true;
			return false;
		}

		/// <summary>The null text as "", other text trimmed.</summary>
		public static string n(string value) { return value == null ? "" : value.Trim(); }

		/// <summary>
		/// Converts the (start, end) pair to Substring's (start, length): pj("metadata", 2, 5)
		/// takes length 3 and gives "tad"; an end below start or past the string throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		public static string pj(string value, int start, int end) { return value.Substring(start, end - start); }
		public static string L(string value, int start, int end) { return pj(value, start, end); }
		public static string Slice(string value, int start, int end) { return pj(value, start, end); }
		public static string Substring(string value, int start, int end) { return pj(value, start, end); }
		public static string KQ(string value, int start) { return value.Substring(start); }
		public static string SliceFrom(string value, int start) { return value.Substring(start); }

		/// <summary>
		/// Trimming lets padded numbers parse, and the invariant culture keeps parsing independent
		/// of the machine locale; non-numeric text throws FormatException and out-of-range text
		/// OverflowException.
		/// </summary>
		public static int ToInt(string value) { return int.Parse(value.Trim(), CultureInfo.InvariantCulture); }
		public static int RE(string value) { return int.Parse(value.Trim(), CultureInfo.InvariantCulture); }
		public static long ParseLong(string value) { return long.Parse(value.Trim(), CultureInfo.InvariantCulture); }

		/// <summary>The character code of a numeric entity body: "x41" is hexadecimal, "65" decimal.</summary>
		public static int fn(string value)
		{
			value = value.Trim();
			// A leading x or X selects hexadecimal: "x41" parses "41" as hex to 65, the same
			// result as the decimal body "65".
			return value.StartsWith("x", StringComparison.OrdinalIgnoreCase)
				? int.Parse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
				: int.Parse(value, CultureInfo.InvariantCulture);
		}

		/// <summary>Splits on the delimiter, trimming when asked; empty parts are kept when keepEmpty.</summary>
		public static string[] Tokenize(string value, string delimiter, bool trim, bool keepEmpty)
		{
			// A null input gives an empty array rather than throwing.
			if (value == null) return new string[0];
			List<string> parts = new List<string>();
			// StringSplitOptions.None keeps empty pieces, so the keepEmpty test runs after
			// trimming: with trim set, " a , ,b" on "," gives "a", "", "b" when keepEmpty, else
			// "a", "b".
			foreach (string part in value.Split(new[] { delimiter }, StringSplitOptions.None))
			{
				string item = trim ? part.Trim() : part;
				if (keepEmpty || item.Length > 0) parts.Add(item);
			}
			return parts.ToArray();
		}

		public static string[] KE(string value, string delimiter) { return Tokenize(value, delimiter, false, true); }
		public static string[] A(string value, string delimiter, bool trim) { return Tokenize(value, delimiter, trim, true); }
		public static string[] SplitAll(string value, string delimiter, bool trim) { return Tokenize(value, delimiter, trim, true); }
		public static string[] Split(string value, string delimiter) { return Tokenize(value, delimiter, false, false); }
		public static string[] Split(string value, string delimiter, bool trim) { return Tokenize(value, delimiter, trim, false); }

		public static string Join(string[] values, string separator) { return string.Join(separator, values); }
		public static string JoinWith(string separator, string[] values) { return string.Join(separator, values); }
		public static string JoinRange(string separator, string[] values, int start, int count) { return string.Join(separator, values, start, count); }

		public static byte[] ToBytes(string value) { return Encoding.UTF8.GetBytes(value ?? ""); }
		public static byte[] Rc(string value) { return Encoding.UTF8.GetBytes(value ?? ""); }
		public static byte[] RZ(string value) { return Encoding.UTF8.GetBytes(value ?? ""); }
		public static byte[] RD(string value) { return Encoding.UTF8.GetBytes(value ?? ""); }
		public static string RM(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		public static string RY(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		public static string BytesToText(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		public static string BytesToString(byte[] data) { return data == null ? "" : Encoding.UTF8.GetString(data); }
		/// <summary>
		/// Latin-1 maps each byte to the character with the same code, so this decoding cannot fail
		/// and keeps every byte value.
		/// </summary>
		public static string RQ(byte[] data) { return data == null ? "" : Encoding.Latin1.GetString(data); }
		public static string pk(byte[] data, int offset, int length) { return Encoding.UTF8.GetString(data, offset, length); }
		public static string pV(byte[] data, int offset, int length) { return Encoding.Latin1.GetString(data, offset, length); }
		public static string pu(byte[] data, int offset, int length) { return Encoding.UTF8.GetString(data, offset, length); }
		public static string KB(byte[] data, int length) { return Encoding.UTF8.GetString(data, 0, length); }

		/// <summary>
		/// Encoding.GetEncoding throws ArgumentException for a name it does not know.
		/// </summary>
		public static byte[] GetBytes(string value, string encoding) { return Encoding.GetEncoding(encoding).GetBytes(value ?? ""); }
		public static byte[] KN(string value, string encoding) { return GetBytes(value, encoding); }
		public static string KY(byte[] data, string encoding) { return Encoding.GetEncoding(encoding).GetString(data); }
		public static string KJ(byte[] data, string encoding) { return KY(data, encoding); }

		/// <summary>True when the bytes are valid UTF-8.</summary>
		public static bool UW(byte[] data)
		{
			// The decoded string is discarded; the call is only a validity probe, the
			// DecoderFallbackException from StrictUtf8 is the only false path, and a null array
			// throws ArgumentNullException instead.
			try
			{
				StrictUtf8.GetString(data);
				return true;
			}
			catch (DecoderFallbackException)
			{
				return false;
			}
		}

		/// <summary>True when the text is plain ASCII (no international host name conversion needed).</summary>
		public static bool UR(string value)
		{
			// Null text counts as ASCII; any character above 0x7F, including each half of a
			// surrogate pair, returns false.
			foreach (char c in value ?? "")
				if (c > 0x7F) return false;
			return true;
		}

		/// <summary>
		/// IdnMapping converts non-ASCII labels to their ASCII-compatible form and throws
		/// ArgumentException for a host it cannot map.
		/// </summary>
		public static string Rn(string host) { return new IdnMapping().GetAscii(host); }

		public static string Base64Encode(byte[] data) { return Convert.ToBase64String(data); }
		/// <summary>
		/// Trimming removes surrounding whitespace or line ends before the parse; malformed Base64
		/// throws FormatException.
		/// </summary>
		public static byte[] Base64Decode(string value) { return Convert.FromBase64String(value.Trim()); }
		public static byte[] J(string value) { return Convert.FromBase64String(value.Trim()); }
		public static string Rb(byte[] data) { return Convert.ToBase64String(data); }
		public static string EncodeBytes(byte[] data) { return data == null ? "" : Convert.ToBase64String(data); }
		/// <summary>
		/// Null or empty text decodes to an empty array, matching EncodeBytes, which turns a null
		/// array into empty text.
		/// </summary>
		public static byte[] DecodeBytes(string value) { return string.IsNullOrEmpty(value) ? new byte[0] : Convert.FromBase64String(value.Trim()); }

		/// <summary>Base64 of a byte range, as ASCII bytes; with lineBreaks, 76 characters a line.</summary>
		public static byte[] Base64EncodeBytes(byte[] data, int offset, int length, bool lineBreaks)
		{
			// InsertLineBreaks adds a CRLF after every 76 output characters: 60 bytes give 80
			// characters, broken as 76, CRLF, then 4.
			return Encoding.ASCII.GetBytes(Convert.ToBase64String(data, offset, length, lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
		}

		public static byte[] P(byte[] data, bool lineBreaks) { return Base64EncodeBytes(data, 0, data.Length, lineBreaks); }

		/// <summary>Encodes bytes by mode: 1 Base64, 3 URL encoding, 7 SHA-1 digest, 8 lower-case hex.</summary>
		public static byte[] Transform(int mode, byte[] data) { return n(mode, data, 0, data.Length, false); }
		/// <summary>
		/// Works on the whole array without line breaks, so mode 7 hashes all of data into a
		/// 20-byte digest.
		/// </summary>
		public static byte[] B(int mode, byte[] data) { return n(mode, data, 0, data.Length, false); }

		public static byte[] n(int mode, byte[] data, int offset, int length, bool lineBreaks)
		{
			switch (mode)
			{
				case 1: return Base64EncodeBytes(data, offset, length, lineBreaks);
				// The range is first decoded as UTF-8, and EscapeDataString then escapes
				// everything but the unreserved characters, so a space becomes %20 and "é" becomes
				// %C3%A9.
				case 3: return Encoding.ASCII.GetBytes(Uri.EscapeDataString(Encoding.UTF8.GetString(data, offset, length)));
				case 7: return SHA1.HashData(new ReadOnlySpan<byte>(data, offset, length));
				// Convert.ToHexString yields upper case, so the result is lowered: bytes 0xAB 0x01
				// give "ab01".
				case 8: return Encoding.ASCII.GetBytes(Convert.ToHexString(data, offset, length).ToLowerInvariant());
				default: throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown coding mode.");
			}
		}

		/// <summary>Decodes bytes by mode: 1 Base64, 3 URL encoding, 8 hex.</summary>
		public static byte[] C(int mode, byte[] data)
		{
			// The input is read as ASCII and trimmed before any mode, so surrounding whitespace
			// does not break the Base64 or hex parse; mode 7 has no inverse and reaches the
			// default throw.
			string text = Encoding.ASCII.GetString(data).Trim();
			switch (mode)
			{
				case 1: return Convert.FromBase64String(text);
				case 3: return Encoding.UTF8.GetBytes(Uri.UnescapeDataString(text));
				// FromHexString accepts either letter case and throws FormatException on an odd
				// number of digits.
				case 8: return Convert.FromHexString(text);
				default: throw new ArgumentOutOfRangeException(nameof(mode), mode, "Unknown coding mode.");
			}
		}

		/// <summary>
		/// Text goes to UTF-8 bytes, through B, and back as ASCII; modes 1, 3 and 8 produce only
		/// ASCII bytes, so for them the round trip loses nothing.
		/// </summary>
		public static string EncodeText(int mode, string value) { return Encoding.ASCII.GetString(B(mode, Encoding.UTF8.GetBytes(value ?? ""))); }
		public static string EncodeUtf8(int mode, string value) { return EncodeText(mode, value); }
		public static string J(int mode, string value) { return EncodeText(mode, value); }
		/// <summary>
		/// The reverse of EncodeText: the ASCII text goes through C and the decoded bytes are read
		/// as UTF-8, so DecodeText(3, "a%20b") gives "a b".
		/// </summary>
		public static string DecodeText(int mode, string value) { return Encoding.UTF8.GetString(C(mode, Encoding.ASCII.GetBytes(value ?? ""))); }

		public static string ToHex(byte[] data) { return Convert.ToHexString(data).ToLowerInvariant(); }
		/// <summary>
		/// Unlike ToHex this keeps Convert's upper-case digits, and it turns null into empty text.
		/// </summary>
		public static string RL(byte[] data) { return data == null ? "" : Convert.ToHexString(data); }
		/// <summary>
		/// Spaces are removed first, so a grouped dump such as "0A 1B" parses to two bytes.
		/// </summary>
		public static byte[] RJ(string value) { return Convert.FromHexString(value.Replace(" ", "")); }

		/// <summary>The value as hex digits, two for each of byteCount bytes.</summary>
		public static string KO(byte value, int byteCount) { return ((int)value).ToString("X" + (byteCount * 2), CultureInfo.InvariantCulture); }

		/// <summary>A chunk size as written in chunked transfer coding.</summary>
		public static string fR(int value) { return value.ToString("X", CultureInfo.InvariantCulture); }

		public static byte[] IntToBytes(int value) { return RS(value); }

		public static byte[] RS(int value)
		{
			// The top byte is shifted out first, giving big-endian order: 0x01020304 becomes 01 02
			// 03 04, and each cast keeps only the low 8 bits of its shift.
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		/// <summary>The value as an 8-byte big-endian number.</summary>
		public static byte[] ft(int value)
		{
			byte[] result = new byte[8];
			// Widening to long before shifting fills the upper four bytes with the sign: -1 gives
			// eight 0xFF bytes, 1 gives seven zeros then 0x01.
			long number = value;
			for (int index = 7; index >= 0; index--, number >>= 8) result[index] = (byte)number;
			return result;
		}

		public static ulong pW(byte[] data, int offset, int length)
		{
			ulong result = 0;
			// Each step shifts the total left by one byte and ors in the next byte, reading
			// big-endian: bytes 01 02 with length 2 give 258, and with more than 8 bytes the
			// leading ones are shifted out.
			for (int index = 0; index < length; index++) result = (result << 8) | data[offset + index];
			return result;
		}

		/// <summary>
		/// The cast keeps the low 32 bits, so a 4-byte read of FF FF FF FF gives -1.
		/// </summary>
		public static int ReadInt32(byte[] data, int offset, int length) { return (int)pW(data, offset, length); }

		/// <summary>Writes the value little-endian into length bytes at offset.</summary>
		public static void O(int value, byte[] target, int offset, int length)
		{
			// Byte index i takes bits 8i and up, low byte first: 258 with length 2 writes 02 01.
			for (int index = 0; index < length; index++) target[offset + index] = (byte)(value >> (8 * index));
		}

		/// <summary>
		/// Clone makes a new array with the same bytes, so later writes to either array leave the
		/// other unchanged; null stays null.
		/// </summary>
		public static byte[] W(byte[] data) { return data == null ? null : (byte[])data.Clone(); }
		public static string W() { return Guid.NewGuid().ToString(); }

		public static byte[] q(byte[] data, int offset, int length)
		{
			byte[] result = new byte[length];
			Array.Copy(data, offset, result, 0, length);
			return result;
		}

		public static byte[] subArray(byte[] data, int offset, int length) { return q(data, offset, length); }

		/// <summary>
		/// Splits a URL into scheme, host, path, query, user, password and port. A missing scheme is
		/// the plain HTTP one; a missing port is the scheme's default, and a port that is not a number
		/// sets malformedPort and keeps the default. When asked, spaces and non-ASCII characters of
		/// the path, and the query values, are percent-encoded.
		/// </summary>
		public static void I(string source, string[] proto, string[] hostName, string[] target, string[] queryString,
			string[] userName, string[] pass, int[] ports, bool[] malformedPort, bool isRedirect, bool encodeQueryString,
			bool encodeRedirectLocation, bool encodeUrl, string httpScheme, int httpPort, string httpsScheme, int httpsPort,
			object options, object codec)
		{
			string rest = (source ?? "").Trim();
			string scheme = httpScheme;
			int schemeEnd = rest.IndexOf("://", StringComparison.Ordinal);
			if (schemeEnd > 0)
			{
				scheme = rest.Substring(0, schemeEnd).ToLowerInvariant();
				rest = rest.Substring(schemeEnd + 3);
			}
			// The authority ends at the first / or ?, and with neither the path is "/":
			// "u:p@host:8080/a?b=1" gives authority "u:p@host:8080", path "/a" and query "b=1".
			int pathStart = rest.IndexOfAny(new[] { '/', '?' });
			string authority = pathStart < 0 ? rest : rest.Substring(0, pathStart);
			string path = pathStart < 0 ? "/" : rest.Substring(pathStart);
			string query = "";
			int queryStart = path.IndexOf('?');
			if (queryStart >= 0)
			{
				query = path.Substring(queryStart + 1);
				path = path.Substring(0, queryStart);
			}
			// "host?x=1" leaves an empty path once the query is cut off, so it is reset to "/".
			if (path.Length == 0) path = "/";
			string user = "", password = "";
			// The last @ separates credentials from the host, so an @ inside the password still
			// leaves the host intact; user and password are then percent-decoded.
			int at = authority.LastIndexOf('@');
			if (at >= 0)
			{
				string credentials = authority.Substring(0, at);
				authority = authority.Substring(at + 1);
				int colon = credentials.IndexOf(':');
				user = Uri.UnescapeDataString(colon < 0 ? credentials : credentials.Substring(0, colon));
				password = colon < 0 ? "" : Uri.UnescapeDataString(credentials.Substring(colon + 1));
			}
			// The default port follows the scheme, compared case-insensitively with httpsScheme;
			// any other scheme gets httpPort.
			int port = Kh(scheme, httpsScheme) ? httpsPort : httpPort;
			string host = authority;
			// For a bracketed IPv6 host the port is looked for after "]:", so colons inside the
			// address are not taken as a port; "[::1]:8443" gives host "[::1]" and port 8443,
			// while no "]:" makes -1 + 1 = 0, which the next test rejects.
			int portStart = authority.StartsWith("[", StringComparison.Ordinal) ? authority.IndexOf("]:", StringComparison.Ordinal) + 1 : authority.LastIndexOf(':');
			if (portStart > 0)
			{
				host = authority.Substring(0, portStart);
				int parsed;
				// NumberStyles.None rejects signs and whitespace, so "host:" or "host:80a" set
				// malformedPort and keep the default port.
				if (int.TryParse(authority.Substring(portStart + 1), NumberStyles.None, CultureInfo.InvariantCulture, out parsed)) port = parsed;
				else malformedPort[0] = true;
			}
			// Redirect locations and ordinary URLs have separate encode switches, and only the one
			// for this call decides whether the path is encoded.
			bool encode = isRedirect ? encodeRedirectLocation : encodeUrl;
			if (encode) path = EncodeUnsafe(path);
			if (encodeQueryString && query.Length > 0)
			{
				// Only the text after the first = of each pair is encoded; names and pairs without
				// = stay as they are, and & and = are not escaped because EncodeUnsafe keeps
				// printable ASCII.
				string[] pairs = query.Split('&');
				for (int index = 0; index < pairs.Length; index++)
				{
					int equals = pairs[index].IndexOf('=');
					if (equals >= 0)
						pairs[index] = pairs[index].Substring(0, equals + 1) + EncodeUnsafe(pairs[index].Substring(equals + 1));
				}
				query = string.Join("&", pairs);
			}
			// Results go into element 0 of the caller's arrays, which serve as output slots;
			// malformedPort is only ever set to true here, never cleared.
			proto[0] = scheme;
			hostName[0] = host;
			target[0] = path;
			queryString[0] = query;
			userName[0] = user;
			pass[0] = password;
			ports[0] = port;
		}

		/// <summary>Percent-encodes spaces, controls and non-ASCII characters (as UTF-8), keeping everything else.</summary>
		private static string EncodeUnsafe(string value)
		{
			StringBuilder result = new StringBuilder(value.Length);
			foreach (byte b in Encoding.UTF8.GetBytes(value))
			{
				// Works on UTF-8 bytes, so "é" becomes "%C3%A9"; space, controls, DEL, the double
				// quote and angle brackets are escaped, while %, /, ?, & and # are kept, so
				// existing escapes are not encoded a second time.
				if (b <= 0x20 || b >= 0x7F || b == (byte)'"' || b == (byte)'<' || b == (byte)'>') result.Append('%').Append(b.ToString("X2"));
				else result.Append((char)b);
			}
			return result.ToString();
		}
	}
}
