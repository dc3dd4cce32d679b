using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SapHana.Metadata
{
	/// <summary>
	/// String, parsing, encoding and small thread helpers of the provider. Roles of the short names
	/// are read off the callers: aYV empty test, SD/fL case-insensitive equality, St/Se/Sy/D parse
	/// with a default, Hx/HV "{0}" formatting, aMI the exception message, ajg/ajU/ajV Base64, aMx
	/// UTF-8 text of bytes, aYh URL encoding, pe JSON unquoting, My/HD wildcard matching.
	/// </summary>
	internal static class StringUtil
	{
		public static readonly string iqz = Environment.NewLine;

		private static readonly string[] CertStoreTypes = "USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_FILE,SSHPUBLIC_KEY_BLOB,P7BFILE,PPKFILE,XMLFILE,XMLBLOB".Split(',');

		public static bool aYV(string value) { return string.IsNullOrEmpty(value); }
		public static bool IsEmpty(string value) { return string.IsNullOrEmpty(value); }
		public static bool IsNullOrEmpty(string value) { return string.IsNullOrEmpty(value); }

		public static bool SD(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool fL(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool EqualsIgnoreCase(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool MatchesIgnoreCase(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool StringIsSame(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
		public static bool EqualsString(string a, string b) { return string.Equals(a, b, StringComparison.Ordinal); }

		/// <summary>Case-insensitive substring test.</summary>
		public static bool Contains(string value, string part)
		{
			return value != null && part != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static bool PE(string value, string part, bool ignoreCase)
		{
			return value != null && part != null && value.IndexOf(part, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal) >= 0;
		}

		public static bool StartsWith(string value, string prefix, bool ignoreCase)
		{
			return value != null && prefix != null && value.StartsWith(prefix, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
		}

		public static bool PB(string value, string prefix, bool ignoreCase) { return StartsWith(value, prefix, ignoreCase); }

		public static bool ContainsString(string[] values, string value, bool ignoreCase)
		{
			if (values == null) return false;
			foreach (string item in values)
				if (string.Equals(item, value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal)) return true;
			return false;
		}

		/// <summary>Case-insensitive membership of a value in a list.</summary>
		public static bool Sm(string[] values, string value) { return ContainsString(values, value, true); }

		/// <summary>Compares a from offset aStart with b from offset bStart, ignoring case.</summary>
		public static bool X(string a, int aStart, string b, int bStart)
		{
			if (a == null || b == null || aStart > a.Length || bStart > b.Length) return false;
			return string.Equals(a.Substring(aStart), b.Substring(bStart), StringComparison.OrdinalIgnoreCase);
		}

		public static bool Lg(byte[] a, byte[] b)
		{
			if (a == null || b == null) return a == b;
			return ((ReadOnlySpan<byte>)a).SequenceEqual(b);
		}

		public static string Trim(string value) { return value == null ? null : value.Trim(); }
		public static string aYo(string value) { return value == null ? null : value.ToUpperInvariant(); }
		public static string aYk(string value) { return value == null ? null : value.ToLowerInvariant(); }
		public static string aYg(string value) { return value == null ? null : value.ToLowerInvariant(); }

		/// <summary>Option names are stored and looked up in lower case, so both forms meet.</summary>
		public static string FormatKey(string name) { return name == null ? null : name.ToLowerInvariant(); }
		public static string NormalizeKey(string name) { return name == null ? null : name.ToLowerInvariant(); }
		public static string ToDisplayKey(string name) { return name == null ? null : name.ToLowerInvariant(); }
		public static string ToLookupKey(string name) { return name == null ? null : name.ToLowerInvariant(); }

		/// <summary>Column names are looked up in upper case (TABLE_NAME, KEY_SEQ, ...).</summary>
		public static string NormalizeName(string name) { return name == null ? null : name.ToUpperInvariant(); }

		public static string ConvertToBackquotedIdentifier(string name)
		{
			return name == null ? null : "`" + name.Replace("`", "``") + "`";
		}

		/// <summary>The value, or the default when the value is empty.</summary>
		public static string Sy(string value, string defaultValue) { return string.IsNullOrEmpty(value) ? defaultValue : value; }

		/// <summary>Trims and, when asked, drops trailing slashes (a server address that gets paths appended).</summary>
		public static string fA(string value, bool dropTrailingSlash)
		{
			if (value == null) return null;
			value = value.Trim();
			return dropTrailingSlash ? value.TrimEnd('/') : value;
		}

		public static bool ParseBool(string value, bool defaultValue)
		{
			if (string.IsNullOrEmpty(value)) return defaultValue;
			value = value.Trim();
			if (value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase) || value.Equals("on", StringComparison.OrdinalIgnoreCase) || value == "1") return true;
			if (value.Equals("false", StringComparison.OrdinalIgnoreCase) || value.Equals("no", StringComparison.OrdinalIgnoreCase) || value.Equals("off", StringComparison.OrdinalIgnoreCase) || value == "0") return false;
			return defaultValue;
		}

		public static bool St(string value, bool defaultValue) { return ParseBool(value, defaultValue); }
		public static bool SO(object value, bool defaultValue) { return value is bool flag ? flag : ParseBool(Convert.ToString(value, CultureInfo.InvariantCulture), defaultValue); }
		public static bool ToBoolean(object value, bool defaultValue) { return SO(value, defaultValue); }
		public static string aYr(bool value) { return value ? "true" : "false"; }

		public static int ParseInt(string value, int defaultValue)
		{
			int result;
			return int.TryParse(value == null ? null : value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static int Se(string value, int defaultValue) { return ParseInt(value, defaultValue); }
		public static int ToInt(object value, int defaultValue) { return value is int number ? number : ParseInt(Convert.ToString(value, CultureInfo.InvariantCulture), defaultValue); }
		public static short ParseShort(string value, int defaultValue) { return (short)ParseInt(value, defaultValue); }

		public static double ParseDouble(string value, double defaultValue, CultureInfo culture)
		{
			double result;
			return double.TryParse(value == null ? null : value.Trim(), NumberStyles.Float, culture ?? CultureInfo.InvariantCulture, out result) ? result : defaultValue;
		}

		public static double D(string value, double defaultValue) { return ParseDouble(value, defaultValue, CultureInfo.InvariantCulture); }

		/// <summary>The operating system name, "Windows ..." or "Unix ...".</summary>
		public static string D()
		{
			OperatingSystem os = Environment.OSVersion;
			return os.Platform == PlatformID.Win32NT ? "Windows " + os.Version : os.ToString();
		}

		public static string aYN(long value) { return value.ToString(CultureInfo.InvariantCulture); }
		public static string ToInvariantString(object value) { return Convert.ToString(value, CultureInfo.InvariantCulture); }

		/// <summary>A certificate store type name (or number) as its position in the type list.</summary>
		public static int aMV(string value)
		{
			if (string.IsNullOrEmpty(value)) return 0;
			int number;
			if (int.TryParse(value.Trim(), out number)) return number;
			int index = Array.FindIndex(CertStoreTypes, name => name.Equals(value.Trim(), StringComparison.OrdinalIgnoreCase));
			return index < 0 ? 0 : index;
		}

		public static string Format(string format, string[] args) { return string.Format(CultureInfo.InvariantCulture, format, args); }

		public static string Format(string format, bool invariant, object[] args)
		{
			return string.Format(invariant ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture, format, args);
		}

		public static string Hx(string format, string[] args) { return string.Format(CultureInfo.InvariantCulture, format, args); }
		public static string HV(string format, string arg) { return string.Format(CultureInfo.InvariantCulture, format, arg); }

		public static string aMI(Exception error) { return error == null ? "" : error.Message; }
		public static string GetMessage(Exception error) { return aMI(error); }
		public static string GetExceptionMessage(Exception error) { return aMI(error); }

		/// <summary>True when the exception or one of its causes is of the given type.</summary>
		public static bool LH(Exception error, Type type)
		{
			for (Exception current = error; current != null; current = current.InnerException)
				if (type.IsInstanceOfType(current)) return true;
			return false;
		}

		/// <summary>The formatter's name as written in templates: the class name without "Formatter", lower case.</summary>
		public static string GetFormatterName(object formatter)
		{
			string name = formatter.GetType().Name;
			if (name.EndsWith("Formatter", StringComparison.Ordinal) && name.Length > 9) name = name.Substring(0, name.Length - 9);
			return name.ToLowerInvariant();
		}

		/// <summary>Parses a date (with the given pattern, or detected) and returns one part of it.</summary>
		public static IValue ParseDatePart(string value, int part, string format)
		{
			DateTimeValue date = string.IsNullOrEmpty(format) ? DateTimeValue.Parse(value) : DateTimeValue.L(value, format);
			if (part != DateTimeValue.YearField) throw new ArgumentOutOfRangeException(nameof(part));
			return new ScalarValue(date.A());
		}

		public static string XmlEncode(string value, bool encodeQuotes)
		{
			if (value == null) return null;
			StringBuilder result = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				switch (c)
				{
					case '&': result.Append("&amp;"); break;
					case '<': result.Append("&lt;"); break;
					case '>': result.Append("&gt;"); break;
					case '"': result.Append(encodeQuotes ? "&quot;" : "\""); break;
					case '\'': result.Append(encodeQuotes ? "&apos;" : "'"); break;
					default: result.Append(c); break;
				}
			}
			return result.ToString();
		}

		public static bool IsHexDigit(char c) { return Uri.IsHexDigit(c); }

		/// <summary>Splits on a delimiter, trimming the parts when asked and dropping empty ones.</summary>
		public static string[] PQ(string value, bool trim, string delimiter)
		{
			if (string.IsNullOrEmpty(value)) return new string[0];
			List<string> parts = new List<string>();
			foreach (string part in value.Split(new[] { delimiter }, StringSplitOptions.None))
			{
				string item = trim ? part.Trim() : part;
				if (item.Length > 0) parts.Add(item);
			}
			return parts.ToArray();
		}

		public static string[] Pg(string value, bool trim, char delimiter) { return PQ(value, trim, delimiter.ToString()); }
		public static string[] pt(string value, string delimiter) { return value == null ? new string[0] : value.Split(new[] { delimiter }, StringSplitOptions.None); }

		/// <summary>Joins split values with commas, each trimmed and stripped of enclosing double quotes.</summary>
		public static string aMj(string[] parts)
		{
			string[] values = new string[parts.Length];
			for (int index = 0; index < parts.Length; index++)
			{
				string item = parts[index].Trim();
				values[index] = item.Length >= 2 && item[0] == '"' && item[item.Length - 1] == '"' ? item.Substring(1, item.Length - 2).Replace("\"\"", "\"") : item;
			}
			return string.Join(",", values);
		}

		public static string PW(string value, string pattern, string replacement) { return value == null ? null : Regex.Replace(value, pattern, replacement); }
		public static string O(string folder, string name) { return Path.Combine(folder ?? "", name ?? ""); }
		public static bool aaN(string path) { return !string.IsNullOrEmpty(path) && File.Exists(path); }

		/// <summary>The host part of an absolute URL (the text between "//" and the next "/").</summary>
		public static string aaZ(string url)
		{
			if (url == null) return null;
			int start = url.IndexOf("//", StringComparison.Ordinal);
			start = start < 0 ? 0 : start + 2;
			int end = url.IndexOf('/', start);
			return end < 0 ? url.Substring(start) : url.Substring(start, end - start);
		}

		/// <summary>A certificate given inline: trimmed, with written "\n" sequences turned into line breaks; line breaks dropped when asked.</summary>
		public static string A(string cert, bool singleLine)
		{
			if (cert == null) return null;
			string value = cert.Trim().Replace("\\r\\n", "\n").Replace("\\n", "\n");
			return singleLine ? value.Replace("\r", "").Replace("\n", "") : value;
		}

		public static string aYQ(string cert) { return A(cert, false); }

		public static string C() { return Guid.NewGuid().ToString(); }
		public static long P() { return Environment.CurrentManagedThreadId; }

		public static byte[] Hr(string value, string encoding) { return Encoding.GetEncoding(encoding).GetBytes(value ?? ""); }
		public static string z(byte[] data, int offset, int length, string encoding) { return Encoding.GetEncoding(encoding).GetString(data, offset, length); }
		public static string aMx(byte[] data) { return data == null ? null : Encoding.UTF8.GetString(data); }
		public static string ajU(byte[] data) { return data == null ? null : Convert.ToBase64String(data); }
		public static byte[] ajV(string value) { return Convert.FromBase64String(value ?? ""); }
		public static string ajg(string value) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(value ?? "")); }
		public static string ajN(string value) { return Encoding.UTF8.GetString(Convert.FromBase64String(value ?? "")); }
		public static string ajI(string value) { return value == null ? null : WebUtility.HtmlDecode(value); }
		public static string aYh(string value) { return value == null ? null : Uri.EscapeDataString(value); }

		/// <summary>Removes the quotes around a JSON string and, when asked, its escapes.</summary>
		public static string pe(string value, bool unescape)
		{
			if (value == null || value.Length < 2 || value[0] != '"' || value[value.Length - 1] != '"') return value;
			value = value.Substring(1, value.Length - 2);
			return unescape ? Regex.Unescape(value.Replace("\\/", "/")) : value;
		}

		/// <summary>Value text of a capture: trimmed.</summary>
		public static string ajS(string value) { return value == null ? null : value.Trim(); }

		/// <summary>Value text of a capture in the alternate form: trimmed, without enclosing quotes.</summary>
		public static string ajQ(string value) { return value == null ? null : value.Trim().Trim('"'); }

		/// <summary>SQL LIKE pattern to a wildcard pattern: % becomes *, _ becomes ?.</summary>
		public static string aYI(string pattern) { return pattern == null ? null : pattern.Replace('%', '*').Replace('_', '?'); }

		/// <summary>Matches text against a pattern in which % stands for any run of characters.</summary>
		public static bool My(string pattern, string text, bool ignoreCase)
		{
			if (pattern == null || text == null) return false;
			if (ignoreCase)
			{
				pattern = pattern.ToUpperInvariant();
				text = text.ToUpperInvariant();
			}
			return WildcardMatcher.y(text, pattern.Replace('%', '*'));
		}

		/// <summary>Matches a path against an alternate pattern with * wildcards, ignoring case.</summary>
		public static bool HD(string pattern, string path) { return My(pattern == null ? null : pattern.Replace('*', '%'), path, true); }

		/// <summary>Adds every item to the collection.</summary>
		public static void HK<T>(object target, T[] items)
		{
			if (target == null || items == null) return;
			foreach (T item in items)
			{
				if (target is ICollection<T> typed) typed.Add(item);
				else ((IList)target).Add(item);
			}
		}

		public static void HK(object target, string[] items) { HK<string>(target, items); }

		public static ItemList3<string> aMM(string[] items)
		{
			ItemList3<string> result = new ItemList3<string>();
			foreach (string item in items) result.Add(item);
			return result;
		}

		public static AttributeEnumerator aMh(AttributeTable table) { return table.e(); }

		public static void Wait(object lockObject, int milliseconds) { lock (lockObject) Monitor.Wait(lockObject, milliseconds); }
		public static void L(object lockObject, int milliseconds) { Wait(lockObject, milliseconds); }
		public static void K(object lockObject, int milliseconds, bool ignoreInterrupt)
		{
			try
			{
				Wait(lockObject, milliseconds);
			}
			catch (ThreadInterruptedException)
			{
				if (!ignoreInterrupt) throw;
			}
		}

		public static void NotifyAll(object lockObject) { lock (lockObject) Monitor.PulseAll(lockObject); }
	}
}
