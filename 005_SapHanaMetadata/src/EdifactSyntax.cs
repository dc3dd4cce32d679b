/*
 * Supplies the EDIFACT segment grammar to the shared FieldWriterBase code. Initialize sets the
 * default delimiters, and CreateWriter turns raw segment text into a parsed segment; a UNA string
 * changes the delimiters instead of producing a segment. LookupField serves envelope definitions
 * from one static table, and the Render methods read control values out of envelope segments.
 * BeginWrite, EndWrite and WriteFields fill outgoing UNB, UNG and UNH segments from the kept
 * syntax version, the agency and three counters. ResetState puts all five back to their starting
 * values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The EDIFACT grammar (standard 1): envelopes UNB/UNG/UNH/UNT/UNE/UNZ, delimiters ':' '+' '?'
	/// '*' and '\''. An opening "UNA" service string sets the delimiters (i gives them back as the
	/// six service characters, L applies such a string, GetSuffix writes it as a UNA). The syntax
	/// version (UNB01, second component) and the controlling agency written into UNH02 are kept.
	/// </summary>
	internal class EdifactSyntax : FieldWriterBase
	{
		/// <summary>
		/// Built once and shared by every instance; it is only read after construction.
		/// </summary>
		private static readonly Dictionary<string, SegmentDefinition> Envelopes = CreateEnvelopes();

		private string syntaxVersion = "4";
		private string agency = "UN";
		/// <summary>
		/// Each counter is pre-incremented before it is written, so the first UNB, UNG or UNH
		/// written after a reset carries "1".
		/// </summary>
		private int interchangeNumber;
		private int groupNumber;
		private int messageNumber;

		public EdifactSyntax()
		{
			FieldNames = new string[] { "UNB", "UNG", "UNH", "UNT", "UNE", "UNZ" };
		}

		public override int GetLength()
		{
			return 1;
		}

		public override void Initialize(DelimiterSet delimiterSet)
		{
			delimiterSet.SetComponent(':');
			delimiterSet.SetElement('+');
			delimiterSet.SetRelease('?');
			delimiterSet.SetRepetition('*');
			delimiterSet.SetSegment('\'');
			delimiterSet.v('\0');
		}

		public void Uh(DelimiterSet delimiterSet)
		{
			Initialize(delimiterSet);
		}

		public override void ResetState()
		{
			base.ResetState();
			syntaxVersion = "4";
			agency = "UN";
			interchangeNumber = 0;
			groupNumber = 0;
			messageNumber = 0;
		}

		public string GetSyntaxVersion()
		{
			return syntaxVersion;
		}

		public void SetSyntaxVersion(string value)
		{
			syntaxVersion = value ?? "";
		}

		public void SetAgency(string value)
		{
			agency = value ?? "";
		}

		/// <summary>The service characters: component, element, decimal mark, release, repetition, terminator.</summary>
		public string i()
		{
			DelimiterSet delimiters = GetBuffer();
			// A zero release or repetition character is shown as a space, so the string always has
			// six characters. With Initialize's defaults it is ":+.?*'".
			return new string(new char[] { delimiters.B(), delimiters.W(), '.', Shown(delimiters.i()), Shown(delimiters.q()), delimiters.J() });
		}

		public void L(string value)
		{
			// A shorter string leaves the delimiters unchanged. Position 2, the decimal mark, is
			// not read, and a space at position 3 or 4 means no release or repetition character,
			// mirroring Shown.
			if (value == null || value.Length < 6)
			{
				return;
			}
			DelimiterSet delimiters = GetBuffer();
			delimiters.SetComponent(value[0]);
			delimiters.SetElement(value[1]);
			delimiters.SetRelease(value[3] == ' ' ? '\0' : value[3]);
			delimiters.SetRepetition(value[4] == ' ' ? '\0' : value[4]);
			delimiters.SetSegment(value[5]);
		}

		private static char Shown(char c)
		{
			return c == 0 ? ' ' : c;
		}

		public override string GetSuffix()
		{
			return "UNA" + i();
		}

		public override EdiSegment CreateWriter(FieldSpan span, string text)
		{
			if (text.StartsWith("UNA", StringComparison.Ordinal))
			{
				// For example, "UNA:+.? '" applies ":+.? '", leaving no repetition character.
				// Returning null yields no segment for the UNA, and the segments after it are
				// parsed with the new delimiters.
				L(text.Substring(3));
				return null;
			}
			if (text.Length > 0 && GetBuffer().PP(text[text.Length - 1]))
			{
				text = text.Substring(0, text.Length - 1);
			}
			// The tag is the first three characters; shorter text is used whole as the tag.
			string tag = text.Length >= 3 ? text.Substring(0, 3) : text;
			return BasicEdiState.ParseSegment(text, GetBuffer(), span.Offset, span.Length, LookupField(tag), false);
		}

		/// <summary>
		/// The interchange and group envelopes; the transaction header and trailer are defined by
		/// each transaction schema (its first and last nodes).
		/// </summary>
		public override SegmentDefinition LookupField(string name)
		{
			SegmentDefinition definition;
			// Null names and the names ThirdName() and FourthName() return get null here.
			// WriteFields still reads the ThirdName() entry directly from the table as its
			// fallback.
			return name != null && name != ThirdName() && name != FourthName() && Envelopes.TryGetValue(name, out definition) ? definition : null;
		}

		/// <summary>A component of an element; component 0 of an element read without components is its value.</summary>
		internal static string Component(EdiSegment segment, int element, int component)
		{
			DataElement data = segment.GetElement(element);
			// When z() exceeds the requested index, that component's value is returned. Otherwise
			// index 0 falls back to the element's plain value, and any other index gives "".
			if (data.z() > component)
			{
				return data.v(component).B();
			}
			return component == 0 ? data.G() : "";
		}

		public override string RenderOpen(EdiSegment segment)
		{
			return Component(segment, 1, 0);
		}

		public override string RenderValue(EdiSegment segment)
		{
			return segment.GetElementValue(4);
		}

		public override string RenderName(EdiSegment segment)
		{
			// Element 4 must hold data, otherwise error 1011 is thrown.
			if (!segment.HasDataAt(4))
			{
				throw new ArchiveException(1011, "UNG Group Reference Number is missing.");
			}
			return segment.GetElementValue(4);
		}

		public override string RenderBody(EdiSegment segment)
		{
			return segment.GetElementValue(0);
		}

		/// <summary>A UNB needs its first five elements (1102); its syntax version is taken from UNB01.</summary>
		public override void ResetWriter(EdiSegment segment)
		{
			if (segment.GetSegmentId() != "UNB")
			{
				return;
			}
			// The element count is checked before anything is read, giving error 1102. A UNB01
			// with no second component yields "", which keeps the previous version.
			if (segment.GetElementCount() < 5)
			{
				throw new ArchiveException(1102, "Invalid UNB segment: it has " + segment.GetElementCount() + " elements, at least 5 are required.");
			}
			string version = Component(segment, 0, 1);
			if (version.Length > 0)
			{
				syntaxVersion = version;
			}
		}

		public override void BeginWrite(EdiSegment segment)
		{
			// Date and time come from the local clock as "yyMMdd" and "HHmm"; for example, 14:05
			// gives "1405". Elements 1 and 2 are left empty.
			DateTime now = DateTime.Now;
			segment.SetDefinition(LookupField("UNB"));
			segment.SetComponentValue(0, 0, "UNOB");
			segment.SetComponentValue(0, 1, syntaxVersion);
			segment.SetComponentValue(1, 0, "");
			segment.SetComponentValue(2, 0, "");
			segment.SetComponentValue(3, 0, now.ToString("yyMMdd", CultureInfo.InvariantCulture));
			segment.SetComponentValue(3, 1, now.ToString("HHmm", CultureInfo.InvariantCulture));
			segment.SetElementValue(4, (++interchangeNumber).ToString(CultureInfo.InvariantCulture));
		}

		public override void EndWrite(EdiSegment segment)
		{
			DateTime now = DateTime.Now;
			// Fills a UNG, not a UNB: element 0 is blank, element 4 takes the next group number
			// and element 5 the agency.
			segment.SetDefinition(LookupField("UNG"));
			segment.SetElementValue(0, "");
			segment.SetComponentValue(1, 0, "");
			segment.SetComponentValue(2, 0, "");
			segment.SetComponentValue(3, 0, now.ToString("yyMMdd", CultureInfo.InvariantCulture));
			segment.SetComponentValue(3, 1, now.ToString("HHmm", CultureInfo.InvariantCulture));
			segment.SetElementValue(4, (++groupNumber).ToString(CultureInfo.InvariantCulture));
			segment.SetElementValue(5, agency);
		}

		/// <summary>A UNH for a message type; the directory version ("D96A") comes from the schema.</summary>
		public override void WriteFields(ElementNode node, string text, EdiSegment segment)
		{
			// A definition the schema node keeps under ThirdName() is preferred over the static
			// one.
			SegmentDefinition definition = node == null ? null : node.J(ThirdName());
			segment.SetDefinition(definition ?? Envelopes[ThirdName()]);
			segment.SetElementValue(0, (++messageNumber).ToString(CultureInfo.InvariantCulture));
			// For example, "D96A" splits into "D" and "96A". With no node, or a version shorter
			// than two characters, "D96A" is used, so Substring(1) always has text to take.
			string version = node == null || node.O().Length < 2 ? "D96A" : node.O();
			segment.SetComponentValue(1, 0, text ?? "");
			segment.SetComponentValue(1, 1, version.Substring(0, 1));
			segment.SetComponentValue(1, 2, version.Substring(1));
			segment.SetComponentValue(1, 3, agency);
		}

		/// <summary>Writes the syntax version in use into an outgoing UNB.</summary>
		public override void Flush(EdiSegment segment)
		{
			// Only a UNB is changed, and only when a version is known; other segments pass
			// untouched.
			if (segment.GetSegmentId() == "UNB" && syntaxVersion.Length > 0)
			{
				segment.SetComponentValue(0, 1, syntaxVersion);
			}
		}

		private static Dictionary<string, SegmentDefinition> CreateEnvelopes()
		{
			Dictionary<string, SegmentDefinition> table = new Dictionary<string, SegmentDefinition>();
			// The same description serves both party elements of UNB, indexes 1 and 2. In every
			// definition, '|' separates the parts of one element.
			string party = "an 1 35|an 1 4 ?|an 1 35 ?";
			SegmentSpec.Add(table, "UNB", "a 4 4|an 1 1", party, party, "n 6 8|n 4 4", "an 1 14", "an 1 14 ?|an 2 2 ?", "an 1 14 ?", "a 1 1 ?", "n 1 1 ?", "an 1 35 ?", "n 1 1 ?");
			SegmentSpec.Add(table, "UNG", "an 1 6", "an 1 35|an 1 4 ?", "an 1 35|an 1 4 ?", "n 6 8|n 4 4", "an 1 14", "an 1 3", "an 1 6|an 1 3|an 1 6 ?", "an 1 14 ?");
			SegmentSpec.Add(table, "UNH", "an 1 14", "an 1 6|an 1 3|an 1 3|an 1 3|an 1 6 ?", "an 1 35 ?", "n 1 2 ?|a 1 1 ?");
			// UNT, UNE and UNZ share one two-element layout.
			SegmentSpec.Add(table, "UNT", "n 1 6", "an 1 14");
			SegmentSpec.Add(table, "UNE", "n 1 6", "an 1 14");
			SegmentSpec.Add(table, "UNZ", "n 1 6", "an 1 14");
			return table;
		}
	}
}
