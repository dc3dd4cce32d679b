/*
 * Plugs this segment syntax into the shared field-writer machinery. It sets the delimiters, parses
 * raw segment text against a static table of envelope definitions, reads reference values out of
 * headers and fills outgoing STX, BAT and message headers. Three counters, cleared by ResetState,
 * number those outgoing headers. LookupField hides the tags returned by ThirdName and FourthName,
 * so those definitions come from the node given to WriteFields, or from the table as a fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The grammar of standard 3, a TRADACOMS-style syntax: envelopes STX/BAT/MHD/MTR/EOB/END, '='
	/// after the tag, '+' between elements, ':' between components, '?' as release character and
	/// '\'' ending a segment. Trailers carry counts only, so no control numbers are checked.
	/// </summary>
	internal class OdetteSyntax : FieldWriterBase
	{
		/// <summary>
		/// Built once and shared by every instance; the shown code only reads it after that.
		/// </summary>
		private static readonly Dictionary<string, SegmentDefinition> Envelopes = CreateEnvelopes();

		/// <summary>
		/// Pre-incremented when used, so the first STX, BAT or message header written after
		/// ResetState gets 1.
		/// </summary>
		private int interchangeNumber;
		private int batchNumber;
		private int messageNumber;

		public OdetteSyntax()
		{
			FieldNames = new string[] { "STX", "BAT", "MHD", "MTR", "EOB", "END" };
		}

		public override int GetLength()
		{
			// Three matches the tag width CreateWriter takes from the front of segment text.
			return 3;
		}

		public override void Initialize(DelimiterSet delimiterSet)
		{
			delimiterSet.SetElement('+');
			delimiterSet.SetComponent(':');
			delimiterSet.SetRelease('?');
			// No repetition separator: '\0' is set in its place.
			delimiterSet.SetRepetition('\0');
			delimiterSet.SetSegment('\'');
			delimiterSet.v('=');
		}

		public void Uh(DelimiterSet delimiterSet)
		{
			Initialize(delimiterSet);
		}

		public override void ResetState()
		{
			// Base state is cleared first, then the counters, so numbering restarts at 1.
			base.ResetState();
			interchangeNumber = 0;
			batchNumber = 0;
			messageNumber = 0;
		}

		public override bool WritesLength()
		{
			return false;
		}

		public override string RenderHeader(EdiSegment segment)
		{
			return "";
		}

		public override EdiSegment CreateWriter(FieldSpan span, string text)
		{
			// The last character is cut off when the buffer's PP test holds for it, before the tag
			// is taken.
			if (text.Length > 0 && GetBuffer().PP(text[text.Length - 1]))
			{
				text = text.Substring(0, text.Length - 1);
			}
			// For example "MHD=1+ORDHDR:9" gives the tag "MHD"; text shorter than three
			// characters, such as "EO", is used whole and finds no definition.
			string tag = text.Length >= 3 ? text.Substring(0, 3) : text;
			// A null definition, from an unknown or hidden tag, is passed on as it is.
			return BasicEdiState.ParseSegment(text, GetBuffer(), span.Offset, span.Length, LookupField(tag), false);
		}

		/// <summary>
		/// The interchange and group envelopes; the transaction header and trailer are defined by
		/// each transaction schema (its first and last nodes).
		/// </summary>
		public override SegmentDefinition LookupField(string name)
		{
			SegmentDefinition definition;
			// Null for a null name, for either hidden tag and for any tag not in the table.
			return name != null && name != ThirdName() && name != FourthName() && Envelopes.TryGetValue(name, out definition) ? definition : null;
		}

		public override string RenderOpen(EdiSegment segment)
		{
			// The first component of the second element; indexes here start at 0.
			return EdifactSyntax.Component(segment, 1, 0);
		}

		public override string RenderValue(EdiSegment segment)
		{
			// The fifth element, the slot BeginWrite fills with the interchange counter.
			return segment.GetElementValue(4);
		}

		public override string RenderName(EdiSegment segment)
		{
			// An absent first element is an error here, not an empty name.
			if (!segment.HasDataAt(0))
			{
				throw new ArchiveException(1011, "BAT Batch Reference is missing.");
			}
			return segment.GetElementValue(0);
		}

		public override string RenderBody(EdiSegment segment)
		{
			// Unlike RenderName, an empty first element gives empty text without error.
			return segment.GetElementValue(0);
		}

		public override string GetSuffix()
		{
			return "";
		}

		/// <summary>An STX needs its first five elements (1102).</summary>
		public override void ResetWriter(EdiSegment segment)
		{
			// Only STX is checked. A segment that ends after the date element has 4 elements and
			// is refused.
			if (segment.GetSegmentId() == "STX" && segment.GetElementCount() < 5)
			{
				throw new ArchiveException(1102, "Invalid STX segment: it has " + segment.GetElementCount() + " elements, at least 5 are required.");
			}
		}

		public override void BeginWrite(EdiSegment segment)
		{
			// Now is read once, so the date and the time come from the same instant.
			DateTime now = DateTime.Now;
			segment.SetDefinition(LookupField("STX"));
			segment.SetComponentValue(0, 0, "ANA");
			segment.SetComponentValue(0, 1, "1");
			segment.SetComponentValue(1, 0, "");
			segment.SetComponentValue(2, 0, "");
			// Invariant culture keeps the digits independent of machine settings; 2:05:09 PM is
			// written as 140509.
			segment.SetComponentValue(3, 0, now.ToString("yyMMdd", CultureInfo.InvariantCulture));
			segment.SetComponentValue(3, 1, now.ToString("HHmmss", CultureInfo.InvariantCulture));
			segment.SetElementValue(4, (++interchangeNumber).ToString(CultureInfo.InvariantCulture));
		}

		public override void EndWrite(EdiSegment segment)
		{
			segment.SetDefinition(LookupField("BAT"));
			// The first batch after ResetState gets "1", the next "2".
			segment.SetElementValue(0, (++batchNumber).ToString(CultureInfo.InvariantCulture));
		}

		public override void WriteFields(ElementNode node, string text, EdiSegment segment)
		{
			// Falls back to the static definition when there is no node or node.J returns null.
			SegmentDefinition definition = node == null ? null : node.J(ThirdName());
			segment.SetDefinition(definition ?? Envelopes[ThirdName()]);
			segment.SetElementValue(0, (++messageNumber).ToString(CultureInfo.InvariantCulture));
			segment.SetComponentValue(1, 0, text ?? "");
			// With no node, or an empty O() value, the fixed "9" is written.
			segment.SetComponentValue(1, 1, node == null || node.O().Length == 0 ? "9" : node.O());
		}

		/// <summary>Fills an empty STX date and time of an outgoing header with the current ones.</summary>
		public override void Flush(EdiSegment segment)
		{
			// The count is checked first so that element 3 exists before it is read; a date
			// already present is kept.
			if (segment.GetSegmentId() == "STX" && segment.GetElementCount() > 3 && EdifactSyntax.Component(segment, 3, 0).Length == 0)
			{
				DateTime now = DateTime.Now;
				segment.SetComponentValue(3, 0, now.ToString("yyMMdd", CultureInfo.InvariantCulture));
				segment.SetComponentValue(3, 1, now.ToString("HHmmss", CultureInfo.InvariantCulture));
			}
		}

		private static Dictionary<string, SegmentDefinition> CreateEnvelopes()
		{
			Dictionary<string, SegmentDefinition> table = new Dictionary<string, SegmentDefinition>();
			// Elements 1 and 2 of STX share this one layout.
			string party = "an 1 14|an 1 35 ?";
			SegmentSpec.Add(table, "STX", "a 3 4|n 1 1", party, party, "n 6 6|n 6 6 ?", "an 1 14", "an 1 14 ?", "an 1 14 ?", "a 1 1 ?");
			SegmentSpec.Add(table, "BAT", "n 1 5");
			SegmentSpec.Add(table, "MHD", "n 1 12", "a 6 6|n 1 1");
			SegmentSpec.Add(table, "MTR", "n 1 10");
			SegmentSpec.Add(table, "EOB", "n 1 5");
			SegmentSpec.Add(table, "END", "n 1 5");
			return table;
		}
	}
}
