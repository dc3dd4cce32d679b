/*
 * Keeps all content in one StringBuilder, where a character stands for one byte (0..255) when the
 * content came from bytes, and for ordinary text otherwise. The many short public members are
 * aliases that route to a few private helpers: Set replaces the content, AppendBytes and SetBytes
 * widen bytes to characters, Bytes narrows them back, LeadingNumber parses, and Printf formats.
 * The builder is the only state, and no call order is required.
 */
using System;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A growable buffer that holds text or binary data, one byte a character (0..255). Member roles
	/// are read off the callers: u() length, u(s) set, i() text, H(s) append, q() the bytes, z/HW cut
	/// the front, y keeps a range, HE/HS/Hb find, Hl/Hm/Ho/HQ test, C/O printf-style append/set, HC
	/// URL-encoded append, X percent-decode; the Java-style names are the byte view of the packet code.
	/// </summary>
	internal sealed class TextBuffer
	{
		/// <summary>
		/// Every member reads or writes this builder; the Text property copies it to a new string
		/// on each read, so each search or test pays for a full copy.
		/// </summary>
		private readonly StringBuilder text = new StringBuilder();

		private string Text => this.text.ToString();

		private void Set(string value)
		{
			this.text.Clear();
			this.text.Append(value);
		}

		private void AppendBytes(byte[] data, int offset, int count)
		{
			if (data == null) return;
			// Count is clipped to what remains after offset: with a 10-byte array, offset 0 and
			// count 20, ten characters are appended.
			count = Math.Min(count, data.Length - offset);
			// Each byte becomes the character with the same code (0xE9 becomes U+00E9), so Bytes
			// gives back the same byte values.
			for (int index = 0; index < count; index++) this.text.Append((char)data[offset + index]);
		}

		private void SetBytes(byte[] data, int count)
		{
			this.text.Clear();
			// A null array leaves the buffer empty after the clear.
			if (data != null) this.AppendBytes(data, 0, count);
		}

		/// <summary>The bytes of the buffer; text with characters above 255 is given as UTF-8.</summary>
		private byte[] Bytes()
		{
			string value = this.Text;
			// One character above 255 switches the whole result to UTF-8, so the byte count can
			// differ from the length: "aé" gives 2 bytes, while "a€" gives 4.
			foreach (char c in value)
				if (c > 0xFF) return Encoding.UTF8.GetBytes(value);
			byte[] result = new byte[value.Length];
			// The cast is lossless here because the loop above found every character at or below
			// 255.
			for (int index = 0; index < result.Length; index++) result[index] = (byte)value[index];
			return result;
		}

		/// <summary>The leading integer of the trimmed text (0 when there is none).</summary>
		private long LeadingNumber()
		{
			string value = this.Text.Trim();
			// A sign is accepted only as the first character; digits are then scanned, so "
			// -42abc" yields -42, while "abc", a lone "-" or a run of digits too long for a long
			// make TryParse fail and give 0.
			int end = value.Length > 0 && (value[0] == '-' || value[0] == '+') ? 1 : 0;
			while (end < value.Length && char.IsDigit(value[end])) end++;
			long result;
			return long.TryParse(value.Substring(0, end), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result) ? result : 0L;
		}

		/// <summary>printf-style formatting: %s, %d (with l/ll/h modifiers), %x, %c, %f and %%.</summary>
		internal static string Printf(string format, object[] args)
		{
			StringBuilder result = new StringBuilder();
			int next = 0;
			for (int index = 0; index < format.Length; index++)
			{
				char c = format[index];
				// A '%' that is the last character is copied as it is.
				if (c != '%' || index + 1 >= format.Length)
				{
					result.Append(c);
					continue;
				}
				// Start remembers the '%' so that a specification cut off by the end of the format
				// is copied unchanged at the break below.
				int start = index++;
				if (format[index] == '%')
				{
					result.Append('%');
					continue;
				}
				bool left = false, zero = false;
				// Only the '-' and '0' flags change the output; '+', space and '#' are accepted
				// and skipped.
				while (index < format.Length && "-+ 0#".IndexOf(format[index]) >= 0)
				{
					if (format[index] == '-') left = true;
					if (format[index] == '0') zero = true;
					index++;
				}
				int width = 0, precision = -1;
				while (index < format.Length && char.IsDigit(format[index])) width = width * 10 + (format[index++] - '0');
				// A '.' starts the precision, so "%.2f" sets it to 2, and a bare "%.f" sets it to
				// 0.
				if (index < format.Length && format[index] == '.')
				{
					precision = 0;
					while (++index < format.Length && char.IsDigit(format[index])) precision = precision * 10 + (format[index] - '0');
				}
				while (index < format.Length && "hlLqjzt".IndexOf(format[index]) >= 0) index++;
				// Length modifiers were skipped just above, so "%lld" and "%hd" behave like "%d".
				if (index >= format.Length)
				{
					result.Append(format, start, format.Length - start);
					break;
				}
				// Arguments are consumed in order; a missing argument is null, which the Convert
				// calls turn into 0, '\0' or "".
				object arg = next < (args == null ? 0 : args.Length) ? args[next++] : null;
				string piece;
				switch (format[index])
				{
					case 'd':
					case 'i':
					case 'u':
						// 'u' also goes through a signed long, so it prints negative values with a
						// minus sign.
						piece = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
						break;
					case 'x':
						// For example, 255 gives "ff", and 'X' below gives "FF".
						piece = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString("x");
						break;
					case 'X':
						piece = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString("X");
						break;
					case 'f':
						// Six decimals are the default: 3.5 gives "3.500000", and "%.2f" gives
						// "3.50".
						piece = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + (precision < 0 ? 6 : precision), CultureInfo.InvariantCulture);
						break;
					case 'c':
						piece = Convert.ToChar(arg, CultureInfo.InvariantCulture).ToString();
						break;
					default:
						// Covers 's' and any other conversion letter; precision truncates, so
						// "%.3s" of "abcdef" gives "abc".
						piece = Convert.ToString(arg, CultureInfo.InvariantCulture) ?? "";
						if (precision >= 0 && piece.Length > precision) piece = piece.Substring(0, precision);
						break;
				}
				if (piece.Length < width)
					piece = left ? piece.PadRight(width) : piece.PadLeft(width, zero && format[index] != 's' ? '0' : ' ');
				result.Append(piece);
			}
			return result.ToString();
		}

		/// <summary>
		/// A start past the end returns -1 instead of letting IndexOf throw.
		/// </summary>
		public int A(string value, int start) { return start > this.text.Length ? -1 : this.Text.IndexOf(value, start, StringComparison.Ordinal); }
		public void Append(string value) { this.text.Append(value); }
		public void Append(long value) { this.text.Append(value.ToString(CultureInfo.InvariantCulture)); }
		public void Append(byte[] data) { if (data != null) this.AppendBytes(data, 0, data.Length); }
		public void AppendChar(char value) { this.text.Append(value); }
		public void B() { this.text.Clear(); }
		public void C(char value) { this.text.Append(value); }
		public void C(string format, params object[] args) { this.text.Append(Printf(format, args)); }
		public void Clear() { this.text.Clear(); }
		public void D(int count, char value) { if (count > 0) this.text.Append(value, count); }
		/// <summary>
		/// Only the low byte is kept: 0x1FF is appended as character 0xFF.
		/// </summary>
		public void F(int value) { this.text.Append((char)(value & 0xFF)); }
		public int GetLength() { return this.text.Length; }
		public string GetText() { return this.Text; }
		public void H(string value) { this.text.Append(value); }
		/// <summary>
		/// Appends at most length characters of the value.
		/// </summary>
		public void H(string value, int length) { if (value != null) this.text.Append(value, 0, Math.Min(length, value.Length)); }
		public long H() { return this.LeadingNumber(); }
		/// <summary>
		/// Uri.EscapeDataString percent-encodes the UTF-8 form; null or empty appends nothing.
		/// </summary>
		public void HC(string value) { if (!string.IsNullOrEmpty(value)) this.text.Append(Uri.EscapeDataString(value)); }
		public int HE(char value) { return this.Text.IndexOf(value); }

		/// <summary>Appends the bytes as hex, 16 a line.</summary>
		public void HF(byte[] data)
		{
			if (data == null) return;
			for (int index = 0; index < data.Length; index++)
			{
				this.text.Append(data[index].ToString("X2"));
				// A line break follows every sixteenth byte and the last byte, so three bytes give
				// "01 02 03\r\n".
				this.text.Append(index % 16 == 15 || index == data.Length - 1 ? "\r\n" : " ");
			}
		}

		public bool HH(string value) { return string.Equals(this.Text, value, StringComparison.Ordinal); }

		/// <summary>Appends the character unless the text already ends with it.</summary>
		public void HK(char value) { if (this.text.Length == 0 || this.text[this.text.Length - 1] != value) this.text.Append(value); }

		public bool HQ(string value) { return string.Equals(this.Text, value, StringComparison.Ordinal); }
		public int HS(char value) { return this.Text.LastIndexOf(value); }
		public char HT(int index) { return this.text[index]; }
		public void HW(int count) { this.z(count); }
		public int Hb(string value) { return this.Text.IndexOf(value, StringComparison.Ordinal); }
		public bool Hl(string value) { return value != null && this.Text.EndsWith(value, StringComparison.Ordinal); }
		public bool Hm(string value) { return value != null && this.Text.StartsWith(value, StringComparison.Ordinal); }
		public void Hn(TextBuffer other) { this.Set(other == null ? "" : other.Text); }
		public bool Ho(string value) { return value != null && this.Text.Contains(value, StringComparison.Ordinal); }
		public string Hu(int start) { return start >= this.text.Length ? "" : this.Text.Substring(start); }

		/// <summary>Trims white space at both ends.</summary>
		public void J() { this.W(); }

		/// <summary>True when the buffer holds exactly the first count bytes of data.</summary>
		public bool J(byte[] data, int count)
		{
			// The length must equal count exactly before the characters are compared with the
			// bytes one by one.
			if (data == null || count > data.Length || this.text.Length != count) return false;
			for (int index = 0; index < count; index++)
				if (this.text[index] != (char)data[index]) return false;
			return true;
		}

		public void K(byte[] data, int count) { this.SetBytes(data, count); }
		public void K(long value) { this.Set(value.ToString(CultureInfo.InvariantCulture)); }
		public void L(byte[] data, int count) { this.AppendBytes(data, 0, count); }
		public void O(string format, params object[] args) { this.Set(Printf(format, args)); }
		public void P(byte[] data) { this.SetBytes(data, data == null ? 0 : data.Length); }

		/// <summary>Sets the Base64 form of the UTF-8 bytes of the first length characters.</summary>
		public void SL(string value, int length)
		{
			value = value ?? "";
			// The length is clipped to the string, so "héllo" with length 2 becomes the Base64 of
			// the 3 UTF-8 bytes of "hé".
			this.Set(Convert.ToBase64String(Encoding.UTF8.GetBytes(value.Substring(0, Math.Min(length, value.Length)))));
		}

		public void SetText(string value) { this.Set(value); }
		/// <summary>
		/// The cast to int keeps only the low 32 bits of a parsed value outside the int range.
		/// </summary>
		public int ToInt() { return (int)this.LeadingNumber(); }
		public long ToLong() { return this.LeadingNumber(); }

		public void TrimEnd(char value)
		{
			int length = this.text.Length;
			while (length > 0 && this.text[length - 1] == value) length--;
			// Shortening the builder's length drops the trailing run found by the loop; a buffer
			// made only of that character becomes empty.
			this.text.Length = length;
		}

		/// <summary>Percent-decodes the text and reads the result as UTF-8 when it is valid UTF-8.</summary>
		public void UrlDecode()
		{
			// Percent-decoding first leaves one character for each decoded byte, so "%C3%A9"
			// becomes the two characters 0xC3 and 0xA9.
			this.X();
			byte[] data = this.Bytes();
			// When StringUtil2.UW accepts the bytes, they are read again as UTF-8 ("é" in the
			// example); otherwise the one-character-per-byte form stays.
			if (StringUtil2.UW(data)) this.W(data);
		}

		public void W() { this.Set(this.Text.Trim()); }
		public void W(byte[] data) { this.Set(data == null ? "" : Encoding.UTF8.GetString(data)); }

		/// <summary>Percent-decodes the text in place; each %XX becomes the character of that byte.</summary>
		public void X()
		{
			string value = this.Text;
			StringBuilder result = new StringBuilder(value.Length);
			for (int index = 0; index < value.Length; index++)
			{
				int high, low;
				// A '%' must have two hex digits after it; "%zz" or a '%' near the end is copied
				// unchanged.
				if (value[index] == '%' && index + 2 < value.Length && (high = HexValue(value[index + 1])) >= 0 && (low = HexValue(value[index + 2])) >= 0)
				{
					// For example, "%41" becomes 'A'.
					result.Append((char)(high * 16 + low));
					index += 2;
				}
				else
				{
					result.Append(value[index]);
				}
			}
			this.Set(result.ToString());
		}

		private static int HexValue(char c)
		{
			if (c >= '0' && c <= '9') return c - '0';
			if (c >= 'a' && c <= 'f') return c - 'a' + 10;
			if (c >= 'A' && c <= 'F') return c - 'A' + 10;
			return -1;
		}

		public void append(byte[] data, int count) { this.AppendBytes(data, 0, count); }
		public void appendAll(byte[] data) { this.Append(data); }
		public void appendBuffer(TextBuffer other) { if (other != null) this.text.Append(other.text); }
		public void appendNumber(int value) { this.text.Append(value.ToString(CultureInfo.InvariantCulture)); }
		public void appendString(string value) { this.text.Append(value); }
		public void appendText(string value) { this.text.Append(value); }
		public byte byteAt(int index) { return (byte)this.text[index]; }

		public byte[] bytesFrom(int offset)
		{
			byte[] all = this.Bytes();
			byte[] result = new byte[Math.Max(0, all.Length - offset)];
			// The offset counts bytes of the Bytes form, which differs from the character index
			// once the UTF-8 form is chosen.
			Array.Copy(all, offset, result, 0, result.Length);
			return result;
		}

		public void clear() { this.text.Clear(); }
		public void copyFrom(byte[] data, int count) { this.SetBytes(data, count); }
		public void discard(int count) { this.z(count); }
		public int e() { return (int)this.LeadingNumber(); }
		public void e(string value, int length) { this.Set(""); this.H(value, length); }
		public int getLength() { return this.text.Length; }
		public string i() { return this.Text; }
		public void i(long value) { this.text.Append(value.ToString(CultureInfo.InvariantCulture)); }
		public void m(string oldValue, string newValue) { if (!string.IsNullOrEmpty(oldValue)) this.text.Replace(oldValue, newValue ?? ""); }
		public void m() { this.Set(this.Text.ToLowerInvariant()); }
		public void m(byte[] data) { this.Append(data); }
		public void n(int value) { this.text.Append(value.ToString(CultureInfo.InvariantCulture)); }
		public byte[] q() { return this.Bytes(); }
		/// <summary>
		/// Only the low byte of the value is stored, as in F.
		/// </summary>
		public void setByteAt(int index, int value) { this.text[index] = (char)(value & 0xFF); }
		public void setBytes(byte[] data) { this.P(data); }

		public void setLength(int length)
		{
			// Shrinking cuts the tail, and a negative length empties the buffer; growing pads with
			// '\0' characters.
			if (length < this.text.Length) this.text.Length = Math.Max(0, length);
			else this.text.Append('\0', length - this.text.Length);
		}

		public byte[] toBytes() { return this.Bytes(); }
		public string toText() { return this.Text; }
		public int u() { return this.text.Length; }
		public void u(string value) { this.Set(value); }
		public void v() { this.Set(this.Text.ToLowerInvariant()); }
		public void v(int value) { this.text.Append(value.ToString(CultureInfo.InvariantCulture)); }

		/// <summary>Keeps only the characters from start up to (not including) end.</summary>
		public void y(int start, int end)
		{
			// End is capped at the length and start is held between 0 and end: with 5 characters,
			// y(3, 10) keeps the characters at 3 and 4, and y(4, 2) leaves the buffer empty.
			end = Math.Min(end, this.text.Length);
			start = Math.Max(0, Math.Min(start, end));
			this.Set(this.Text.Substring(start, end - start));
		}

		/// <summary>Removes the first count characters.</summary>
		public void z(int count) { this.text.Remove(0, Math.Max(0, Math.Min(count, this.text.Length))); }
	}
}
