/*
 * Converts between OpenPGP ASCII armor and the binary bytes it carries, and passes binary input or
 * output through unchanged. Reading takes bytes from a pushed-back byte, an in-memory array or a
 * stream and splits them into lines. It parses the armor header line and its headers, then yields
 * either dash-unescaped clear text or base64-decoded body bytes through the shared decoded queue,
 * updating the running CRC as it goes. Writing builds text in TextBuffer pieces and sends them to
 * output. The calls v, wI and Nd must come in that order, because started, signatureStarted,
 * lineStart, encodePending and crc carry state between them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SapHana.Metadata {
	/// <summary>
	/// OpenPGP ASCII armor, read and written. A is the kind: 0 message, 1 public key block, 2
	/// private key block, 5 signature, 6 clear-signed message, 99 binary (no armor). Reading:
	/// m(data) decodes armor held in memory (C/D the data, W the clear text), O starts reading a
	/// stream (wx gives the decoded data; C(buffer, n, true) the clear text and then with false the
	/// signature). Writing: t, K, headers (e, v, C), then F(target) for memory or, after Iy(output),
	/// v(text) for clear text, wI for data and Nd to end. m/y/B/A(name) read the headers.
	/// </summary>
	internal sealed class PgpArmorReader : PgpPacketSink, PgpPacketContainer {
		private const string Begin = "-----BEGIN ";
		private const string SignatureLabel = "PGP SIGNATURE";
		/// <summary>
		/// Starts at 99, so an object with nothing read or set passes its data through without
		/// armor.
		/// </summary>
		private int kind = 99;
		private readonly List<string> names = new List<string>();
		private readonly List<string> values = new List<string>();
		/// <summary>
		/// Holds the Hash header values of a clear-signed message, joined with commas when several
		/// Hash lines appear before the signature.
		/// </summary>
		private string hashName = "";
		/// <summary>
		/// When true, header values are written in 64-character pieces.
		/// </summary>
		private bool splitHeaders = true;
		private TextBuffer data = new TextBuffer();
		private string clearText = "";
		private IPgpHandler handler;
		private ContentStream input;
		private byte[] memory;
		private int memoryPosition;
		private readonly MemoryStream lineBuffer = new MemoryStream();
		/// <summary>
		/// One byte that O read ahead to test for binary input, or -1 when there is none; RawByte
		/// returns it before any other source.
		/// </summary>
		private int pushedBack = -1;
		private bool inputEnded;
		private readonly Queue<byte> decoded = new Queue<byte>();
		private bool bodyEnded;
		private bool inClearText;
		/// <summary>
		/// Line ending of the last clear-text line, held back until another clear-text line
		/// follows, so the ending just before the signature line is never emitted.
		/// </summary>
		private byte[] pendingEnding = new byte[0];
		private ContentStream output;
		private bool started;
		private bool signatureStarted;
		/// <summary>
		/// True at the start of an output line; it is kept across v calls, so dash escaping sees
		/// lines that are split between buffers.
		/// </summary>
		private bool lineStart = true;
		/// <summary>
		/// Bytes given to wI that do not yet fill a 48-byte group.
		/// </summary>
		private readonly MemoryStream encodePending = new MemoryStream();
		/// <summary>
		/// Running CRC of the body bytes, decoded by wx or encoded by wI, started from the armor
		/// CRC's initial value.
		/// </summary>
		private int crc = 0xB704CE;

		public int A() { return kind; }

		/// <summary>
		/// Index of the first header with that name, ignoring case, or -1; Headers uses it to skip
		/// the Version header when one is already set.
		/// </summary>
		public int A(string name) { return names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)); }

		public byte[] C() { return data.q(); }

		public int D() { return data.u(); }

		public string W() { return clearText; }

		public string q() { return hashName; }

		public int m() { return names.Count; }

		public string y(int index) { return names[index]; }

		public string B(int index) { return values[index]; }

		/// <summary>
		/// Resizes both header lists together, padding with empty names and values, so the index
		/// setters can address any index below count.
		/// </summary>
		public void e(int count) {
			while (names.Count < count) {
				names.Add("");
				values.Add("");
			}
			if (names.Count > count) {
				names.RemoveRange(count, names.Count - count);
				values.RemoveRange(count, values.Count - count);
			}
		}

		public void v(int index, string name) { names[index] = name ?? ""; }

		public void C(int index, string value) { values[index] = value ?? ""; }

		public void u(bool value) { splitHeaders = value; }

		public void t(int value) { kind = value; }

		public void K(string value) { hashName = value ?? ""; }

		public void H(string escapedText) { clearText = escapedText ?? ""; }

		public void P(byte[] value, int length) { data.K(value, length); }

		public void L(IPgpHandler value) { handler = value; }

		public void Iy(ContentStream value) { output = value; }

		private static string Label(int value) {
			switch (value) {
			case 1: return "PGP PUBLIC KEY BLOCK";
			case 2: return "PGP PRIVATE KEY BLOCK";
			case 5: return SignatureLabel;
			case 6: return "PGP SIGNED MESSAGE";
			default: return "PGP MESSAGE";
			}
		}

		/// <summary>
		/// Matching is by prefix, so any label not listed here, including plain PGP MESSAGE, gives
		/// 0.
		/// </summary>
		private static int Kind(string label) {
			if (label.StartsWith("PGP PUBLIC KEY BLOCK")) return 1;
			if (label.StartsWith("PGP PRIVATE KEY BLOCK")) return 2;
			if (label.StartsWith(SignatureLabel)) return 5;
			if (label.StartsWith("PGP SIGNED MESSAGE")) return 6;
			return 0;
		}

		// ---- reading ----

		private int RawByte() {
			// Sources are tried in order: the pushed-back byte, then the memory array when set,
			// then the stream; only bytes read from the stream are reported to the handler.
			if (pushedBack >= 0) {
				int value = pushedBack;
				pushedBack = -1;
				return value;
			}
			if (memory != null) {
				return memoryPosition < memory.Length ? memory[memoryPosition++] : -1;
			}
			// Once the stream has returned end, inputEnded stops any further reads from it.
			if (inputEnded || input == null) {
				return -1;
			}
			int b = input.ReadByte();
			if (b < 0) {
				inputEnded = true;
				return -1;
			}
			if (handler != null) {
				handler.OnBytesProcessed(1);
			}
			return b;
		}

		private int RawRead(byte[] buffer, int count) {
			// With memory or a pending pushed-back byte, bytes go one at a time through RawByte so
			// the pushed-back byte comes first; otherwise the stream is read in bulk.
			if (memory != null || pushedBack >= 0) {
				int n = 0;
				int b;
				while (n < count && (b = RawByte()) >= 0) {
					buffer[n++] = (byte)b;
				}
				return n;
			}
			if (inputEnded || input == null) {
				return 0;
			}
			int read = input.Read(buffer, 0, count);
			if (read <= 0) {
				inputEnded = true;
				return 0;
			}
			if (handler != null) {
				handler.OnBytesProcessed(read);
			}
			return read;
		}

		/// <summary>The next line with its line ending, or null at the end.</summary>
		private byte[] ReadLine() {
			// Reads bytes up to and including a newline. A partial last line is still returned,
			// and null comes only when no byte was read; for example "abc" with no newline gives
			// those three bytes, and the next call gives null.
			lineBuffer.SetLength(0);
			int b;
			while ((b = RawByte()) >= 0) {
				lineBuffer.WriteByte((byte)b);
				if (b == '\n') {
					break;
				}
			}
			return lineBuffer.Length == 0 && b < 0 ? null : lineBuffer.ToArray();
		}

		/// <summary>
		/// Decodes as UTF-8 and drops trailing CR and LF, so CRLF and LF endings read alike.
		/// </summary>
		private static string Text(byte[] line) { return Encoding.UTF8.GetString(line).TrimEnd('\r', '\n'); }

		/// <summary>Reads up to the armor header line and the headers after it.</summary>
		private void ReadHeader() {
			byte[] line;
			while ((line = ReadLine()) != null) {
				string text = Text(line).Trim();
				// Lines before the armor header line are skipped. The label is the text between
				// "-----BEGIN " and the trailing five dashes; for example "-----BEGIN PGP
				// SIGNATURE-----" gives "PGP SIGNATURE" and kind 5.
				if (text.StartsWith(Begin + "PGP") && text.EndsWith("-----")) {
					kind = Kind(text.Substring(Begin.Length, text.Length - Begin.Length - 5));
					ReadHeaders();
					// For kind 6 the clear text follows the headers, so reading by C(…, true) is
					// enabled.
					inClearText = kind == 6;
					return;
				}
			}
			throw new ArchiveException(123, "No OpenPGP armor header was found.");
		}

		private void ReadHeaders() {
			byte[] line;
			while ((line = ReadLine()) != null) {
				string text = Text(line);
				if (text.Trim().Length == 0) {
					return;
				}
				// A header is split at its first colon-space; a line without one becomes a name
				// with an empty value. A blank line ends the headers.
				int colon = text.IndexOf(": ", StringComparison.Ordinal);
				string name = colon < 0 ? text.Trim() : text.Substring(0, colon);
				string value = colon < 0 ? "" : text.Substring(colon + 2);
				// Hash headers are collected only from the clear-signed header, not from the
				// signature block's headers, which are read later into the same lists.
				if (kind == 6 && !signatureStarted && name.Equals("Hash", StringComparison.OrdinalIgnoreCase)) {
					hashName = hashName.Length == 0 ? value : hashName + "," + value;
				}
				names.Add(name);
				values.Add(value);
			}
		}

		/// <summary>Starts reading a stream: armored text, or binary data (kind 99).</summary>
		public void O(ContentStream source, bool allowEmpty) {
			input = source;
			memory = null;
			// Empty input fails unless allowEmpty is set, in which case it reads as binary with no
			// body.
			int first = RawByte();
			if (first < 0) {
				if (!allowEmpty) {
					throw new ArchiveException(141, PgpUtilities.ju(141));
				}
				kind = 99;
				bodyEnded = true;
				return;
			}
			// The byte is pushed back so that ReadHeader or wx sees it again.
			pushedBack = first;
			// ASCII armor never has bit 7 set, so a first byte with that bit is taken as the start
			// of binary input.
			if ((first & 0x80) != 0) {
				kind = 99;
				return;
			}
			ReadHeader();
		}

		/// <summary>Decodes armor held in memory (the flag is not used: the checksum is always tested).</summary>
		public void m(TextBuffer armored, bool flag) {
			// Reading switches to the array, and the header lists are emptied so that only this
			// armor's headers remain.
			memory = armored.q();
			memoryPosition = 0;
			names.Clear();
			values.Clear();
			ReadHeader();
			byte[] buffer = new byte[65536];
			int n;
			// The clear text must be read first, because C(…, false) drains and discards any clear
			// text still unread.
			if (kind == 6) {
				TextBuffer text = new TextBuffer();
				while ((n = C(buffer, buffer.Length, true)) > 0) {
					text.L(buffer, n);
				}
				clearText = Encoding.UTF8.GetString(text.q());
			}
			data.B();
			// Kind 6 decodes the signature block that follows the clear text; other kinds decode
			// their single armored body.
			while ((n = kind == 6 ? C(buffer, buffer.Length, false) : wx(buffer, buffer.Length)) > 0) {
				data.L(buffer, n);
			}
		}

		/// <summary>Reads clear text (true, dash escapes removed) or the decoded signature after it (false).</summary>
		public int C(byte[] buffer, int count, bool text) {
			// Asking for the signature first skips any remaining clear text in 8192-byte steps.
			if (!text) {
				while (inClearText) {
					C(new byte[8192], 8192, true);
				}
				return wx(buffer, count);
			}
			// Returns -1 when the message is not clear-signed or its clear text is finished.
			if (!inClearText) {
				return -1;
			}
			// Lines are read until at least one byte is queued or the signature header line ends
			// the clear text; reaching the end of input first is an error.
			while (decoded.Count == 0 && inClearText) {
				byte[] line = ReadLine();
				if (line == null) {
					throw new ArchiveException(119, "The signature of the clear-signed message is missing.");
				}
				string content = Text(line);
				if (content.Trim() == Begin + SignatureLabel + "-----") {
					inClearText = false;
					signatureStarted = true;
					ReadHeaders();
					break;
				}
				// The previous line's ending is queued only now that another clear-text line
				// follows. For example, the lines "a\r\n" and "- -b\r\n" followed by the signature
				// line give "a\r\n-b".
				foreach (byte b in pendingEnding) {
					decoded.Enqueue(b);
				}
				int end = line.Length;
				while (end > 0 && (line[end - 1] == '\n' || line[end - 1] == '\r')) {
					end--;
				}
				pendingEnding = StringUtil2.subArray(line, end, line.Length - end);
				// A leading "- " dash escape is removed.
				int start = end >= 2 && line[0] == '-' && line[1] == ' ' ? 2 : 0;
				for (int index = start; index < end; index++) {
					decoded.Enqueue(line[index]);
				}
			}
			int written = 0;
			while (written < count && decoded.Count > 0) {
				buffer[written++] = decoded.Dequeue();
			}
			// Also returns -1 when the signature line was reached with nothing queued.
			return written > 0 ? written : -1;
		}

		/// <summary>Reads decoded data: base64 lines of armor, or the bytes of binary input.</summary>
		public int wx(byte[] buffer, int count) {
			// Binary input is passed through as it is read.
			if (kind == 99) {
				int n = RawRead(buffer, count);
				return n > 0 ? n : -1;
			}
			while (decoded.Count == 0 && !bodyEnded) {
				byte[] line = ReadLine();
				if (line == null) {
					throw new ArchiveException(123, "The ASCII armor is not complete.");
				}
				string content = Text(line).Trim();
				// A line starting with '=' is the checksum, and one starting with "-----END" ends
				// the body. Only a checksum of exactly four base64 characters (three bytes) is
				// compared with the CRC of all decoded bytes; after either line, later calls
				// return -1.
				if (content.StartsWith("=") || content.StartsWith("-----END")) {
					if (content.StartsWith("=") && content.Length == 5) {
						byte[] sum = Convert.FromBase64String(content.Substring(1));
						if ((sum[0] << 16 | sum[1] << 8 | sum[2]) != (crc & 0xFFFFFF)) {
							throw new ArchiveException(123, "The ASCII armor checksum does not match.");
						}
					}
					bodyEnded = true;
					break;
				}
				// Blank lines inside the body are skipped.
				if (content.Length == 0) {
					continue;
				}
				byte[] bytes = Convert.FromBase64String(content);
				// The CRC is updated for each line before its bytes are queued, so the checksum
				// covers every decoded byte, including bytes not yet returned.
				crc = Crc(crc, bytes, bytes.Length);
				foreach (byte b in bytes) {
					decoded.Enqueue(b);
				}
			}
			int written = 0;
			while (written < count && decoded.Count > 0) {
				buffer[written++] = decoded.Dequeue();
			}
			return written > 0 ? written : -1;
		}

		/// <summary>
		/// Each byte is XORed into the top of a 24-bit register, then eight shifts each reduce by
		/// the polynomial when bit 24 is set. The result is masked to 24 bits so it can be passed
		/// back in for the next piece.
		/// </summary>
		private static int Crc(int value, byte[] bytes, int count) {
			for (int index = 0; index < count; index++) {
				value ^= bytes[index] << 16;
				for (int bit = 0; bit < 8; bit++) {
					value <<= 1;
					if ((value & 0x1000000) != 0) {
						value ^= 0x1864CFB;
					}
				}
			}
			return value & 0xFFFFFF;
		}

		// ---- writing ----

		private void Headers(TextBuffer target) {
			// A Version header from PgpUtilities.R is written first, only when R is non-empty and
			// no header named Version exists; headers with empty names are skipped, and a blank
			// line ends the list.
			if (PgpUtilities.R().Length > 0 && A("Version") < 0) {
				Header(target, "Version", PgpUtilities.R());
			}
			for (int index = 0; index < names.Count; index++) {
				if (names[index].Length > 0) {
					Header(target, names[index], values[index]);
				}
			}
			target.H("\r\n");
		}

		private void Header(TextBuffer target, string name, string value) {
			// With splitting on, a value is written as 64-character pieces, each with the same
			// name; for example a 150-character value gives lines of 64, 64 and 22 characters. The
			// start == 0 test still writes one line for an empty value.
			int size = splitHeaders ? 64 : int.MaxValue;
			for (int start = 0; start == 0 || start < value.Length; start += size) {
				target.H(name + ": " + value.Substring(start, Math.Min(size, value.Length - start)) + "\r\n");
			}
		}

		private static void Base64(TextBuffer target, byte[] bytes, int count) {
			string text = Convert.ToBase64String(bytes, 0, count);
			// Base64 text is broken into lines of 64 characters.
			for (int start = 0; start < text.Length; start += 64) {
				target.H(text.Substring(start, Math.Min(64, text.Length - start)) + "\r\n");
			}
		}

		private void Block(TextBuffer target, int blockKind, byte[] bytes, int count) {
			target.H(Begin + Label(blockKind) + "-----\r\n");
			Headers(target);
			Base64(target, bytes, count);
			// This checksum starts from the initial value, independent of the crc field that
			// streaming uses.
			int sum = Crc(0xB704CE, bytes, count);
			target.H("=" + Convert.ToBase64String(new byte[] { (byte)(sum >> 16), (byte)(sum >> 8), (byte)sum }) + "\r\n");
			target.H("-----END " + Label(blockKind) + "-----\r\n");
		}

		/// <summary>Writes the armored form of the data (and the clear text for kind 6) to target.</summary>
		public void F(TextBuffer target) {
			// The binary kind writes the stored data unchanged.
			if (kind == 99) {
				target.L(data.q(), data.u());
				return;
			}
			if (kind == 6) {
				// The clear text is written as stored, so H must be given text that is already
				// dash-escaped; the signature data goes into a kind 5 block.
				target.H(Begin + Label(6) + "-----\r\nHash: " + hashName + "\r\n\r\n");
				target.H(clearText);
				target.H("\r\n");
				Block(target, 5, data.q(), data.u());
				return;
			}
			Block(target, kind, data.q(), data.u());
		}

		private void Write(TextBuffer text) {
			byte[] bytes = text.q();
			output.Write(bytes, 0, bytes.Length);
		}

		/// <summary>Writes clear text of a clear-signed message, dash-escaping lines that need it.</summary>
		public void v(byte[] buffer, int count, bool text) {
			TextBuffer target = new TextBuffer();
			// The clear-signed header line and its Hash line are written once, by the first call.
			if (!started) {
				started = true;
				target.H(Begin + Label(6) + "-----\r\nHash: " + hashName + "\r\n\r\n");
			}
			if (text) {
				for (int index = 0; index < count; index++) {
					// A line starting with '-' or with "From " gets "- " in front of it; the "From
					// " test looks only within this buffer.
					if (lineStart && (buffer[index] == '-' || (buffer[index] == 'F' && index + 5 <= count && Encoding.ASCII.GetString(buffer, index, 5) == "From "))) {
						target.H("- ");
					}
					target.F(buffer[index]);
					lineStart = buffer[index] == '\n';
				}
			} else {
				// With text false, the bytes are written without escaping.
				target.L(buffer, count);
			}
			Write(target);
		}

		private void StartBlock() {
			// Runs only once; signatureStarted keeps wI and Nd from writing a second armor header.
			if (signatureStarted) {
				return;
			}
			signatureStarted = true;
			TextBuffer target = new TextBuffer();
			// For kind 6 the clear text is ended with CRLF and the armor opens as a signature
			// block; if v was never called, the clear-signed header is written here first.
			if (kind == 6) {
				if (!started) {
					started = true;
					target.H(Begin + Label(6) + "-----\r\nHash: " + hashName + "\r\n\r\n");
				}
				target.H("\r\n");
			}
			target.H(Begin + Label(kind == 6 ? 5 : kind) + "-----\r\n");
			Headers(target);
			Write(target);
		}

		public void wI(byte[] bytes, int count) {
			if (kind == 99) {
				output.Write(bytes, 0, count);
				return;
			}
			StartBlock();
			crc = Crc(crc, bytes, count);
			encodePending.Write(bytes, 0, count);
			// Only whole 48-byte groups are encoded, since 48 bytes make exactly one 64-character
			// base64 line with no padding. For example, 100 pending bytes encode 96 as two lines
			// and keep 4 for later.
			int whole = (int)(encodePending.Length / 48 * 48);
			if (whole > 0) {
				byte[] all = encodePending.ToArray();
				TextBuffer target = new TextBuffer();
				Base64(target, all, whole);
				Write(target);
				encodePending.SetLength(0);
				encodePending.Write(all, whole, all.Length - whole);
			}
		}

		public void Nd(bool close) {
			// Binary output needs no ending. Otherwise the kept bytes are encoded, possibly with
			// padding, then the running CRC and the END line are written; calling StartBlock here
			// means empty data still produces a complete block.
			if (kind != 99) {
				StartBlock();
				byte[] rest = encodePending.ToArray();
				TextBuffer target = new TextBuffer();
				if (rest.Length > 0) {
					Base64(target, rest, rest.Length);
				}
				encodePending.SetLength(0);
				target.H("=" + Convert.ToBase64String(new byte[] { (byte)(crc >> 16), (byte)(crc >> 8), (byte)crc }) + "\r\n");
				target.H("-----END " + Label(kind == 6 ? 5 : kind) + "-----\r\n");
				Write(target);
			}
		}
	}
}
