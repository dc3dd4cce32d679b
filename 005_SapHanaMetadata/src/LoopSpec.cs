/*
 * Converts between EDI segments and an XML form of them, and passes segment naming, envelope
 * checks and field definitions to a child grammar. When writing, the envelope hooks record in
 * marks whether each outgoing segment opens or closes an interchange, group or transaction, and
 * WriteSegment turns that mark into the matching tags or into a segment element. When reading,
 * Read scans XML in chunks of any size, while OnStart and OnEnd keep a stack of frames whose kind
 * is decided by the parent's kind. Finished headers, segments and made-up trailers are queued for
 * Take. OnStart, OnText and OnEnd are protected and SegmentListName is virtual, so a subclass can
 * drive the same frame logic.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The XML grammar (standard 2). The document stands for an EDI interchange of another standard
	/// (Si sets it; that grammar is the child, which names, numbers and checks the envelopes):
	/// &lt;Interchange Delimiters=".." xmlns=".."&gt; holds a &lt;Meta&gt; with the interchange header
	/// fields, &lt;FunctionalGroup&gt;s, and &lt;TransactionSet&gt;s wrapping a TS_{id} element whose
	/// &lt;Meta&gt; is the transaction header, followed by the segments (type="Segment", one child
	/// element a field, nested ones for components) and loops (type="Loop"). Trailers are written
	/// as the closing tags; on reading, missing trailers are made up with the counts read.
	/// i(ns) sets the namespace, X whether the Delimiters attribute is written, H the delimiter
	/// characters to write there (q and i() give those read), v/m/e extra XML for the three
	/// Meta elements, u/SetFormat the description layout (0 desc attribute, 1 comment, 2 none), J
	/// whether values keep their white space, SetStandardFlag whether element ids replace names.
	/// </summary>
	internal class LoopSpec : FieldWriterBase
	{
		/// <summary>
		/// OnText keeps text only for kinds from Field upward, so Field through Delimiters must
		/// stay numbered after the container kinds. The envelope values also serve as marks,
		/// negated for closings.
		/// </summary>
		protected const int Root = 0, Interchange = 1, Group = 2, TsWrapper = 3, Ts = 4, Loop = 5, Meta = 6, Seg = 7, Field = 8, Comp = 9, Sub = 10, Code = 11, Skip = 12, Delimiters = 13;

		/// <summary>
		/// One open element while reading: its kind, the segment, element or component it fills,
		/// its text so far, and for segments the last field read, so that repeats can join it.
		/// </summary>
		protected sealed class Frame
		{
			public int Kind;
			public string Name;
			public EdiSegment Segment;
			public DataElement Element;
			public ComponentData Component;
			public readonly StringBuilder Text = new StringBuilder();
			/// <summary>
			/// Set when a child that is neither Code nor Skip opens; a field with such children is
			/// built from its components instead of its own text.
			/// </summary>
			public bool HasChildren;
			/// <summary>
			/// True when this field frame repeats the field before it, so OnEnd must not add its
			/// element to the segment a second time.
			/// </summary>
			public bool Added;
			public string LastName;
			public DataElement LastElement;
		}

		/// <summary>
		/// SegmentSpec until Si picks the grammar for another standard.
		/// </summary>
		private FieldWriterBase child = new SegmentSpec();
		private string ns = "";
		private bool delimitersAttribute = true;
		/// <summary>
		/// Set by H; when not empty it is written as the Delimiters attribute instead of the
		/// child's current delimiters.
		/// </summary>
		private string carriedDelimiters = "";
		private string readDelimiters = "";
		private bool delimitersRead;
		private string interchangeMeta = "";
		private string groupMeta = "";
		private string transactionMeta = "";
		private int layout;
		private bool preserveWhitespace;
		protected bool useIds;
		/// <summary>
		/// Maps an outgoing segment to its envelope role: positive kinds open an envelope and
		/// negated ones close it. WriteSegment removes each entry as it reads it.
		/// </summary>
		protected readonly Dictionary<EdiSegment, int> marks = new Dictionary<EdiSegment, int>();
		/// <summary>
		/// Set when a transaction opens, so that its closing can name the same TS_ element.
		/// </summary>
		private string transactionTag = "";

		protected readonly List<Frame> frames = new List<Frame>();
		/// <summary>
		/// Segments finished while reading, in document order, waiting for Take.
		/// </summary>
		private readonly Queue<EdiSegment> ready = new Queue<EdiSegment>();
		/// <summary>
		/// Headers of the envelopes being read; a trailer can be made up only while its header is
		/// set.
		/// </summary>
		private EdiSegment interchangeHeader;
		private EdiSegment groupHeader;
		private EdiSegment transactionHeader;
		/// <summary>
		/// Set when the document supplies the trailer itself, so OnEnd does not add a second one.
		/// </summary>
		private bool interchangeTrailer;
		private bool groupTrailer;
		private bool transactionTrailer;
		/// <summary>
		/// The group count and the two transaction counters supply the counts for made-up trailers.
		/// </summary>
		private int groups;
		private int transactionsInInterchange;
		private int transactionsInGroup;
		private int transactionSegments;
		private readonly StringBuilder text = new StringBuilder();
		/// <summary>
		/// markup holds the tag between '&lt;' and '&gt;', text holds the character data before it,
		/// and inMarkup tells where the next character goes. All three last across Read calls, so a
		/// tag may be split over chunks.
		/// </summary>
		private readonly StringBuilder markup = new StringBuilder();
		private bool inMarkup;

		public LoopSpec()
		{
			// Field names come from the child grammar; Si refreshes them when it replaces the
			// child.
			FieldNames = child.GetFieldNames();
		}

		public override int GetLength()
		{
			return 2;
		}

		public override FieldWriterBase GetChild()
		{
			return child;
		}

		public override void Initialize(DelimiterSet delimiterSet)
		{
			delimiterSet.UM(child.GetBuffer());
		}

		public void Si(int standard)
		{
			// Replacing the child also refreshes the field names and copies the new child's
			// delimiters into this grammar's set, so the two agree.
			child = EdiHandlerBase2.CreateGrammar(standard);
			FieldNames = child.GetFieldNames();
			GetBuffer().UM(child.GetBuffer());
		}

		protected internal override void SetBuffer(DelimiterSet value)
		{
			base.SetBuffer(value);
			// The child gets the same set, so the values it joins or renders use the delimiters
			// read from the document.
			child.SetBuffer(value);
		}

		/// <summary>
		/// Clears reading and writing state only; settings such as namespace, layout and delimiter
		/// text are kept.
		/// </summary>
		public override void ResetState()
		{
			base.ResetState();
			child.ResetState();
			marks.Clear();
			frames.Clear();
			ready.Clear();
			text.Length = 0;
			markup.Length = 0;
			inMarkup = false;
			delimitersRead = false;
			readDelimiters = "";
		}

		public void i(string value)
		{
			ns = value ?? "";
		}

		public void X(bool value)
		{
			delimitersAttribute = value;
		}

		public void H(string value)
		{
			carriedDelimiters = value ?? "";
		}

		public string q()
		{
			return readDelimiters;
		}

		public bool i()
		{
			return delimitersRead;
		}

		public void v(string value)
		{
			interchangeMeta = value ?? "";
		}

		public void m(string value)
		{
			groupMeta = value ?? "";
		}

		public void e(string value)
		{
			transactionMeta = value ?? "";
		}

		public void u(int value)
		{
			layout = value;
		}

		public void SetFormat(int value)
		{
			layout = value;
		}

		public void J(bool value)
		{
			preserveWhitespace = value;
		}

		public void SetStandardFlag(bool value)
		{
			useIds = value;
		}

		public void SetAgency(string value)
		{
			// Only an EDIFACT child takes an agency; for any other child the call has no effect.
			EdifactSyntax edifact = child as EdifactSyntax;
			if (edifact != null)
			{
				edifact.SetAgency(value);
			}
		}

		/// <summary>The element name of a transaction set: "TS_" and its id.</summary>
		public static string Sv(ElementNode schema)
		{
			return EdiUtil.H("TS_" + schema.i());
		}

		/// <summary>Appends text with the XML special characters written as entities.</summary>
		public static void X(string value, StringBuilder output)
		{
			if (value == null)
			{
				return;
			}
			foreach (char c in value)
			{
				// All five predefined entities are replaced, so the result fits text content and
				// both single- and double-quoted attributes.
				switch (c)
				{
					case '&': output.Append("&amp;"); break;
					case '<': output.Append("&lt;"); break;
					case '>': output.Append("&gt;"); break;
					case '"': output.Append("&quot;"); break;
					case '\'': output.Append("&apos;"); break;
					default: output.Append(c); break;
				}
			}
		}

		public override SegmentDefinition LookupField(string name)
		{
			return child.LookupField(name);
		}

		public override string RenderOpen(EdiSegment segment)
		{
			return child.RenderOpen(segment);
		}

		public override string RenderValue(EdiSegment segment)
		{
			return child.RenderValue(segment);
		}

		public override string RenderName(EdiSegment segment)
		{
			return child.RenderName(segment);
		}

		public override string RenderBody(EdiSegment segment)
		{
			return child.RenderBody(segment);
		}

		public override string RenderHeader(EdiSegment segment)
		{
			return child.RenderHeader(segment);
		}

		public override void ResetWriter(EdiSegment segment)
		{
			child.ResetWriter(segment);
		}

		public override bool SupportsOpen()
		{
			return child.SupportsOpen();
		}

		public override bool WritesLength()
		{
			return child.WritesLength();
		}

		public override string GetSuffix()
		{
			return "<?xml version=\"1.0\" encoding=\"utf-8\"?>";
		}

		public override void BeginWrite(EdiSegment segment)
		{
			child.BeginWrite(segment);
			// The child writes the segment first; then the mark tells WriteSegment to open an
			// interchange for it. EndWrite does the same with a group and WriteFields with a
			// transaction.
			marks[segment] = Interchange;
		}

		public override void EndWrite(EdiSegment segment)
		{
			child.EndWrite(segment);
			marks[segment] = Group;
		}

		public override void WriteFields(ElementNode node, string text, EdiSegment segment)
		{
			child.WriteFields(node, text, segment);
			marks[segment] = Ts;
		}

		/// <summary>
		/// An XML header keeps its values as given: the child grammar would write its own delimiters
		/// into them (an X12 ISA16, say), which belong to EDI output only.
		/// </summary>
		public override void Flush(EdiSegment segment)
		{
		}

		public override void WriteRecordField(ElementNode node, EdiSegment source, EdiSegment target, int number)
		{
			base.WriteRecordField(node, source, target, number);
			// The base class builds the trailer, and it is marked negative so that WriteSegment
			// emits a closing tag instead of a segment. OnEnd calls base.WriteRecordField
			// directly, so trailers made up while reading get no mark.
			marks[target] = -Ts;
		}

		public override void WriteNameField(EdiSegment source, EdiSegment target, int number)
		{
			base.WriteNameField(source, target, number);
			marks[target] = -Group;
		}

		public override void WriteValueField(EdiSegment source, EdiSegment target, int number)
		{
			base.WriteValueField(source, target, number);
			marks[target] = -Interchange;
		}

		/// <summary>The envelope role given to an outgoing segment (0 for a body segment), forgotten once asked.</summary>
		protected int TakeMark(EdiSegment segment)
		{
			int mark;
			// A segment that was never marked returns 0 and is written as an ordinary segment.
			if (marks.TryGetValue(segment, out mark))
			{
				marks.Remove(segment);
			}
			return mark;
		}

		protected string DelimiterText()
		{
			if (carriedDelimiters.Length > 0)
			{
				return carriedDelimiters;
			}
			DelimiterSet delimiters = child.GetBuffer();
			// ApplyDelimiters reads positions 0, 1, 3, 4 and 5 and skips position 2, which is why
			// a '.' fills that place here.
			return new string(new char[] { Shown(delimiters.B()), Shown(delimiters.W()), '.', Shown(delimiters.i()), Shown(delimiters.q()), Shown(delimiters.J()) });
		}

		private static char Shown(char c)
		{
			// A delimiter that is not set (char 0) is shown as a space; ApplyDelimiters turns a
			// space back into 0.
			return c == 0 ? ' ' : c;
		}

		/// <summary>Writes one outgoing segment as XML: an envelope opening or closing, or a segment.</summary>
		public void WriteSegment(EdiSegment segment, string lineEnd, bool includeEmpty, bool expand, StringBuilder output)
		{
			// The mark is removed as it is read, so each segment object yields its envelope tag
			// only once.
			switch (TakeMark(segment))
			{
				case Interchange:
					output.Append("<Interchange");
					if (delimitersAttribute)
					{
						output.Append(" Delimiters=\"");
						X(DelimiterText(), output);
						output.Append('"');
					}
					if (ns.Length > 0)
					{
						output.Append(" xmlns=\"");
						X(ns, output);
						output.Append('"');
					}
					output.Append('>').Append(lineEnd);
					WriteMeta(segment, interchangeMeta, lineEnd, includeEmpty, expand, output);
					break;
				case Group:
					output.Append("<FunctionalGroup>").Append(lineEnd);
					WriteMeta(segment, groupMeta, lineEnd, includeEmpty, expand, output);
					break;
				case Ts:
					// A header with no elements gets a tag built from "TS_" alone.
					string id = segment.GetElementCount() > 0 ? child.RenderOpen(segment) : "";
					transactionTag = EdiUtil.H("TS_" + id);
					output.Append("<TransactionSet>").Append(lineEnd).Append('<').Append(transactionTag).Append(" type=\"TransactionSet\">").Append(lineEnd);
					WriteMeta(segment, transactionMeta, lineEnd, includeEmpty, expand, output);
					break;
				case -Ts:
					// Closes both elements opened in the Ts case, the TS_ element first;
					// transactionTag must still hold the tag from that opening.
					output.Append("</").Append(transactionTag).Append('>').Append(lineEnd).Append("</TransactionSet>");
					break;
				case -Group:
					output.Append("</FunctionalGroup>");
					break;
				case -Interchange:
					output.Append("</Interchange>");
					break;
				default:
					// A body segment becomes an element named after its segment id, with one child
					// element per field.
					string name = EdiUtil.H(segment.GetSegmentId());
					output.Append('<').Append(name).Append(" type=\"Segment\">").Append(lineEnd);
					WriteElements(segment, lineEnd, includeEmpty, expand, output);
					output.Append("</").Append(name).Append('>');
					break;
			}
		}

		private void WriteMeta(EdiSegment segment, string extra, string lineEnd, bool includeEmpty, bool expand, StringBuilder output)
		{
			output.Append("<Meta>").Append(lineEnd);
			WriteElements(segment, lineEnd, includeEmpty, expand, output);
			if (extra.Length > 0)
			{
				// The extra XML is copied as given, without escaping, after the header's fields.
				output.Append(extra).Append(lineEnd);
			}
			output.Append("</Meta>");
		}

		/// <summary>The name an element is written under: its id when ids are asked for, else its name.</summary>
		protected string ElementName(EdiSegment segment, DataElement element, int index)
		{
			// The id is used only when ids are asked for and EdiUtil.i returns false for it. If
			// EdiUtil.i returns true for the chosen name, EdiUtil.W builds one from the segment id
			// and the 1-based position.
			string name = useIds && !EdiUtil.i(element.X()) ? element.X() : element.W();
			return EdiUtil.H(EdiUtil.i(name) ? EdiUtil.W(segment.GetSegmentId(), index + 1) : name);
		}

		/// <summary>The repeats of an element that are written: all, or those up to the last holding data.</summary>
		protected static int RepeatCount(DataElement element, bool includeEmpty)
		{
			// Even when element.J() is 0 the element is written once; without includeEmpty,
			// Math.Max still keeps at least one occurrence.
			if (element.J() == 0)
			{
				return 1;
			}
			return includeEmpty ? element.J() : Math.Max(1, element.m());
		}

		/// <summary>The text of a value's code in the element's code lists, or "".</summary>
		protected static string QualifierText(ElementDefinition definition, string value)
		{
			for (int index = 0; definition != null && index < definition.GetQualifierCount(); index++)
			{
				// The qualifiers are searched in order, and the first code list that knows the
				// value wins.
				object text = definition.GetQualifier(index).GetLookupTable()[value];
				if (text != null)
				{
					return text.ToString();
				}
			}
			return "";
		}

		private void WriteElements(EdiSegment segment, string lineEnd, bool includeEmpty, bool expand, StringBuilder output)
		{
			// Without includeEmpty, elements after GetLastElementIndex are left out; with it,
			// every element is written.
			int count = includeEmpty ? segment.GetElementCount() : segment.GetLastElementIndex();
			for (int index = 0; index < count; index++)
			{
				DataElement element = segment.GetElement(index);
				string name = ElementName(segment, element, index);
				ElementDefinition definition = element.C();
				string description = definition == null ? "" : definition.GetDescription();
				for (int repeat = 0; repeat < RepeatCount(element, includeEmpty); repeat++)
				{
					element.H(repeat);
					if (layout == 1 && description.Length > 0)
					{
						// XML comments may not contain "--", so any "--" is broken up as "- -".
						output.Append("<!--").Append(description.Replace("--", "- -")).Append("-->");
					}
					output.Append('<').Append(name);
					if (layout == 0)
					{
						// Layout 0 writes the desc attribute even when the description is empty.
						output.Append(" desc=\"");
						X(description, output);
						output.Append('"');
					}
					if (element.z() > 0)
					{
						output.Append(" type=\"Composite\">").Append(lineEnd);
						for (int component = 0; component < element.z(); component++)
						{
							ElementDefinition part = definition == null ? null : definition.GetComponent(component);
							// A component whose definition gives no usable name is named by
							// EdiUtil.W from the element name and its 1-based position.
							string partName = EdiUtil.H(part != null && !EdiUtil.i(part.GetName()) ? part.GetName() : EdiUtil.W(name, component + 1));
							WriteValue(partName, element.v(component), part, expand, lineEnd, output);
							output.Append(lineEnd);
						}
						output.Append("</").Append(name).Append('>');
					}
					else
					{
						WriteText(element.G(), definition, expand, output, name);
					}
					output.Append(lineEnd);
				}
				element.H(0);
			}
		}

		private void WriteValue(string name, ComponentData component, ElementDefinition definition, bool expand, string lineEnd, StringBuilder output)
		{
			output.Append('<').Append(name);
			// A component with no sub-components is a plain value; otherwise each sub-component
			// becomes name_1, name_2 and so on.
			if (component.GetCount() == 0)
			{
				WriteText(component.B(), definition, expand, output, name);
				return;
			}
			output.Append(" type=\"Composite\">");
			for (int index = 0; index < component.GetCount(); index++)
			{
				output.Append('<').Append(name).Append('_').Append(index + 1).Append('>');
				X(component.y(index), output);
				output.Append("</").Append(name).Append('_').Append(index + 1).Append('>');
			}
			output.Append("</").Append(name).Append('>');
		}

		/// <summary>Ends an open start tag with the value, its code text when expanding, or as empty.</summary>
		private static void WriteText(string value, ElementDefinition definition, bool expand, StringBuilder output, string name)
		{
			// With expand on and code lists present, the value goes in a Code child and its text
			// in a Value child. When reading, Code replaces the field's text and Value is skipped.
			if (expand && definition != null && definition.GetQualifierCount() > 0)
			{
				output.Append("><Code>");
				X(value, output);
				output.Append("</Code><Value>");
				X(QualifierText(definition, value), output);
				output.Append("</Value></").Append(name).Append('>');
			}
			else if (EdiUtil.i(value))
			{
				// A value for which EdiUtil.i returns true gives a self-closing tag.
				output.Append("/>");
			}
			else
			{
				output.Append('>');
				X(value, output);
				output.Append("</").Append(name).Append('>');
			}
		}

		/// <summary>Reads the opening markup: the interchange header once its Meta element has ended.</summary>
		public override EdiSegment CreateWriter(FieldSpan span, string text)
		{
			// Only the first queued segment is returned here; later ones wait for Take.
			Read(text);
			return Take();
		}

		/// <summary>The next segment read and not yet taken, or null.</summary>
		public EdiSegment Take()
		{
			return ready.Count > 0 ? ready.Dequeue() : null;
		}

		/// <summary>Reads more of an XML document.</summary>
		public virtual void Read(string chunk)
		{
			foreach (char c in chunk)
			{
				if (!inMarkup)
				{
					if (c == '<')
					{
						// Character data is passed on only when a tag starts, so text split across
						// chunks arrives whole.
						if (text.Length > 0)
						{
							OnText(Decode(text.ToString()));
						}
						text.Length = 0;
						markup.Length = 0;
						inMarkup = true;
					}
					else
					{
						text.Append(c);
					}
					continue;
				}
				if (c != '>')
				{
					markup.Append(c);
					continue;
				}
				string tag = markup.ToString();
				// Inside a comment or CDATA section, a '>' that does not follow "--" or "]]"
				// belongs to the content, so reading goes on.
				if ((tag.StartsWith("!--", StringComparison.Ordinal) && !tag.EndsWith("--", StringComparison.Ordinal)) || (tag.StartsWith("![CDATA[", StringComparison.Ordinal) && !tag.EndsWith("]]", StringComparison.Ordinal)))
				{
					markup.Append(c);
					continue;
				}
				inMarkup = false;
				ReadTag(tag);
			}
		}

		private void ReadTag(string tag)
		{
			// Processing instructions, comments and DOCTYPE declarations are ignored.
			if (tag.StartsWith("?", StringComparison.Ordinal) || tag.StartsWith("!--", StringComparison.Ordinal) || tag.StartsWith("!DOCTYPE", StringComparison.Ordinal))
			{
				return;
			}
			if (tag.StartsWith("![CDATA[", StringComparison.Ordinal))
			{
				// Cuts off the 8 characters of "![CDATA[" and the 2 of "]]" and passes the content
				// on without decoding it.
				OnText(tag.Substring(8, tag.Length - 10));
				return;
			}
			if (tag.StartsWith("/", StringComparison.Ordinal))
			{
				// Closing tags are matched by position only, not by name.
				OnEnd();
				return;
			}
			// A self-closing tag opens a frame and ends it at once.
			bool empty = tag.EndsWith("/", StringComparison.Ordinal);
			if (empty)
			{
				tag = tag.Substring(0, tag.Length - 1);
			}
			int space = 0;
			while (space < tag.Length && !char.IsWhiteSpace(tag[space]))
			{
				space++;
			}
			string name = tag.Substring(0, space);
			// A namespace prefix is dropped, so "x:Interchange" counts as Interchange.
			int colon = name.IndexOf(':');
			OnStart(colon < 0 ? name : name.Substring(colon + 1), Attribute(tag, "type"), Attribute(tag, "Delimiters"));
			if (empty)
			{
				OnEnd();
			}
		}

		private static string Attribute(string tag, string name)
		{
			int at = 0;
			// The search starts at 0 and stops on a hit at position 0, so the element name itself
			// is never taken as an attribute.
			while ((at = tag.IndexOf(name, at, StringComparison.Ordinal)) > 0)
			{
				int next = at + name.Length;
				while (next < tag.Length && char.IsWhiteSpace(tag[next]))
				{
					next++;
				}
				// A hit must follow white space and be followed by '=', so a longer name that
				// merely contains the one sought is skipped.
				if (char.IsWhiteSpace(tag[at - 1]) && next < tag.Length && tag[next] == '=')
				{
					next++;
					while (next < tag.Length && char.IsWhiteSpace(tag[next]))
					{
						next++;
					}
					if (next < tag.Length && (tag[next] == '"' || tag[next] == '\''))
					{
						// The value ends at the next quote of the same kind; if none is found, the
						// search goes on after this hit.
						int end = tag.IndexOf(tag[next], next + 1);
						if (end > next)
						{
							return Decode(tag.Substring(next + 1, end - next - 1));
						}
					}
				}
				at = next;
			}
			return null;
		}

		private static string Decode(string value)
		{
			if (value.IndexOf('&') < 0)
			{
				return value;
			}
			StringBuilder decoded = new StringBuilder(value.Length);
			for (int index = 0; index < value.Length; index++)
			{
				// An '&' with no ';' after it is copied as it is.
				int end = value[index] == '&' ? value.IndexOf(';', index) : -1;
				if (end < 0)
				{
					decoded.Append(value[index]);
					continue;
				}
				string entity = value.Substring(index + 1, end - index - 1);
				switch (entity)
				{
					case "amp": decoded.Append('&'); break;
					case "lt": decoded.Append('<'); break;
					case "gt": decoded.Append('>'); break;
					case "quot": decoded.Append('"'); break;
					case "apos": decoded.Append('\''); break;
					default:
						int code;
						// Decimal and hex character references become that character, so "&#65;"
						// and "&#x41;" both give 'A'; any other entity is copied unchanged.
						if (entity.StartsWith("#x", StringComparison.OrdinalIgnoreCase) ? int.TryParse(entity.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out code) : entity.StartsWith("#", StringComparison.Ordinal) && int.TryParse(entity.Substring(1), out code))
						{
							decoded.Append((char)code);
						}
						else
						{
							decoded.Append(value, index, end - index + 1);
						}
						break;
				}
				// Moves to the ';', and the loop then steps past it.
				index = end;
			}
			return decoded.ToString();
		}

		/// <summary>The name of the element that holds the segments and loops of a transaction in JSON.</summary>
		protected virtual string SegmentListName()
		{
			// Null here, so the tests in OnStart that compare against it never match for XML.
			return null;
		}

		/// <summary>
		/// A node starts (an XML element, or a JSON member or array item). What it is follows from
		/// where it stands: Interchange, FunctionalGroup(s), TransactionSet(s) and Meta give the
		/// envelopes, other nodes in a transaction or loop are segments, their children fields, a
		/// field's children components (Code holding the value when qualifiers are expanded).
		/// </summary>
		protected void OnStart(string name, string type, string delimiters)
		{
			Frame parent = frames.Count == 0 ? null : frames[frames.Count - 1];
			Frame frame = new Frame();
			frame.Name = name;
			// With no open frame the parent kind is Root.
			int parentKind = parent == null ? Root : parent.Kind;
			switch (parentKind)
			{
				case Root:
					// Unknown elements above the interchange stay Root, so wrappers around
					// Interchange are allowed.
					frame.Kind = name == "Interchange" ? Interchange : Root;
					break;
				case Interchange:
				case Group:
					if (name == "Meta")
					{
						frame.Kind = Meta;
					}
					else if (parentKind == Interchange && (name == "FunctionalGroup" || name == "FunctionalGroups"))
					{
						frame.Kind = Group;
					}
					else if (name == "TransactionSet" && type == null)
					{
						// A TransactionSet without a type attribute is the wrapper, and the
						// element inside it becomes the transaction whatever its name (case
						// TsWrapper).
						frame.Kind = TsWrapper;
					}
					else if (name == "TransactionSets" || type == "TransactionSet")
					{
						frame.Kind = Ts;
					}
					else if (name == "Delimiters" && parentKind == Interchange)
					{
						frame.Kind = Delimiters;
					}
					else
					{
						frame.Kind = Seg;
					}
					break;
				case TsWrapper:
					frame.Kind = Ts;
					break;
				case Ts:
				case Loop:
					if (name == "Meta" && parentKind == Ts)
					{
						frame.Kind = Meta;
					}
					else if (type == "Loop" || name == SegmentListName())
					{
						frame.Kind = Loop;
					}
					else if (type == null && (name == "type" || name == "name") && SegmentListName() != null)
					{
						// When SegmentListName is set, "type" and "name" members of a transaction
						// or loop carry no segment and are skipped.
						frame.Kind = Skip;
					}
					else
					{
						frame.Kind = Seg;
					}
					break;
				case Meta:
				case Seg:
					frame.Kind = Field;
					break;
				case Field:
				case Comp:
					// Under a field, Code carries the value and Value the code text, which is
					// skipped. Other children are components, and children of a component are
					// sub-components.
					frame.Kind = name == "Code" ? Code : name == "Value" ? Skip : parentKind == Field ? Comp : Sub;
					break;
				default:
					// Children of sub-component, Code, Skip and Delimiters frames are all skipped.
					frame.Kind = Skip;
					break;
			}
			// Code and Skip children do not count, so an expanded field still takes its value from
			// text.
			if (parent != null && frame.Kind != Code && frame.Kind != Skip)
			{
				parent.HasChildren = true;
			}
			switch (frame.Kind)
			{
				case Interchange:
					if (delimiters != null)
					{
						// Delimiters given as an attribute take effect before the Meta element is
						// read.
						ApplyDelimiters(delimiters);
					}
					// A new interchange clears its header, counters and trailer flag; Group and Ts
					// do the same at their own level.
					interchangeHeader = null;
					groups = 0;
					transactionsInInterchange = 0;
					interchangeTrailer = false;
					break;
				case Group:
					groupHeader = null;
					transactionsInGroup = 0;
					groupTrailer = false;
					break;
				case Ts:
					transactionHeader = null;
					transactionSegments = 0;
					transactionTrailer = false;
					break;
				case Meta:
					frame.Segment = new EdiSegment();
					// A Meta element takes its header id from FirstName, SecondName or ThirdName,
					// depending on whether it sits in an interchange, a group or a transaction.
					frame.Segment.SetSegmentId(parentKind == Interchange ? FirstName() : parentKind == Group ? SecondName() : ThirdName());
					break;
				case Seg:
					frame.Segment = new EdiSegment();
					frame.Segment.SetSegmentId(name);
					break;
				case Field:
					// A field with the same name as the field just before it in the segment
					// becomes a repeat of that element rather than a new one.
					if (parent.LastElement != null && parent.LastName == name)
					{
						frame.Element = parent.LastElement;
						frame.Element.AddRepeat();
						frame.Added = true;
					}
					else
					{
						frame.Element = new DataElement();
						frame.Element.G(name);
					}
					break;
				case Comp:
					frame.Component = new ElementCollection();
					parent.Element.J(frame.Component);
					break;
				case Sub:
					frame.Component = new ElementCollection();
					parent.Component.G(frame.Component);
					break;
			}
			frames.Add(frame);
		}

		protected void OnText(string value)
		{
			if (frames.Count > 0)
			{
				Frame frame = frames[frames.Count - 1];
				// Text is kept only for kinds from Field upward other than Skip; text between
				// container elements is dropped.
				if (frame.Kind >= Field && frame.Kind != Skip)
				{
					frame.Text.Append(value);
				}
			}
		}

		private string Value(Frame frame)
		{
			// Unless J(true) was called, the value is trimmed.
			return preserveWhitespace ? frame.Text.ToString() : frame.Text.ToString().Trim();
		}

		protected void OnEnd()
		{
			if (frames.Count == 0)
			{
				return;
			}
			Frame frame = frames[frames.Count - 1];
			frames.RemoveAt(frames.Count - 1);
			Frame parent = frames.Count == 0 ? null : frames[frames.Count - 1];
			switch (frame.Kind)
			{
				case Code:
					// The Code child's value replaces any text the field collected, such as white
					// space before it.
					parent.Text.Length = 0;
					parent.Text.Append(Value(frame));
					break;
				case Delimiters:
					ApplyDelimiters(Value(frame));
					break;
				case Sub:
					frame.Component.i(Value(frame));
					break;
				case Comp:
					if (!frame.HasChildren)
					{
						frame.Component.i(Value(frame));
					}
					break;
				case Field:
					if (frame.HasChildren)
					{
						// A composite field's value is rebuilt by joining its components with a
						// character from the child grammar's delimiter set.
						StringBuilder joined = new StringBuilder();
						for (int index = 0; index < frame.Element.z(); index++)
						{
							if (index > 0)
							{
								joined.Append(child.GetBuffer().B());
							}
							joined.Append(frame.Element.v(index).B());
						}
						frame.Element.W(joined.ToString());
					}
					else
					{
						frame.Element.W(Value(frame));
					}
					frame.Element.H(0);
					if (!frame.Added)
					{
						parent.Segment.AddElement(frame.Element);
					}
					// Remembered so the next field with the same name becomes a repeat.
					parent.LastName = frame.Name;
					parent.LastElement = frame.Element;
					break;
				case Meta:
				case Seg:
					Complete(frame.Kind, frame.Segment);
					break;
				case Ts:
					// When the document has no trailer, one is made from the header. Its count is
					// the body segments plus 2 for header and trailer, so 3 body segments give 5.
					if (!transactionTrailer && transactionHeader != null)
					{
						EdiSegment trailer = new EdiSegment();
						base.WriteRecordField(null, transactionHeader, trailer, transactionSegments + 2);
						ready.Enqueue(trailer);
					}
					transactionHeader = null;
					break;
				case Group:
					if (!groupTrailer && groupHeader != null)
					{
						EdiSegment trailer = new EdiSegment();
						base.WriteNameField(groupHeader, trailer, transactionsInGroup);
						ready.Enqueue(trailer);
					}
					groupHeader = null;
					break;
				case Interchange:
					if (!interchangeTrailer && interchangeHeader != null)
					{
						EdiSegment trailer = new EdiSegment();
						// The count is the number of groups, or the number of transactions when no
						// group was read: 2 groups give 2, and no groups with 3 transactions give
						// 3.
						base.WriteValueField(interchangeHeader, trailer, groups == 0 ? transactionsInInterchange : groups);
						ready.Enqueue(trailer);
					}
					interchangeHeader = null;
					break;
			}
		}

		private void Complete(int kind, EdiSegment segment)
		{
			string id = segment.GetSegmentId();
			// Only Meta segments are matched against the header ids; trailers are recognised by id
			// wherever they appear.
			if (kind == Meta && id == FirstName())
			{
				interchangeHeader = segment;
			}
			else if (kind == Meta && id == SecondName())
			{
				groupHeader = segment;
				groups++;
			}
			else if (kind == Meta && id == ThirdName())
			{
				transactionHeader = segment;
				transactionsInGroup++;
				transactionsInInterchange++;
			}
			else if (id == FourthName())
			{
				transactionTrailer = true;
			}
			else if (id == FifthName())
			{
				groupTrailer = true;
			}
			else if (id == SixthName())
			{
				interchangeTrailer = true;
			}
			else if (transactionHeader != null)
			{
				transactionSegments++;
			}
			// Every completed segment, headers and trailers included, is queued in document order.
			ready.Enqueue(segment);
		}

		/// <summary>Delimiters read from the document: kept for the EDI side and applied to this grammar.</summary>
		private void ApplyDelimiters(string value)
		{
			readDelimiters = value;
			delimitersRead = true;
			// Shorter text is still recorded for q() and i() but changes no delimiters.
			if (value.Length >= 6)
			{
				DelimiterSet delimiters = new DelimiterSet();
				delimiters.UM(child.GetBuffer());
				// Position 2 is skipped, and a space at any position maps back to character 0.
				delimiters.SetComponent(value[0] == ' ' ? '\0' : value[0]);
				delimiters.SetElement(value[1] == ' ' ? '\0' : value[1]);
				delimiters.SetRelease(value[3] == ' ' ? '\0' : value[3]);
				delimiters.SetRepetition(value[4] == ' ' ? '\0' : value[4]);
				delimiters.SetSegment(value[5] == ' ' ? '\0' : value[5]);
				// SetBuffer passes the same set on to the child.
				SetBuffer(delimiters);
			}
		}
	}
}
