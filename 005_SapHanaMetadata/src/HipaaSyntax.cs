using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The grammar of standard 4: fixed-width records, one a line, with no envelope segments of
	/// their own. The reader makes the envelopes up (IXS/GRS/TXS and their trailers): a transaction
	/// starts at the first record outside one, its type being that record's tag, and the records
	/// are cut into fields by their definitions (GetDefaultWidth is the record width).
	/// </summary>
	internal class HipaaSyntax : FieldWriterBase
	{
		private static readonly Dictionary<string, SegmentDefinition> Envelopes = CreateEnvelopes();

		public HipaaSyntax()
		{
			FieldNames = new string[] { "IXS", "GRS", "TXS", "TXE", "GRE", "IXE" };
		}

		public override int GetLength()
		{
			return 4;
		}

		public override int GetDefaultWidth()
		{
			return 128;
		}

		public override void Initialize(DelimiterSet delimiterSet)
		{
			delimiterSet.SetElement('\0');
			delimiterSet.SetComponent('\0');
			delimiterSet.SetRepetition('\0');
			delimiterSet.SetRelease('\0');
			delimiterSet.SetSegment('\n');
			delimiterSet.v('\0');
		}

		public void Uh(DelimiterSet delimiterSet)
		{
			Initialize(delimiterSet);
		}

		public override bool SupportsClose()
		{
			return false;
		}

		public override bool SupportsValue()
		{
			return false;
		}

		public override bool SupportsName()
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

		/// <summary>A record: its first three characters are the tag, the rest one element.</summary>
		public override EdiSegment CreateWriter(FieldSpan span, string text)
		{
			text = text.TrimEnd('\r', '\n');
			EdiSegment segment = new EdiSegment(span.Offset, span.Length);
			int width = System.Math.Min(GrammarEdiState.TagWidth, text.Length);
			segment.SetSegmentId(text.Substring(0, width).Trim());
			if (text.Length > width)
			{
				segment.SetElementValue(0, text.Substring(width));
			}
			return segment;
		}

		public override SegmentDefinition LookupField(string name)
		{
			SegmentDefinition definition;
			return name != null && Envelopes.TryGetValue(name, out definition) ? definition : null;
		}

		/// <summary>The transaction type the reader put into a made-up TXS.</summary>
		public override string RenderOpen(EdiSegment segment)
		{
			return segment.GetElementCount() > 1 ? segment.GetElementValue(1) : "";
		}

		public override string RenderValue(EdiSegment segment)
		{
			return "";
		}

		public override string RenderName(EdiSegment segment)
		{
			return "";
		}

		public override string RenderBody(EdiSegment segment)
		{
			return "";
		}

		public override string GetSuffix()
		{
			return "";
		}

		/// <summary>Made-up envelopes need no checks.</summary>
		public override void ResetWriter(EdiSegment segment)
		{
		}

		public override void BeginWrite(EdiSegment segment)
		{
			segment.SetDefinition(LookupField(FirstName()));
		}

		public override void EndWrite(EdiSegment segment)
		{
			segment.SetDefinition(LookupField(SecondName()));
		}

		/// <summary>Keeps the record text in element 0 and puts the transaction type into element 1.</summary>
		public override void WriteFields(ElementNode node, string text, EdiSegment segment)
		{
			string record = segment.GetElementCount() > 0 ? segment.GetElementValue(0) : "";
			segment.SetDefinition(LookupField(ThirdName()));
			segment.SetElementValue(0, record);
			segment.SetElementValue(1, text ?? "");
		}

		/// <summary>Made-up envelopes are never written, so there is nothing to complete.</summary>
		public override void Flush(EdiSegment segment)
		{
		}

		private static Dictionary<string, SegmentDefinition> CreateEnvelopes()
		{
			Dictionary<string, SegmentDefinition> table = new Dictionary<string, SegmentDefinition>();
			SegmentSpec.Add(table, "IXS");
			SegmentSpec.Add(table, "GRS");
			SegmentSpec.Add(table, "TXS", "AN 0 0 ?", "AN 0 0 ?");
			SegmentSpec.Add(table, "TXE", "N0 1 10 ?", "AN 0 0 ?");
			SegmentSpec.Add(table, "GRE", "N0 1 10 ?", "AN 0 0 ?");
			SegmentSpec.Add(table, "IXE", "N0 1 10 ?", "AN 0 0 ?");
			return table;
		}
	}
}
