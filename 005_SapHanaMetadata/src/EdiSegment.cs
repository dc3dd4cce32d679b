/*
 * Holds one parsed segment: its id, an optional SegmentDefinition, the segment's start and end
 * offsets, and an ordered list of DataElement objects. During parsing, elements arrive through
 * AddElement, AppendComponent and AppendSubComponent. The setters instead create them on demand
 * through GetOrCreateElement, which pads any gap with filler elements. WriteSegment turns the id,
 * the elements and the terminator back into text using a DelimiterSet. The Validate methods walk
 * the elements against a definition and send each problem to ErrorReporter.l with a code, a
 * message, the segment position, its id and 1-based element offsets. SetDefinition discards all
 * elements, while BindDefinition keeps them, so choose between the two with care.
 */
using System;
using System.Text;

namespace SapHana.Metadata
{
	internal sealed class EdiSegment : SegmentBase
	{
		/// <summary>
		/// Passed as the position argument of every ErrorReporter.l call this segment makes.
		/// </summary>
		private int position;

		private string segmentId;

		private SegmentDefinition definition;

		private string trailer;

		private ArchiveException error;

		/// <summary>
		/// Stays false until SetProcessed is called; ValidateField runs its datatype checks only
		/// when this is true.
		/// </summary>
		private bool processed;

		/// <summary>
		/// Returned by GetStartOffset and GetEndOffset for index 0, and whenever the segment has no
		/// elements.
		/// </summary>
		private int startOffset;

		private int endOffset;

		/// <summary>
		/// Holds DataElement objects, cast on every read; GetOrCreateElement may fill gaps so that
		/// a requested index exists.
		/// </summary>
		private ObjectList elements = new ObjectList();

		/// <summary>
		/// segmentId and trailer start as null and processed starts as false.
		/// </summary>
		public EdiSegment()
		{
			definition = null;
			position = 0;
			startOffset = 0;
			endOffset = 0;
			error = null;
		}

		public EdiSegment(int start, int end)
			: this()
		{
			startOffset = start;
			endOffset = end;
		}

		/// <summary>
		/// Resets the segment for a new definition: position goes to 0, the id comes from
		/// definition.rd() (or null without a definition), and elements, trailer and error are
		/// cleared.
		/// </summary>
		public void SetDefinition(SegmentDefinition value)
		{
			definition = value;
			position = 0;
			if (definition != null)
			{
				segmentId = definition.rd();
			}
			else
			{
				segmentId = null;
			}
			elements.Clear();
			trailer = null;
			error = null;
		}

		public int GetPosition()
		{
			return position;
		}

		public void SetPosition(int value)
		{
			position = value;
		}

		public SegmentDefinition GetDefinition()
		{
			return definition;
		}

		/// <summary>
		/// Keeps the existing elements and passes definition.L(i) to each one, up to the smaller of
		/// the element count and definition.Ng(). For example, with 5 elements and Ng() of 3,
		/// elements 0 to 2 are updated and elements 3 and 4 keep what they had.
		/// </summary>
		public void BindDefinition(SegmentDefinition value)
		{
			definition = value;
			if (definition != null && GetElementCount() > 0)
			{
				for (int i = 0; i < GetElementCount(); i++)
				{
					if (i >= definition.Ng())
					{
						break;
					}
					GetElement(i).K(definition.L(i));
				}
			}
		}

		/// <summary>
		/// Returns "" when there is no definition, when definition.n() is null, or when its J() is
		/// anything other than 2.
		/// </summary>
		public string GetRawValue()
		{
			if (definition == null)
			{
				return "";
			}
			NodeDefinition nodeDefinition = definition.n();
			if (nodeDefinition != null && nodeDefinition.J() == 2)
			{
				return nodeDefinition.u();
			}
			return "";
		}

		/// <summary>
		/// Falls back to the segment id when no definition is set; exception messages and ToString
		/// use this name.
		/// </summary>
		public string GetDisplayName()
		{
			if (definition != null)
			{
				return definition.u();
			}
			return GetSegmentId();
		}

		public string GetSegmentId()
		{
			return segmentId;
		}

		public void SetSegmentId(string value)
		{
			segmentId = value;
		}

		public string GetTrailer()
		{
			return trailer;
		}

		public void SetTrailer(string value)
		{
			trailer = value;
		}

		public ArchiveException GetError()
		{
			return error;
		}

		public void SetError(ArchiveException value)
		{
			error = value;
		}

		public bool IsProcessed()
		{
			return processed;
		}

		public void SetProcessed(bool value)
		{
			processed = value;
		}

		/// <summary>
		/// Matches name against both W() and X() of each element through EdiUtil.B. The first match
		/// wins, and null is returned when nothing matches.
		/// </summary>
		public DataElement FindElementByName(string name)
		{
			for (int i = 0; i < elements.Count; i++)
			{
				DataElement element = (DataElement)elements[i];
				if (EdiUtil.B(name, element.W()) || EdiUtil.B(name, element.X()))
				{
					return element;
				}
			}
			return null;
		}

		public DataElement GetElement(int index)
		{
			return (DataElement)elements[index];
		}

		public int GetElementCount()
		{
			return elements.Count;
		}

		/// <summary>
		/// Scans backward and returns how many elements remain once trailing ones are dropped. An
		/// element is dropped when it is null, or when hh() is true and m() is 0. For example, with
		/// 4 elements where elements 2 and 3 have hh() true and m() of 0, the result is 2.
		/// WriteSegment uses this count when empty elements are excluded.
		/// </summary>
		public int GetLastElementIndex()
		{
			int count = GetElementCount();
			for (; count > 0; count--)
			{
				DataElement element = GetElement(count - 1);
				if (element != null && (!element.hh() || element.m() > 0))
				{
					break;
				}
			}
			return count;
		}

		public DataElement GetLastElement()
		{
			if (elements.Count > 0)
			{
				return (DataElement)elements[elements.Count - 1];
			}
			return null;
		}

		/// <summary>
		/// An index out of range yields false rather than an exception.
		/// </summary>
		public bool HasDataAt(int index)
		{
			if (index < 0 || index >= GetElementCount())
			{
				return false;
			}
			return !EdiUtil.i(GetElement(index).G());
		}

		public string GetElementValue(int index)
		{
			if (index < 0 || index >= GetElementCount())
			{
				throw EdiUtil.e(GetDisplayName(), index);
			}
			return GetElement(index).G();
		}

		/// <summary>
		/// The number is turned into text by string concatenation, so 42 is stored as "42".
		/// </summary>
		public void SetElementNumber(int index, int value)
		{
			SetElementValue(index, "" + value);
		}

		/// <summary>
		/// GetOrCreateElement lets an index past the current count work by padding the list. The
		/// value is written when element.e() is false. When e() is true, it is written only if
		/// StringUtil2.fL(value) and element.hh() both hold; otherwise the EdiUtil.H exception is
		/// thrown.
		/// </summary>
		public void SetElementValue(int index, string value)
		{
			DataElement element = GetOrCreateElement(index);
			if (element == null)
			{
				throw EdiUtil.e(GetDisplayName(), index);
			}
			if (!element.e())
			{
				element.W(value);
			}
			else if (StringUtil2.fL(value) && element.hh())
			{
				element.W(value);
			}
			else
			{
				throw EdiUtil.H(GetDisplayName(), index);
			}
		}

		/// <summary>
		/// Throws when the element has a non-null C() and e() is false; in every other case the
		/// value goes to element.t.
		/// </summary>
		public void SetComponentValue(int index, int componentIndex, string value)
		{
			DataElement element = GetOrCreateElement(index);
			if (element != null)
			{
				if (element.C() != null && !element.e())
				{
					throw EdiUtil.A(GetDisplayName(), index);
				}
				element.t(componentIndex, value);
				return;
			}
			throw EdiUtil.e(GetDisplayName(), index);
		}

		/// <summary>
		/// Uses the same guard as SetComponentValue, but addresses the value with both a component
		/// index and a sub index.
		/// </summary>
		public void SetComponentByIndex(int index, int componentIndex, int subIndex, string value)
		{
			DataElement element = GetOrCreateElement(index);
			if (element != null)
			{
				if (element.C() != null && !element.e())
				{
					throw EdiUtil.A(GetDisplayName(), index);
				}
				element.e(componentIndex, subIndex, value);
				return;
			}
			throw EdiUtil.e(GetDisplayName(), index);
		}

		/// <summary>
		/// The index is 1-based: 0 gives the segment start, and n gives the ha() of element n-1. An
		/// index past the end gives the last element's value. For example, with 3 elements, index 2
		/// reads elements[1].ha() and index 7 reads elements[2].ha().
		/// </summary>
		public int GetStartOffset(int index)
		{
			if (index == 0 || elements.Count == 0)
			{
				return startOffset;
			}
			index--;
			if (elements.Count <= index)
			{
				return ((DataElement)elements[elements.Count - 1]).ha();
			}
			return ((DataElement)elements[index]).ha();
		}

		/// <summary>
		/// Past the end, the result is the last element's hl() plus the length of its G() text.
		/// </summary>
		public int GetEndOffset(int index)
		{
			if (index == 0 || elements.Count == 0)
			{
				return endOffset;
			}
			index--;
			if (elements.Count <= index)
			{
				return ((DataElement)elements[elements.Count - 1]).hl() + GetLastElement().G().Length;
			}
			return ((DataElement)elements[index]).hl();
		}

		public ElementDefinition GetElementDefinition(int index)
		{
			if (definition == null)
			{
				return null;
			}
			return definition.L(index);
		}

		/// <summary>
		/// An element whose W() fails EdiUtil.i is named from EdiUtil.W with the segment id and a
		/// 1-based position taken before the add. The third element added therefore receives
		/// position 3.
		/// </summary>
		public void AddElement(DataElement element)
		{
			if (EdiUtil.i(element.W()))
			{
				element.G(EdiUtil.W(GetSegmentId(), GetElementCount() + 1));
			}
			elements.Add(element);
		}

		/// <summary>
		/// Does nothing when there are no elements, and only ever touches the last element. The
		/// component is dropped only when all three hold: the last element has hh() true and z() of
		/// 0, skipEmpty is true, and StringUtil2.fL accepts the component's B() text.
		/// </summary>
		public void AppendComponent(ComponentData component, bool skipEmpty)
		{
			if (elements.Count <= 0)
			{
				return;
			}
			DataElement element = (DataElement)elements[elements.Count - 1];
			if (!(element.hh() && element.z() == 0) || !skipEmpty || !StringUtil2.fL(component.B()))
			{
				element.J(component);
			}
		}

		/// <summary>
		/// Attaches to the last component of the last element's collection; does nothing when that
		/// collection is null or empty.
		/// </summary>
		public void AppendSubComponent(ComponentData component)
		{
			if (elements.Count > 0)
			{
				ElementCollection collection = ((DataElement)elements[elements.Count - 1]).i();
				if (collection != null && collection.F() > 0)
				{
					collection.P(collection.F() - 1).G(component);
				}
			}
		}

		public void ResetLastElement()
		{
			if (elements.Count > 0)
			{
				((DataElement)elements[elements.Count - 1]).hW();
			}
		}

		/// <summary>
		/// Serializes the last element into a new builder and stores the result back through
		/// W(string).
		/// </summary>
		public void RenderLastElement(DelimiterSet delimiters)
		{
			if (elements.Count > 0)
			{
				DataElement element = (DataElement)elements[elements.Count - 1];
				StringBuilder stringBuilder = new StringBuilder();
				element.G(delimiters, true, stringBuilder);
				element.W(stringBuilder.ToString());
			}
		}

		/// <summary>
		/// Works like RenderLastElement, but on the last component of the last element.
		/// </summary>
		public void RenderLastComponent(DelimiterSet delimiters)
		{
			if (elements.Count <= 0)
			{
				return;
			}
			ElementCollection collection = ((DataElement)elements[elements.Count - 1]).i();
			if (collection != null && collection.F() > 0)
			{
				ComponentData component = collection.P(collection.F() - 1);
				StringBuilder stringBuilder = new StringBuilder();
				component.i(delimiters, true, stringBuilder);
				component.i(stringBuilder.ToString());
			}
		}

		/// <summary>
		/// Calls H(0) on every element; SelectXPath runs this on the segment of each node it
		/// selects.
		/// </summary>
		public void ResetElementFlags()
		{
			for (int i = 0; i < GetElementCount(); i++)
			{
				GetElement(i).H(0);
			}
		}

		public void EnsureElement(int index)
		{
			if (GetOrCreateElement(index) == null)
			{
				throw EdiUtil.e(GetDisplayName(), index);
			}
		}

		/// <summary>
		/// Checks only the first element whose O() matches, and returns the inverse of its hV();
		/// returns false when nothing matches.
		/// </summary>
		public override bool IsElementPresent(string name)
		{
			for (int i = 0; i < elements.Count; i++)
			{
				DataElement element = (DataElement)elements[i];
				if (EdiUtil.B(name, element.O()))
				{
					return !element.hV();
				}
			}
			return false;
		}

		public override string ToString()
		{
			return GetDisplayName();
		}

		/// <summary>
		/// Writes the id, then each element from startIndex on, then the terminator. The first
		/// written element is preceded by delimiters.v(), and the others by delimiters.W(). A zero
		/// character appends nothing. A null element still gets its separator. When startIndex is
		/// at or past the count, only the id and the terminator are written.
		/// </summary>
		public void WriteSegment(DelimiterSet delimiters, int startIndex, bool includeEmpty, StringBuilder output)
		{
			output.Append(GetSegmentId());
			int count;
			if (includeEmpty)
			{
				count = GetElementCount();
			}
			else
			{
				count = GetLastElementIndex();
			}
			for (int i = startIndex; i < count; i++)
			{
				if (i == startIndex && delimiters.v() != 0)
				{
					output.Append(delimiters.v());
				}
				else if (delimiters.W() != 0)
				{
					output.Append(delimiters.W());
				}
				DataElement element = GetElement(i);
				if (element == null)
				{
					continue;
				}
				// The repeat count is J() when includeEmpty is set and m() otherwise. For example,
				// an m() of 3 selects each value through H(j) and writes three values separated by
				// delimiters.q().
				int repeats = (includeEmpty ? element.J() : element.m());
				if (repeats > 0)
				{
					for (int j = 0; j < repeats; j++)
					{
						element.H(j);
						element.G(delimiters, includeEmpty, output);
						if (j < repeats - 1)
						{
							output.Append(delimiters.q());
						}
					}
				}
				else
				{
					element.G(delimiters, includeEmpty, output);
				}
			}
			char terminator = delimiters.J();
			if (terminator != 0)
			{
				output.Append(terminator);
			}
		}

		/// <summary>
		/// Does nothing without a definition or a reporter. Each element checks itself through F
		/// with its 1-based index. The trailing-delimiter report (code 14) applies only to the last
		/// element. Afterwards, only the first definition slot with no element behind it is checked
		/// for IsRequired. For example, with Ng() of 5 and 3 elements, only L(3) is checked and the
		/// report names element 4.
		/// </summary>
		public void ValidateSegment(ErrorReporter reporter, bool allowTrailingSeparator)
		{
			if (definition == null || reporter == null)
			{
				return;
			}
			int count = GetElementCount();
			for (int i = 0; i < count; i++)
			{
				DataElement element = GetElement(i);
				element.F(this, i + 1, reporter);
				if (!allowTrailingSeparator && i + 1 == count && element.hV() && element.hh())
				{
					string text = "Segment has trailing delimiter.";
					reporter.l(14, text, GetPosition(), GetSegmentId(), "000", "8", "6", count, GetStartOffset(count), GetEndOffset(count));
				}
			}
			if (definition.Ng() > GetElementCount())
			{
				ElementDefinition elementDefinition = definition.L(GetElementCount());
				if (elementDefinition.IsRequired())
				{
					string text2 = "Data Element " + elementDefinition.GetName() + " is required, but it's missing.";
					reporter.l(10, text2, GetPosition(), GetSegmentId(), "000", "8", "1", GetElementCount() + 1, GetStartOffset(GetElementCount() + 1), GetEndOffset(GetElementCount() + 1));
				}
			}
		}

		/// <summary>
		/// Checks against the definition passed in, not the stored one. When Ng() exceeds the
		/// element count, only the first missing element can be reported. When there are more
		/// elements than Ng(), each extra element is reported with code "13". For example, with
		/// Ng() of 2 and 4 elements, elements 3 and 4 are reported.
		/// </summary>
		public void ValidateAgainstDefinition(SegmentDefinition segmentDefinition, ErrorReporter reporter)
		{
			if (segmentDefinition == null || reporter == null)
			{
				return;
			}
			for (int i = 0; i < GetElementCount(); i++)
			{
				GetElement(i).C(segmentDefinition.L(i), i + 1, this, reporter);
			}
			if (segmentDefinition.Ng() > GetElementCount())
			{
				ElementDefinition elementDefinition = segmentDefinition.L(GetElementCount());
				if (elementDefinition.IsRequired())
				{
					string text = "Data Element " + elementDefinition.GetName() + " is required, but it's missing.";
					reporter.l(10, text, GetPosition(), GetSegmentId(), "000", "8", "1", GetElementCount() + 1, GetStartOffset(GetElementCount() + 1), GetEndOffset(GetElementCount() + 1));
				}
			}
			else
			{
				// Inside this branch Ng() is never more than the count, so this returns only when
				// the two are equal.
				if (segmentDefinition.Ng() >= GetElementCount())
				{
					return;
				}
				for (int j = segmentDefinition.Ng(); j < GetElementCount(); j++)
				{
					DataElement element = GetElement(j);
					string text = "Element " + element.W() + " is not defined in the schema, but is present.";
					reporter.l(14, text, GetPosition(), GetSegmentId(), "000", "8", "13", j + 1, GetStartOffset(j + 1), GetEndOffset(j + 1));
				}
			}
		}

		/// <summary>
		/// Passes the whole-segment offsets to definition.U, then lets each element check itself
		/// through v with its 1-based index.
		/// </summary>
		public void ValidateSegmentStructure(ErrorReporter reporter)
		{
			if (definition != null && reporter != null)
			{
				definition.U(this, GetPosition(), GetSegmentId(), 0, startOffset, endOffset, reporter);
				for (int i = 0; i < GetElementCount(); i++)
				{
					GetElement(i).v(GetPosition(), GetSegmentId(), i + 1, reporter);
				}
			}
		}

		/// <summary>
		/// Recursive. Returns at once when any input is null or compositeDefinition.G() is false.
		/// When J() is true, an empty collection or a first component whose e() is true skips every
		/// check. A nested composite is validated with i + 1 as its element index. A component with
		/// no definition is reported with code "13". After the loop, only the first missing
		/// component is tested for IsRequired.
		/// </summary>
		public static void ValidateComposite(EdiSegment segment, ErrorReporter reporter, ComponentDefinition compositeDefinition, int elementIndex, ElementCollection components)
		{
			if (compositeDefinition == null || reporter == null || components == null || !compositeDefinition.G())
			{
				return;
			}
			ComponentData component = null;
			if (compositeDefinition.J())
			{
				if (components.F() <= 0)
				{
					return;
				}
				component = components.P(0);
				if (component.e())
				{
					return;
				}
			}
			for (int i = 0; i < components.F(); i++)
			{
				component = components.P(i);
				ElementDefinition elementDefinition = compositeDefinition.u(i);
				if (elementDefinition != null)
				{
					if (elementDefinition.HasComponents())
					{
						ValidateComposite(segment, reporter, (ComponentDefinition)elementDefinition, i + 1, (ElementCollection)component);
						continue;
					}
					ValidateField(segment, reporter, (FieldDefinition)elementDefinition, component.B(), elementIndex, i + 1);
				}
				else
				{
					// The message shows the 0-based i, while the location fields use elementIndex.
					string text = "Component at " + i + " is not required, but is present.";
					reporter.l(0, text, segment.GetPosition(), segment.GetSegmentId(), "000", "8", "13", elementIndex, segment.GetStartOffset(elementIndex), segment.GetEndOffset(elementIndex));
				}
			}
			if (compositeDefinition.i() > components.F())
			{
				ElementDefinition missing = compositeDefinition.u(components.F());
				if (missing.IsRequired())
				{
					string text2 = "Component " + missing.GetName() + " is required, but it's missing.";
					reporter.l(13, text2, segment.GetPosition(), segment.GetSegmentId(), "000", "8", "1", elementIndex, segment.GetStartOffset(elementIndex), segment.GetEndOffset(elementIndex));
				}
			}
		}

		/// <summary>
		/// Runs up to three checks: length, enumeration through field.s, and a datatype check. The
		/// datatype check runs only for a processed segment with a non-empty value and a field.u()
		/// above 3.
		/// </summary>
		public static void ValidateField(EdiSegment segment, ErrorReporter reporter, FieldDefinition field, string value, int elementIndex, int componentIndex)
		{
			if (reporter == null || field == null)
			{
				return;
			}
			if (!IsLengthValid(value, field.G(), field.rS(), field.J()))
			{
				string text = "Value for field " + field.i() + " has length (" + ((value != null) ? value.Length : 0) + ") outside of range [" + field.G() + "," + field.rS() + "].";
				// Error code "4" means too short and "5" too long; a null value counts as too
				// short when the field is required.
				reporter.l(11, text, segment.GetPosition(), segment.GetSegmentId(), "000", "8", (value != null && value.Length >= field.G()) ? "5" : "4", elementIndex, segment.GetStartOffset(elementIndex), segment.GetEndOffset(elementIndex));
			}
			if (!field.s(value))
			{
				string text2 = "Value for field " + field.i() + " has value (" + value + ") not included in enumeration.";
				reporter.l(12, text2, segment.GetPosition(), segment.GetSegmentId(), "000", "8", "7", elementIndex, segment.GetStartOffset(elementIndex), segment.GetEndOffset(elementIndex));
			}
			if (!segment.IsProcessed() || value == null || value.Length <= 0 || field.u() <= 3)
			{
				return;
			}
			switch (field.u())
			{
				case 4:
				case 7:
					{
						// A leading '-' is skipped. Without a '.', the text after the sign must
						// pass EdiUtil.m. With a '.', type 4 always fails, and type 7 needs
						// EdiUtil.m to accept both checks built around the point. For example,
						// "-12.50" gives start 1 and point 3.
						int start = ((value[0] == '-') ? 1 : 0);
						int point = value.IndexOf('.');
						if ((point >= 0 || EdiUtil.m(StringUtil2.KQ(value, start))) && (point < 0 || (field.u() != 4 && EdiUtil.m(StringUtil2.pj(value, start, point)) && EdiUtil.m(StringUtil2.KQ(value, point + 1)))))
						{
							break;
						}
						string numericText = "Value for field " + field.i() + " is an invalid  decimal numeric.";
						reporter.l(12, numericText, segment.GetPosition(), segment.GetSegmentId(), "000", "8", "10", elementIndex, segment.GetStartOffset(elementIndex), segment.GetEndOffset(elementIndex));
						break;
					}
				case 5:
					{
						// A length of 6 is checked with "yyMMdd" and a length of 8 with
						// "yyyyMMdd"; any other length is reported with code "8".
						if ((value.Length == 6 || value.Length == 8) && EdiUtil.m(value, (value.Length == 6) ? "yyMMdd" : "yyyyMMdd"))
						{
							break;
						}
						string dateText = "Value for field " + field.i() + " is an invalid date.";
						reporter.l(12, dateText, segment.GetPosition(), segment.GetSegmentId(), "000", "8", "8", elementIndex, segment.GetStartOffset(elementIndex), segment.GetEndOffset(elementIndex));
						break;
					}
				case 6:
					{
						// Only lengths 4, 6, 7 and 8 pass. EdiUtil.m must also accept the whole
						// value, and the numbers EdiUtil.B returns for the first and second pairs
						// of characters must not exceed 23 and 59.
						if ((value.Length != 4 && value.Length != 6 && value.Length != 7 && value.Length != 8) || !EdiUtil.m(value) || EdiUtil.B(StringUtil2.pj(value, 0, 2)) > 23 || EdiUtil.B(StringUtil2.pj(value, 2, 4)) > 59)
						{
							string timeText = "Value for field " + field.i() + " is an invalid time.";
							reporter.l(12, timeText, segment.GetPosition(), segment.GetSegmentId(), "000", "8", "9", elementIndex, segment.GetStartOffset(elementIndex), segment.GetEndOffset(elementIndex));
						}
						break;
					}
			}
		}

		/// <summary>
		/// A null value is valid only when the field is optional, and the same goes for an empty
		/// value. A maxLength of 0 or less means there is no upper bound. For example, with min 2
		/// and max 5, "abc" passes, "abcdef" fails, and a required "" fails because 0 is less than
		/// 2.
		/// </summary>
		private static bool IsLengthValid(string value, int minLength, int maxLength, bool optional)
		{
			if (value == null)
			{
				return optional;
			}
			if (value.Length <= 0 && optional)
			{
				return true;
			}
			if (value.Length < minLength)
			{
				return false;
			}
			if (maxLength > 0 && value.Length > maxLength)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns an existing non-null element unchanged. A null slot inside the list gets a new
		/// element through elements.v. An index past the end first appends fillers, each given its
		/// own definition. For example, with a count of 2 and index 4, fillers go to slots 2 and 3,
		/// and the new element goes to slot 4.
		/// </summary>
		private DataElement GetOrCreateElement(int index)
		{
			int count = elements.Count;
			DataElement element = null;
			if (index < count)
			{
				element = (DataElement)elements[index];
			}
			if (element == null)
			{
				DataElement created = new DataElement();
				ApplyDefinition(index, created);
				if (index < count)
				{
					elements.v(created, index);
				}
				else if (index >= count)
				{
					for (int i = count; i < index; i++)
					{
						DataElement filler = new DataElement();
						ApplyDefinition(i, filler);
						elements.Add(filler);
					}
					elements.Add(created);
				}
				element = (DataElement)elements[index];
			}
			return element;
		}

		/// <summary>
		/// Without a segment definition, the element is left untouched.
		/// </summary>
		private void ApplyDefinition(int index, DataElement element)
		{
			if (definition != null)
			{
				ElementDefinition elementDefinition = definition.L(index);
				element.e(elementDefinition);
			}
		}
	}
}
