using System;
using System.Collections.Generic;
using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// The grammar of standard 5, an HL7-style syntax: file, batch and message headers FHS/BHS/MSH,
	/// trailers BTS/FTS and no message trailer (MSE stands for it when one is needed), '|' between
	/// fields, '^' between components, '~' between repeats, '\\' as escape and CR ending a segment.
	/// A header's first field is the field separator itself and its second the encoding
	/// characters, which the opening header sets the delimiters from. Trailers carry counts only.
	/// </summary>
	internal class TradacomsSyntax : FieldWriterBase
	{
		private static readonly Dictionary<string, SegmentDefinition> Envelopes = CreateEnvelopes();

		private int fileNumber;
		private int batchNumber;
		private int messageNumber;

		public TradacomsSyntax()
		{
			FieldNames = new string[] { "FHS", "BHS", "MSH", "MSE", "BTS", "FTS" };
		}

		public override int GetLength()
		{
			return 5;
		}

		public override void Initialize(DelimiterSet delimiterSet)
		{
			delimiterSet.SetElement('|');
			delimiterSet.SetComponent('^');
			delimiterSet.SetRepetition('~');
			delimiterSet.SetRelease('\\');
			delimiterSet.SetSegment('\r');
			delimiterSet.v('\0');
		}

		public void Uh(DelimiterSet delimiterSet)
		{
			Initialize(delimiterSet);
		}

		public override void ResetState()
		{
			base.ResetState();
			fileNumber = 0;
			batchNumber = 0;
			messageNumber = 0;
		}

		public override bool SupportsValue()
		{
			return false;
		}

		public override bool SupportsBody()
		{
			return false;
		}

		public override bool WritesLength()
		{
			return false;
		}

		public override string RenderHeader(EdiSegment segment)
		{
			return "";
		}

		private static bool IsHeader(string tag)
		{
			return tag == "FHS" || tag == "BHS" || tag == "MSH";
		}

		/// <summary>Reads a header line; its 4th to 8th characters are the delimiters of what follows.</summary>
		public override EdiSegment CreateWriter(FieldSpan span, string text)
		{
			text = text.TrimEnd('\r', '\n');
			string tag = text.Length >= 3 ? text.Substring(0, 3) : text;
			DelimiterSet delimiters = GetBuffer();
			if (!IsHeader(tag) || text.Length < 8)
			{
				return BasicEdiState.ParseSegment(text, delimiters, span.Offset, span.Length, null, false);
			}
			delimiters.SetElement(text[3]);
			delimiters.SetComponent(text[4]);
			delimiters.SetRepetition(text[5]);
			delimiters.SetRelease(text[6]);
			int end = text.IndexOf(text[3], 4);
			string encoding = end < 0 ? text.Substring(4) : text.Substring(4, end - 4);
			EdiSegment segment = end < 0 ? new EdiSegment(span.Offset, span.Length) : BasicEdiState.ParseSegment(tag + text.Substring(end), delimiters, span.Offset, span.Length, null, false);
			if (end < 0)
			{
				segment.SetSegmentId(tag);
			}
			EdiSegment header = new EdiSegment(span.Offset, span.Length);
			header.SetSegmentId(tag);
			DataElement separator = new DataElement();
			separator.W(text[3].ToString());
			header.AddElement(separator);
			DataElement characters = new DataElement();
			characters.W(encoding);
			header.AddElement(characters);
			for (int index = 0; index < segment.GetElementCount(); index++)
			{
				DataElement element = segment.GetElement(index);
				element.G("");
				header.AddElement(element);
			}
			return header;
		}

		/// <summary>
		/// The interchange and group envelopes; the transaction header and trailer are defined by
		/// each transaction schema (its first and last nodes).
		/// </summary>
		public override SegmentDefinition LookupField(string name)
		{
			SegmentDefinition definition;
			return name != null && name != ThirdName() && name != FourthName() && Envelopes.TryGetValue(name, out definition) ? definition : null;
		}

		/// <summary>The message type of an MSH (MSH-9), its trigger event joined with '_'.</summary>
		public override string RenderOpen(EdiSegment segment)
		{
			string type = EdifactSyntax.Component(segment, 8, 0);
			string trigger = EdifactSyntax.Component(segment, 8, 1);
			return trigger.Length > 0 ? type + "_" + trigger : type;
		}

		public override string RenderValue(EdiSegment segment)
		{
			return segment.GetElementCount() > 10 ? segment.GetElementValue(10) : "";
		}

		public override string RenderName(EdiSegment segment)
		{
			return segment.GetElementCount() > 10 ? segment.GetElementValue(10) : "";
		}

		/// <summary>The control id of an MSH (MSH-10); "" for a segment without one, such as a made-up trailer.</summary>
		public override string RenderBody(EdiSegment segment)
		{
			return segment.GetElementCount() > 9 ? segment.GetElementValue(9) : "";
		}

		public override string GetSuffix()
		{
			return "";
		}

		/// <summary>An MSH needs its message type and control id (MSH-9, MSH-10; 1101).</summary>
		public override void ResetWriter(EdiSegment segment)
		{
			if (segment.GetSegmentId() == "MSH" && (!segment.HasDataAt(8) || !segment.HasDataAt(9)))
			{
				throw new ArchiveException(1101, "Invalid MSH segment: the message type (MSH-9) and control id (MSH-10) are required.");
			}
		}

		private void WriteHeader(EdiSegment segment, SegmentDefinition definition, int controlIndex, int number)
		{
			DelimiterSet delimiters = GetBuffer();
			segment.SetDefinition(definition);
			segment.SetElementValue(0, delimiters.W().ToString());
			segment.SetElementValue(1, new string(new char[] { delimiters.B(), delimiters.q(), delimiters.i(), EdiUtil.SubComponentSeparator }));
			segment.SetElementValue(6, DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
			segment.SetElementValue(controlIndex, number.ToString(CultureInfo.InvariantCulture));
		}

		public override void BeginWrite(EdiSegment segment)
		{
			WriteHeader(segment, Envelopes["FHS"], 10, ++fileNumber);
		}

		public override void EndWrite(EdiSegment segment)
		{
			WriteHeader(segment, Envelopes["BHS"], 10, ++batchNumber);
		}

		public override void WriteFields(ElementNode node, string text, EdiSegment segment)
		{
			WriteHeader(segment, (node == null ? null : node.J(ThirdName())) ?? Envelopes[ThirdName()], 9, ++messageNumber);
			string type = text ?? "";
			int split = type.IndexOf('_');
			segment.SetComponentValue(8, 0, split < 0 ? type : type.Substring(0, split));
			if (split >= 0)
			{
				segment.SetComponentValue(8, 1, type.Substring(split + 1));
			}
			segment.SetElementValue(10, "P");
			segment.SetElementValue(11, node == null || node.O().Length == 0 ? "2.5" : node.O());
		}

		/// <summary>Writes the delimiters in use into the first two fields of an outgoing header.</summary>
		public override void Flush(EdiSegment segment)
		{
			if (IsHeader(segment.GetSegmentId()))
			{
				DelimiterSet delimiters = GetBuffer();
				segment.SetElementValue(0, delimiters.W().ToString());
				segment.SetElementValue(1, new string(new char[] { delimiters.B(), delimiters.q(), delimiters.i(), EdiUtil.SubComponentSeparator }));
			}
		}

		private static Dictionary<string, SegmentDefinition> CreateEnvelopes()
		{
			Dictionary<string, SegmentDefinition> table = new Dictionary<string, SegmentDefinition>();
			string[] header = { "ST 1 1", "ST 4 5", "ST 1 227 ?", "ST 1 227 ?", "ST 1 227 ?", "ST 1 227 ?", "ST 1 26 ?", "ST 1 40 ?", "ST 1 80 ?", "ST 1 20 ?", "ST 1 20 ?", "ST 1 20 ?" };
			SegmentSpec.Add(table, "FHS", header);
			SegmentSpec.Add(table, "BHS", header);
			SegmentSpec.Add(table, "MSH", "ST 1 1", "ST 4 5", "ST 1 227 ?", "ST 1 227 ?", "ST 1 227 ?", "ST 1 227 ?", "ST 1 26 ?", "ST 1 40 ?", "ST 1 15|ST 1 3 ?|ST 1 7 ?", "ST 1 20", "ST 1 3", "ST 1 60");
			SegmentSpec.Add(table, "MSE", "N0 1 10");
			SegmentSpec.Add(table, "BTS", "N0 1 10 ?", "ST 1 80 ?");
			SegmentSpec.Add(table, "FTS", "N0 1 10 ?", "ST 1 80 ?");
			return table;
		}
	}
}
