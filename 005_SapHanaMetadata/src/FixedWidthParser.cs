/*
 * Cuts streamed characters into fields using the widths in columnWidths, sends each field to
 * sink.AddValue and commits a record at each line break. A field is only emitted when the next
 * character finds buffer.R() at the column width, so EndRow flushes the last one.
 */
using System;

namespace SapHana.Metadata
{
	internal class FixedWidthParser : IJsonStreamConfig
	  {
		private readonly RecordSink sink;
		private readonly int[] columnWidths;
		private int columnIndex;
		private readonly TextBuilder buffer;
		private bool rowEnded;
		private bool trimValues;
		public void Write(char[] a) {
			WriteChars(a, 0, a.Length);
		}
		public void WriteChars(char[] a, int b, int c) {
			for (int e = b; e < b + c; e++) {
				Process(a[ e ]);
			}
		}
		public void Reset() {
			buffer.J(0);
			columnIndex = 0;
			rowEnded = false;
		}
		public void EndRow() {
			if (buffer.R() > 0) {
				EmitField();
			}
			if (!rowEnded) {
				EndRecord();
			}
		}
		private void EmitField() {
			string a = buffer.ToString();
			if (trimValues) {
				a = a.Trim();
			}
			sink.AddValue(a);
			buffer.J(0);
			columnIndex++;
		}
		private void EmitNull() {
			sink.AddValue(null);
			columnIndex++;
		}
		private void EndRecord() {
			sink.CommitRecord();
			columnIndex = 0;
			rowEnded = true;
		}
		private void Process(char a) {
			// rowEnded makes CRLF, or a run of blank lines, commit only one record. Characters
			// past the last column on a line are dropped.
			if (a == '\n' || a == '\r') {
				if (!rowEnded) {
					if (columnIndex < columnWidths.Length) {
						EmitField();
					}
					EndRecord();
				}
			}
			else if (columnIndex < columnWidths.Length) {
				rowEnded = false;
				// A zero-width column emits null and takes no character, and that character goes
				// to the next column.
				if (columnWidths[ columnIndex ] == 0) {
					EmitNull();
					if (columnIndex < columnWidths.Length) {
						buffer.acM(a);
					}
				}
				else {
					if (buffer.R() < columnWidths[ columnIndex ]) {
						buffer.acM(a);
					}
					else {
						EmitField();
						if (columnIndex < columnWidths.Length) {
							buffer.acM(a);
						}
					}
				}
			}
		}
	}
}
