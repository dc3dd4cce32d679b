using System.Collections.Generic;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads the segments after the opening one, a character at a time, and hands each to the
	/// parser it was given with i (ValidateSegmentPosition, then AcceptSegment). v(position, c)
	/// reads delimited EDI with the delimiters given with q: once a tag is read the parser is told
	/// (ProcessSegmentTag) and answers with the segment's definition through rx, or takes the
	/// segment back to read it as an opening one (HL7-style headers). R and n feed XML and JSON
	/// text to the grammar that reads it. J starts over, v() drops a half-read segment, Nw ends
	/// the input: a last segment of a line-based format needs no terminator.
	/// </summary>
	internal class BasicEdiState
	{
		protected EdiParser parser;
		protected DelimiterSet delimiters = new DelimiterSet();
		protected SegmentDefinition definition;
		protected bool definitionReceived;
		protected readonly StringBuilder buffer = new StringBuilder();
		protected int line;
		protected int column;
		private bool escaped;
		private bool tagRead;

		public void i(EdiParser value)
		{
			parser = value;
		}

		public void q(DelimiterSet value)
		{
			delimiters = value;
		}

		public void rx(SegmentDefinition value)
		{
			definition = value;
			definitionReceived = true;
		}

		public void J()
		{
			buffer.Length = 0;
			escaped = false;
			tagRead = false;
			definition = null;
		}

		public void v()
		{
			J();
		}

		public virtual void Nw()
		{
			if (buffer.ToString().Trim().Length > 0 && (delimiters.J() == '\r' || delimiters.J() == '\n'))
			{
				Emit();
			}
		}

		public virtual void v(FieldSpan position, char c)
		{
			if (buffer.Length == 0)
			{
				if (char.IsWhiteSpace(c) || c == '\uFEFF')
				{
					return;
				}
				line = position.Offset;
				column = position.Length;
				tagRead = false;
				definition = null;
			}
			if (escaped)
			{
				buffer.Append(c);
				escaped = false;
				return;
			}
			if (delimiters.PM(c))
			{
				buffer.Append(c);
				escaped = true;
				return;
			}
			if (delimiters.PP(c))
			{
				Emit();
				return;
			}
			buffer.Append(c);
			if (!tagRead && (c == delimiters.W() || (delimiters.v() != 0 && c == delimiters.v())))
			{
				tagRead = true;
				if (!AnnounceTag(buffer.ToString(0, buffer.Length - 1)))
				{
					J();
				}
			}
		}

		/// <summary>False when the parser takes the segment back to read it itself.</summary>
		private bool AnnounceTag(string tag)
		{
			definitionReceived = false;
			parser.ProcessSegmentTag(tag.Trim());
			return definitionReceived;
		}

		private void Emit()
		{
			string text = buffer.ToString();
			if (!tagRead)
			{
				AnnounceTag(text);
			}
			EdiSegment segment = ParseSegment(text, delimiters, line, column, definition, false);
			J();
			Deliver(segment);
		}

		protected void Deliver(EdiSegment segment)
		{
			parser.ValidateSegmentPosition(segment);
			parser.AcceptSegment(segment);
		}

		public void R(FieldSpan position, char c, LoopSpec spec)
		{
			buffer.Append(c);
			if (c == '>')
			{
				spec.Read(buffer.ToString());
				buffer.Length = 0;
				DeliverAll(spec);
			}
		}

		public void n(FieldSpan position, char c, ControlSpec spec)
		{
			spec.Read(c.ToString());
			DeliverAll(spec);
		}

		private void DeliverAll(LoopSpec spec)
		{
			EdiSegment segment;
			while ((segment = spec.Take()) != null)
			{
				Deliver(segment);
			}
		}

		/// <summary>
		/// Splits the text of one segment (without its terminator) into its tag and elements. An
		/// element splits into repeats when the definition allows more than one (or there is none)
		/// and into components when the definition is composite (or, with none, when it holds the
		/// component delimiter). Release characters are taken out of the values. With plain set
		/// only the elements are split (an X12 ISA holds the other delimiters as its values).
		/// </summary>
		internal static EdiSegment ParseSegment(string text, DelimiterSet delimiters, int line, int column, SegmentDefinition definition, bool plain)
		{
			EdiSegment segment = new EdiSegment(line, column);
			int tagEnd = FindUnescaped(text, delimiters, delimiters.W(), 0);
			if (delimiters.v() != 0)
			{
				int first = FindUnescaped(text, delimiters, delimiters.v(), 0);
				if (first >= 0 && (tagEnd < 0 || first < tagEnd))
				{
					tagEnd = first;
				}
			}
			segment.SetSegmentId((tagEnd < 0 ? text : text.Substring(0, tagEnd)).Trim());
			if (tagEnd < 0)
			{
				return segment;
			}
			int start = tagEnd + 1;
			List<string> elements = Split(text.Substring(start), delimiters, delimiters.W());
			for (int index = 0; index < elements.Count; index++)
			{
				string elementText = elements[index];
				ElementDefinition expected = definition == null ? null : definition.L(index);
				DataElement element = new DataElement();
				List<string> repeats = !plain && delimiters.q() != 0 && (expected == null || expected.GetRepeatCount() > 1) ? Split(elementText, delimiters, delimiters.q()) : new List<string> { elementText };
				for (int repeat = 0; repeat < repeats.Count; repeat++)
				{
					if (repeat > 0)
					{
						element.AddRepeat();
					}
					string repeatText = repeats[repeat];
					bool composite = !plain && delimiters.B() != 0 && (expected != null ? expected.HasComponents() : FindUnescaped(repeatText, delimiters, delimiters.B(), 0) >= 0);
					element.W(Unescape(repeatText, delimiters));
					if (composite)
					{
						foreach (string part in Split(repeatText, delimiters, delimiters.B()))
						{
							ElementCollection component = new ElementCollection();
							component.i(Unescape(part, delimiters));
							element.J(component);
						}
					}
				}
				element.H(0);
				element.SetSource(elementText, line, column + start);
				start += elementText.Length + 1;
				segment.AddElement(element);
			}
			return segment;
		}

		private static int FindUnescaped(string text, DelimiterSet delimiters, char target, int from)
		{
			if (target == 0)
			{
				return -1;
			}
			for (int index = from; index < text.Length; index++)
			{
				if (delimiters.PM(text[index]))
				{
					index++;
				}
				else if (text[index] == target)
				{
					return index;
				}
			}
			return -1;
		}

		private static List<string> Split(string text, DelimiterSet delimiters, char separator)
		{
			List<string> parts = new List<string>();
			int start = 0;
			int found;
			while ((found = FindUnescaped(text, delimiters, separator, start)) >= 0)
			{
				parts.Add(text.Substring(start, found - start));
				start = found + 1;
			}
			parts.Add(text.Substring(start));
			return parts;
		}

		private static string Unescape(string text, DelimiterSet delimiters)
		{
			if (delimiters.i() == 0 || text.IndexOf(delimiters.i()) < 0)
			{
				return text;
			}
			StringBuilder value = new StringBuilder(text.Length);
			for (int index = 0; index < text.Length; index++)
			{
				if (delimiters.PM(text[index]) && index + 1 < text.Length)
				{
					index++;
				}
				value.Append(text[index]);
			}
			return value.ToString();
		}
	}
}
