/*
 * Supplies the X12 envelope grammar to the generic writer base: default delimiters, a table of
 * envelope segment layouts, parsing of the opening interchange header, checks on envelope segments
 * as they are read, and filling of new interchange, group and transaction headers. CreateWriter
 * stores the delimiters it finds in the header in the shared buffer from GetBuffer, and BeginWrite
 * and Flush read them back from there when writing. The three counters number new interchanges,
 * groups and transactions in call order. Only ResetState sets the counters back to zero, and it
 * also clears the short-header flag set by J(bool).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The X12 grammar (standard 0): envelopes ISA/GS/ST/SE/GE/IEA, default delimiters '*', '~',
	/// ':' and '^'. The opening ISA is read at fixed positions (its 4th, 83rd, 105th and 106th
	/// characters are the element, repetition, component and segment delimiters) unless J(true)
	/// says it ended early, when it is split at its element delimiter. New envelopes get numbered
	/// control numbers and today's date; Flush pads the fixed-width ISA fields and writes the
	/// delimiters in use into ISA11 and ISA16.
	/// </summary>
	internal class SegmentSpec : FieldWriterBase
	{
		/// <summary>
		/// Built once and shared by all instances. LookupField answers from it for every tag except
		/// the names ThirdName and FourthName return, and WriteFields falls back to it.
		/// </summary>
		private static readonly Dictionary<string, SegmentDefinition> Envelopes = CreateEnvelopes();

		/// <summary>
		/// Set by J(bool). When true, CreateWriter splits the ISA on its element delimiter instead
		/// of reading fixed columns.
		/// </summary>
		private bool shortHeader;
		/// <summary>
		/// Incremented before use, so the first interchange written gets ISA13 000000001.
		/// </summary>
		private int interchangeNumber;
		/// <summary>
		/// The number for GS06, written without padding: the first group is 1.
		/// </summary>
		private int groupNumber;
		/// <summary>
		/// The number for ST02, padded to four digits (0001). Past 9999 the format simply gives
		/// five digits.
		/// </summary>
		private int transactionNumber;

		public SegmentSpec()
		{
			// Envelope tags in order: interchange and group headers, transaction header and
			// trailer, then group and interchange trailers.
			FieldNames = new string[] { "ISA", "GS", "ST", "SE", "GE", "IEA" };
		}

		public override int GetLength()
		{
			return 0;
		}

		public override void Initialize(DelimiterSet delimiterSet)
		{
			delimiterSet.SetElement('*');
			delimiterSet.SetSegment('~');
			delimiterSet.SetComponent(':');
			delimiterSet.SetRepetition('^');
			// '\0' stands for no release character; CreateWriter also uses '\0' for no repetition
			// delimiter.
			delimiterSet.SetRelease('\0');
			delimiterSet.v('\0');
		}

		/// <summary>Writes the X12 default delimiters into a set.</summary>
		public void Uh(DelimiterSet delimiterSet)
		{
			Initialize(delimiterSet);
		}

		public void J(bool value)
		{
			shortHeader = value;
		}

		public override void ResetState()
		{
			base.ResetState();
			shortHeader = false;
			interchangeNumber = 0;
			groupNumber = 0;
			transactionNumber = 0;
		}

		public override EdiSegment CreateWriter(FieldSpan span, string text)
		{
			// This check must come first, because the element delimiter is read from text[3],
			// which needs at least four characters.
			if (text.Length < 4 || !text.StartsWith("ISA", StringComparison.Ordinal))
			{
				throw new ArchiveException(1014, "Invalid input: an X12 interchange must start with an ISA segment.");
			}
			// The delimiters go into the shared buffer, so BeginWrite and Flush later write the
			// ones the input came with.
			DelimiterSet delimiters = GetBuffer();
			delimiters.SetElement(text[3]);
			// In a full-length header, index 82 is ISA11, indexes 84 to 88 are ISA12, index 104 is
			// ISA16 and index 105 is the segment terminator.
			if (!shortHeader && text.Length >= 106)
			{
				delimiters.SetSegment(text[105]);
				delimiters.SetComponent(text[104]);
				char repetition = text[82];
				// The repetition delimiter is taken from ISA11 only for version 00402 or later and
				// a character that is not a letter or digit. For example, version 00401 with 'U'
				// gives '\0'.
				delimiters.SetRepetition(string.CompareOrdinal(text.Substring(84, 5), "00402") >= 0 && !char.IsLetterOrDigit(repetition) ? repetition : '\0');
				// The text is cut to 105 characters so the segment terminator is not parsed as
				// data.
				text = text.Substring(0, 105);
			}
			else
			{
				// Part 16 holds ISA16 plus whatever follows it up to the next element delimiter.
				string[] parts = text.Split(text[3]);
				if (parts.Length > 16 && parts[16].Length > 0)
				{
					delimiters.SetComponent(parts[16][0]);
					if (parts[16].Length > 1)
					{
						delimiters.SetSegment(parts[16][1]);
						// Drops everything after ISA16's first character. For example, a trailing
						// ":~" loses the '~' and keeps ':' as the element value.
						text = text.Substring(0, text.Length - (parts[16].Length - 1));
					}
				}
			}
			// CR and LF left at the end are trimmed so they do not end up in the last element.
			return BasicEdiState.ParseSegment(text.TrimEnd('\r', '\n'), delimiters, span.Offset, span.Length, null, true);
		}

		/// <summary>
		/// The interchange and group envelopes; the transaction header and trailer are defined by
		/// each transaction schema (its first and last nodes).
		/// </summary>
		public override SegmentDefinition LookupField(string name)
		{
			SegmentDefinition definition;
			// Returns null for a null name, for the transaction header and trailer names, and for
			// any tag not in the table.
			return name != null && name != ThirdName() && name != FourthName() && Envelopes.TryGetValue(name, out definition) ? definition : null;
		}

		public override string RenderOpen(EdiSegment segment)
		{
			return segment.GetElementValue(0);
		}

		public override string RenderValue(EdiSegment segment)
		{
			// Index 12 is ISA13, where BeginWrite puts the interchange control number.
			return segment.GetElementValue(12);
		}

		public override string RenderName(EdiSegment segment)
		{
			if (!segment.HasDataAt(5))
			{
				throw new ArchiveException(1011, "GS Control Number is missing.");
			}
			// Index 5 is GS06, where EndWrite puts the group control number.
			return segment.GetElementValue(5);
		}

		public override string RenderBody(EdiSegment segment)
		{
			return segment.GetElementValue(1);
		}

		public override string GetSuffix()
		{
			return "";
		}

		/// <summary>
		/// Checks the envelope segments as they are read: an ISA needs its 16 elements (1102), a GS
		/// its 8 (1101), with a valid date in GS04 (1103) and time in GS05 (1104).
		/// </summary>
		public override void ResetWriter(EdiSegment segment)
		{
			string tag = segment.GetSegmentId();
			// Only ISA and GS are checked; every other tag returns at the GS test.
			if (tag == "ISA" && segment.GetElementCount() < 16)
			{
				throw new ArchiveException(1102, "Invalid ISA segment: it has " + segment.GetElementCount() + " elements instead of 16.");
			}
			if (tag != "GS")
			{
				return;
			}
			if (segment.GetElementCount() < 8)
			{
				throw new ArchiveException(1101, "Invalid GS segment: it has " + segment.GetElementCount() + " elements instead of 8.");
			}
			string date = segment.GetElementValue(3);
			// A six-character GS04 is checked against yyMMdd; every other length is checked
			// against yyyyMMdd.
			if (!EdiUtil.m(date, date.Length == 6 ? "yyMMdd" : "yyyyMMdd"))
			{
				throw new ArchiveException(1103, "Invalid date in GS04: \"" + date + "\".");
			}
			string time = segment.GetElementValue(4);
			// The first four characters must form an hour of at most 23 and a minute of at most
			// 59. A longer value such as HHMMSS has only its first four digits range-checked.
			if (!EdiUtil.m(time) || time.Length < 4 || EdiUtil.B(time.Substring(0, 2)) > 23 || EdiUtil.B(time.Substring(2, 2)) > 59)
			{
				throw new ArchiveException(1104, "Invalid time in GS05: \"" + time + "\".");
			}
		}

		public override void BeginWrite(EdiSegment segment)
		{
			// One timestamp serves both the date and the time, so the two always agree.
			DateTime now = DateTime.Now;
			DelimiterSet delimiters = GetBuffer();
			// The definition is set before the values so that Flush can later pad them by their
			// field definitions.
			segment.SetDefinition(LookupField("ISA"));
			// The values fill ISA01 to ISA16 in order. ISA13 takes the next interchange number as
			// nine digits, ISA16 comes from the buffer, and the sender and receiver IDs stay empty
			// for Flush to pad.
			string[] values = { "00", "", "00", "", "ZZ", "", "ZZ", "", now.ToString("yyMMdd", CultureInfo.InvariantCulture), now.ToString("HHmm", CultureInfo.InvariantCulture), "U", "00401", (++interchangeNumber).ToString("000000000", CultureInfo.InvariantCulture), "0", "P", delimiters.B().ToString() };
			for (int index = 0; index < values.Length; index++)
			{
				segment.SetElementValue(index, values[index]);
			}
		}

		public override void EndWrite(EdiSegment segment)
		{
			DateTime now = DateTime.Now;
			segment.SetDefinition(LookupField("GS"));
			// GS04 uses the eight-digit date form that ResetWriter accepts. GS06 takes the next
			// group number, and GS01 to GS03 stay empty.
			string[] values = { "", "", "", now.ToString("yyyyMMdd", CultureInfo.InvariantCulture), now.ToString("HHmm", CultureInfo.InvariantCulture), (++groupNumber).ToString(CultureInfo.InvariantCulture), "X", "004010" };
			for (int index = 0; index < values.Length; index++)
			{
				segment.SetElementValue(index, values[index]);
			}
		}

		public override void WriteFields(ElementNode node, string text, EdiSegment segment)
		{
			// A transaction schema's own header definition is used when there is one. Without a
			// node, or without such a definition, the envelope table's entry is used.
			SegmentDefinition definition = node == null ? null : node.J(ThirdName());
			segment.SetDefinition(definition ?? Envelopes[ThirdName()]);
			segment.SetElementValue(0, text ?? "");
			segment.SetElementValue(1, (++transactionNumber).ToString("0000", CultureInfo.InvariantCulture));
		}

		public override void Flush(EdiSegment segment)
		{
			if (segment.GetSegmentId() != "ISA")
			{
				return;
			}
			DelimiterSet delimiters = GetBuffer();
			// Ensures index 15 (ISA16) exists before the writes below.
			segment.EnsureElement(15);
			// ISA11 gets the repetition delimiter only when ISA12 is 00402 or later and a
			// delimiter is set. Otherwise it gets "U", so the 00401 that BeginWrite writes always
			// gets "U".
			bool repeats = string.CompareOrdinal(segment.GetElementValue(11), "00402") >= 0 && delimiters.q() != 0;
			segment.SetElementValue(10, repeats ? delimiters.q().ToString() : "U");
			segment.SetElementValue(15, delimiters.B().ToString());
			// Each of the 16 elements that is shorter than its field's G() is rewritten through
			// WritePadded, using a fresh DelimiterSet rather than the buffer.
			for (int index = 0; index < 16; index++)
			{
				FieldDefinition field = segment.GetElementDefinition(index) as FieldDefinition;
				string value = segment.GetElementValue(index);
				if (field != null && value.Length < field.G())
				{
					StringBuilder padded = new StringBuilder();
					WritePadded(field, value, new DelimiterSet(), padded);
					segment.SetElementValue(index, padded.ToString());
				}
			}
		}

		private static Dictionary<string, SegmentDefinition> CreateEnvelopes()
		{
			Dictionary<string, SegmentDefinition> table = new Dictionary<string, SegmentDefinition>();
			// Each spec is "type min max". Every ISA field has equal minimum and maximum, matching
			// the fixed-column header that CreateWriter reads.
			Add(table, "ISA", "ID 2 2", "AN 10 10", "ID 2 2", "AN 10 10", "ID 2 2", "AN 15 15", "ID 2 2", "AN 15 15", "DT 6 6", "TM 4 4", "ID 1 1", "ID 5 5", "N0 9 9", "ID 1 1", "ID 1 1", "ID 1 1");
			Add(table, "GS", "ID 2 2", "AN 2 15", "AN 2 15", "DT 8 8", "TM 4 8", "N0 1 9", "ID 1 2", "AN 1 12");
			// ST03 is the only field with a trailing "?". No spec in the table contains '|', so no
			// composites are built from it.
			Add(table, "ST", "ID 3 3", "AN 4 9", "AN 1 35 ?");
			Add(table, "SE", "N0 1 10", "AN 4 9");
			Add(table, "GE", "N0 1 6", "N0 1 9");
			Add(table, "IEA", "N0 1 5", "N0 9 9");
			Add(table, "TA1", "N0 9 9", "DT 6 6", "TM 4 4", "ID 1 1", "ID 3 3");
			return table;
		}

		/// <summary>
		/// Adds an envelope built from "type min max" field specs (a trailing "?" marks an optional
		/// field); components of a composite are joined with '|'.
		/// </summary>
		internal static void Add(Dictionary<string, SegmentDefinition> table, string tag, params string[] fields)
		{
			SegmentDefinition definition = new SegmentDefinition(tag);
			for (int index = 0; index < fields.Length; index++)
			{
				// Element ids come from EdiUtil.W with the one-based position.
				string id = EdiUtil.W(tag, index + 1);
				string[] parts = fields[index].Split('|');
				if (parts.Length == 1)
				{
					definition.AddElement(Field(id, parts[0]));
					continue;
				}
				ComponentDefinition composite = new ComponentDefinition();
				composite.SetId(id);
				composite.SetName(id);
				// A composite is optional when its first component spec ends in "?".
				composite.ParseRequired(parts[0].EndsWith("?", StringComparison.Ordinal) ? "false" : "true");
				for (int part = 0; part < parts.Length; part++)
				{
					composite.AddComponent(Field(EdiUtil.W(id, part + 1), parts[part]));
				}
				definition.AddElement(composite);
			}
			table[tag] = definition;
		}

		private static FieldDefinition Field(string id, string spec)
		{
			string[] words = spec.Split(' ');
			// The third constructor argument is true when the spec has no fourth word, and any
			// fourth word, not only "?", makes it false. Minimum and maximum are parsed as
			// invariant integers.
			return new FieldDefinition(id, id, words.Length < 4, words[0], int.Parse(words[1], CultureInfo.InvariantCulture), int.Parse(words[2], CultureInfo.InvariantCulture));
		}
	}
}
