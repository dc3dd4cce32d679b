namespace SapHana.Metadata
{
	/// <summary>
	/// Reads fixed-width records, one a line: the first TagWidth characters are the tag, the
	/// parser answers with the record's definition (from the dictionary or the schema) and the
	/// rest of the line is cut into elements by the maximum lengths of its fields; a record with
	/// no definition keeps the rest of the line as one element.
	/// </summary>
	internal class GrammarEdiState : BasicEdiState
	{
		public const int TagWidth = 3;

		private readonly FieldWriterBase grammar;

		public GrammarEdiState(FieldWriterBase grammar)
		{
			this.grammar = grammar;
		}

		public override void v(FieldSpan position, char c)
		{
			if (c == '\r')
			{
				return;
			}
			if (c == '\n' || c == grammar.GetBuffer().J())
			{
				EmitRecord();
				return;
			}
			if (buffer.Length == 0)
			{
				line = position.Offset;
				column = position.Length;
			}
			buffer.Append(c);
		}

		public override void Nw()
		{
			EmitRecord();
		}

		private void EmitRecord()
		{
			string text = buffer.ToString();
			buffer.Length = 0;
			if (text.Trim().Length == 0)
			{
				return;
			}
			string tag = text.Length > TagWidth ? text.Substring(0, TagWidth) : text;
			definition = null;
			parser.ProcessSegmentTag(tag);
			EdiSegment segment = new EdiSegment(line, column);
			segment.SetSegmentId(tag.Trim());
			int start = tag.Length;
			int count = definition == null ? 0 : definition.Ng();
			for (int index = 0; index < count && start < text.Length; index++)
			{
				FieldDefinition field = definition.L(index) as FieldDefinition;
				int width = field == null ? 0 : (field.rS() > 0 ? field.rS() : field.G());
				if (width <= 0)
				{
					width = text.Length - start;
				}
				width = System.Math.Min(width, text.Length - start);
				AddElement(segment, text.Substring(start, width), start);
				start += width;
			}
			if (start < text.Length)
			{
				AddElement(segment, text.Substring(start), start);
			}
			segment.BindDefinition(definition);
			Deliver(segment);
		}

		private void AddElement(EdiSegment segment, string value, int offset)
		{
			DataElement element = new DataElement();
			element.W(value);
			element.SetSource(value, line, column + offset);
			segment.AddElement(element);
		}
	}
}
