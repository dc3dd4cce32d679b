/*
 * Splits streamed characters into CSV fields and rows with a state machine that reads one
 * character at a time. Each field goes to sink.AddValue and each finished row to
 * sink.CommitRecord. Every write path leads to Process, and the delimiters are checked once on the
 * first write. State, the field buffer and partial delimiter matches carry over between calls, so
 * input may arrive in any chunks. EndRow at the end of input flushes the last row and resets.
 */
using System;

namespace SapHana.Metadata
{
	internal class CsvParser : IJsonStreamConfig, ITextSink
	  {
		public readonly string FieldDelimiter;
		private readonly string rowDelimiter;
		/// <summary>
		/// States are 0 row start, 1 field start, 2 unquoted field, 3 after closing quote, 4 field
		/// delimiter match, 5 inside quotes, 6 quote seen inside quotes, 7 comment, 8 after escape,
		/// and 9 row delimiter match.
		/// </summary>
		private int state;
		private bool inComment;
		private bool keepWhitespace;
		private bool delimitersChecked;
		private bool skipFieldDelimiter;
		private bool skipRowDelimiter;
		private RecordSink sink;
		private int trimmedLength;
		private int fieldDelimiterIndex;
		private int rowDelimiterIndex;
		private char lastRowChar;
		private bool quoted;
		private bool rowEmitted;
		private char quoteChar;
		private char escapeChar;
		public CsvParser(RecordSink sink, string fieldDelimiter, bool trim) : this(sink, fieldDelimiter, trim, null) {
		}
		/// <summary>
		/// A value of -1 means no limit. Characters past the limit are dropped without error, and
		/// parsing goes on.
		/// </summary>
		public int MaxFieldLength = -1;
		private bool allowComments = true;
		private TextBuilder buffer = new TextBuilder();
		public CsvParser(RecordSink sink, string fieldDelimiter, bool trim, string rowDelimiter) {
			// Falls back to ',' when StringUtil.aYV accepts the given field delimiter. A row
			// delimiter it accepts becomes null, and then '\r' or '\n' ends rows.
			if (StringUtil.aYV(fieldDelimiter)) {
				fieldDelimiter = ",";
			}
			FieldDelimiter = fieldDelimiter;
			this.rowDelimiter = StringUtil.aYV(rowDelimiter) ? null : rowDelimiter;
			this.sink = sink;
			keepWhitespace = !trim;
			quoteChar = '"';
			escapeChar = '\x0';
			delimitersChecked = false;
			Reset();
		}
		public bool HasEscape() {
			return escapeChar != 0;
		}
		public void AppendChar(char a) {
			if (MaxFieldLength == -1 || this.buffer.R() < MaxFieldLength) {
				buffer.acM(a);
			}
		}
		public void Write(string a) {
			if (!delimitersChecked) {
				ValidateDelimiters();
			}
			for (int b = 0; b < a.Length; b++) {
				Process(a[ b ]);
			}
		}
		public void Write(char[] a) {
			if (!delimitersChecked) {
				ValidateDelimiters();
			}
			WriteChars(a, 0, a.Length);
		}
		public void WriteChars(char[] a, int b, int c) {
			if (!delimitersChecked) {
				ValidateDelimiters();
			}
			for (int g = 0; g < c; g++) {
				Process(a[ b + g ]);
			}
		}
		public void Reset() {
			state = 0;
			rowEmitted = false;
			ClearField();
		}
		public void EndRow() {
			// If a row is in progress, the row delimiter (when set) and a '\n' are fed in to
			// finish the pending field. A quoted field that is still open after that throws.
			if (state != 0) {
				if (!StringUtil.aYV(rowDelimiter)) {
					Write(rowDelimiter);
				}
				Process('\n');
			}
			if (state == 5) {
				throw new System.Exception("The format for the csv file is not correct.");
			}
			Reset();
		}
		private void ValidateDelimiters() {
			if (FieldDelimiter != null && rowDelimiter != null) {
				// Neither delimiter may be a prefix of the other. For example, field ',' with row
				// ',\n' throws EvaluationException.
				if (FieldDelimiter.StartsWith(rowDelimiter)) {
					throw new EvaluationException("CSVParser", "Row delimiter '" + rowDelimiter + "' cannot be a prefix of field delimiter '" + FieldDelimiter + "'");
				}
				if (rowDelimiter.StartsWith(FieldDelimiter)) {
					throw new EvaluationException("CSVParser", "Field delimiter '" + FieldDelimiter + "' cannot be a prefix of row delimiter '" + rowDelimiter + "'");
				}
			}
			delimitersChecked = true;
		}
		private void SetState(int a) {
			state = a;
		}
		private void ClearField() {
			buffer.J(0);
			trimmedLength = 0;
			fieldDelimiterIndex = 0;
			rowDelimiterIndex = 0;
			quoted = false;
		}
		private void FinishField(bool isQuoted, bool keep) {
			// Quoted fields are never trimmed. Unquoted fields are trimmed unless whitespace is
			// kept.
			if (isQuoted) {
				EmitField(false);
			}
			else {
				EmitField(!keep);
			}
		}
		private void EmitField(bool trim) {
			if (sink != null) {
				string b = "";
				if (trim) {
					// Uses the smaller of trimmedLength and buffer.R(), and a result of 0 gives
					// the empty string. Leading whitespace never reaches the buffer because state
					// 1 skips it.
					int c = System.Math.Min(trimmedLength, buffer.R());
					if (c > 0) {
						b = StringHelper2.X(buffer, 0, c);
					}
				}
				else {
					b = buffer.ToString();
				}
				sink.AddValue(b);
			}
			ClearField();
		}
		private void EndRecord(char a) {
			rowEmitted = true;
			if (sink != null) {
				sink.CommitRecord();
			}
			lastRowChar = a;
			SetState(0);
		}
		private void Process(char a) {
			switch (this.state)
			{
				case 0:
					// A '\n' right after '\r' is swallowed, so CRLF ends only one row. A repeated
					// '\r' or '\n' instead commits a record with no values.
					if (lastRowChar != '\r' || a != '\n') {
						if (lastRowChar == '\r' && a == '\r') {
							EndRecord(a);
							break;
						}
						if (lastRowChar == '\n' && a == '\n') {
							EndRecord(a);
							break;
						}
						// A leading '#' starts a comment only before the first record since the
						// last Reset, because EndRecord sets rowEmitted.
						if (allowComments && !rowEmitted && a == '#') {
							SetState(7);
							break;
						}
						SetState(1);
						Process(a);
						break;
					}
					break;
				case 1:
					if (!skipFieldDelimiter && a == FieldDelimiter[ 0 ]) {
						SetState(4);
						fieldDelimiterIndex = 1;
						break;
					}
					if (!skipRowDelimiter && IsRowDelimiterStart(a)) {
						SetState(9);
						Process(a);
						break;
					}
					if (keepWhitespace && IsWhiteSpace(a)) {
						quoted = false;
						SetState(2);
						Process(a);
						break;
					}
					if (IsWhiteSpace(a)) {
						break;
					}
					if (HasQuote() && a == quoteChar) {
						quoted = true;
						SetState(5);
						break;
					}
					SetState(2);
					Process(a);
					break;
				case 2:
					if (!skipFieldDelimiter && a == FieldDelimiter[ 0 ]) {
						SetState(4);
						fieldDelimiterIndex = 1;
						break;
					}
					if (!skipRowDelimiter && IsRowDelimiterStart(a)) {
						SetState(9);
						Process(a);
						break;
					}
					AppendChar(a);
					if (!IsWhiteSpace(a)) {
						trimmedLength = buffer.R();
					}
					break;
				case 5:
					// With an escape character set, a quote closes the field at once. Without one,
					// state 6 waits to tell a closing quote from a doubled one.
					if (HasEscape()) {
						if (a == escapeChar) {
							SetState(8);
							break;
						}
						if (a == quoteChar) {
							quoted = true;
							SetState(3);
							break;
						}
						AppendChar(a);
						break;
					}
					if (a == quoteChar) {
						SetState(6);
						break;
					}
					AppendChar(a);
					break;
				case 6:
					// Two quotes in a row give one literal quote. Any other character closes the
					// field and is handled in state 3.
					if (a == quoteChar) {
						AppendChar(a);
						SetState(5);
						break;
					}
					quoted = true;
					SetState(3);
					Process(a);
					break;
				case 8:
					// The escape character is kept unless it comes before a quote. With '\\' as
					// escape, an escaped quote gives only the quote, while an escaped 'n' keeps
					// both characters.
					if (a != quoteChar) {
						AppendChar(escapeChar);
					}
					AppendChar(a);
					SetState(5);
					break;
				case 3:
					// Characters after a closing quote, other than a delimiter start, are
					// discarded.
					if (a == FieldDelimiter[ 0 ]) {
						SetState(4);
						fieldDelimiterIndex = 1;
						break;
					}
					if (IsRowDelimiterStart(a)) {
						SetState(9);
						Process(a);
						break;
					}
					break;	
				case 4:
					// A delimiter match only completes when the next character arrives. With ','
					// and input "a,b", the 'b' finds index 1 at the delimiter length, emits "a"
					// and is then processed in state 1.
					if (fieldDelimiterIndex >= FieldDelimiter.Length) {
						FinishField(quoted, keepWhitespace);
						SetState(1);
						Process(a);
						skipFieldDelimiter = false;
						break;
					}
					// On a mismatch, the matched prefix is replayed as data, and the skip flag
					// stops its first character from starting a match again. With '::' as
					// delimiter and input "a:b", the field becomes "a:b".
					if (a != FieldDelimiter[ fieldDelimiterIndex ]) {
						int c = fieldDelimiterIndex;
						fieldDelimiterIndex = 0;
						skipFieldDelimiter = true;
						SetState(2);
						for (int g = 0; g < c; g++) {
							Process(FieldDelimiter[ g ]);
							skipFieldDelimiter = false;
						}
						Process(a);
						break;
					}
					fieldDelimiterIndex++;
					break;
				case 7:
					inComment = true;
					if (IsRowDelimiterStart(a)) {
						SetState(9);
						Process(a);
						break;
					}
					break;
				case 9: {
					lastRowChar = a;
					// A single-character or default row delimiter ends the row at once.
					// lastRowChar keeps that character for the CRLF check in state 0.
					if (rowDelimiter == null || StringUtil.aYV(rowDelimiter) || rowDelimiter.Length == 1) {
						FinishRow(a);
						break;
					}
					if (rowDelimiterIndex > rowDelimiter.Length) {
						FinishRow(a);
						lastRowChar = '\0';
						Process(a);
					}
					if (rowDelimiter[ rowDelimiterIndex ] == a) {
						rowDelimiterIndex++;
						if (rowDelimiterIndex == rowDelimiter.Length) {
							FinishRow(a);
							// Clearing lastRowChar after a full multi-character match stops state
							// 0 from treating the next character as the second half of a CRLF.
							lastRowChar = '\0';
							break;
						}
						break;
					}
					// A partial row delimiter match is replayed as field data, and comment mode is
					// dropped.
					int l = rowDelimiterIndex;
					rowDelimiterIndex = 0;
					skipRowDelimiter = true;
					skipFieldDelimiter = true;
					inComment = false;
					SetState(2);
					for (int m = 0; m < l; m++) {
						Process(rowDelimiter[ m ]);
						skipRowDelimiter = false;
						skipFieldDelimiter = false;
					}
					Process(a);
					break;
				}
			}
		}
		private void FinishRow(char a) {
			if (!inComment) {
				FinishField(quoted, keepWhitespace);
				EndRecord(a);
			}
			else {
				ClearField();
			}
			SetState(0);
			inComment = false;
			skipFieldDelimiter = false;
		}
		private bool HasQuote() {
			return quoteChar != 0;
		}
		private bool IsRowDelimiterStart(char a) {
			if (rowDelimiter != null) {
				return a == rowDelimiter[ 0 ];
			}
			return a == '\r' || a == '\n';
		}
		private bool IsWhiteSpace(char a) {
			return Char.IsWhiteSpace(a);
		}
		public void WriteBlock(char[] a, int b, int c) {
			WriteChars(a, b, c);
		}
	}
}
