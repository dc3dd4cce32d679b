/*
 * Converts EDI segments to JSON text, and JSON text back into start, text and end events, with a
 * hand-run state machine for each direction. On the writing side WriteSegment is called once per
 * segment in document order. The levels stack records which JSON objects and arrays are open and
 * what each holds, so an envelope opening or closing can close exactly the right brackets, and
 * each level's HasItems flag places the commas. On the reading side Read takes characters in
 * chunks of any size, and the containers stack, the token buffer and the string and escape flags
 * carry over between calls. ResetState clears both sides for a new document.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The JSON grammar (standard 6), the JSON form of the XML grammar's layout:
	/// {"Interchange":{"Delimiters":"..","Meta":{..},"FunctionalGroups":[{"Meta":{..},
	/// "TransactionSets":[{"Meta":{..},"Segments":[{"BIG":{"BIG01":"..",..}},..]}]}]}}, a field
	/// being a string, an array of strings for repeats, or an object of components. RootName is the
	/// name of the segment list (loops hold one too). W sets the EDI standard the document stands
	/// for, C the delimiter characters to write, L and H give those read. Loops are written by the
	/// component's JSON writer, this grammar writes the envelopes and segments.
	/// </summary>
	internal class ControlSpec : LoopSpec
	{
		/// <summary>
		/// One open JSON object or array on the writing side. Role names what it holds (root, ix,
		/// groups, group, txs, tx, segs), Closer is the bracket that ends it, and HasItems tells
		/// whether the next item needs a leading comma.
		/// </summary>
		private sealed class Level
		{
			public string Role;
			public char Closer;
			public bool HasItems;
		}

		/// <summary>
		/// One open object or array on the reading side. For an array, Name is the key it was found
		/// under and is given to each of its items. For an object, Key is the last key read, and
		/// ExpectKey tells whether the next string is a key (after '{' and ',') or a value (after
		/// ':').
		/// </summary>
		private sealed class Container
		{
			public bool IsArray;
			public string Name;
			public string Key;
			public bool ExpectKey;
		}

		public string RootName = "Segments";

		private readonly List<Level> levels = new List<Level>();
		private readonly List<Container> containers = new List<Container>();
		private readonly StringBuilder token = new StringBuilder();
		private bool inString;
		private bool escape;
		/// <summary>
		/// -1 outside a backslash-u escape; otherwise the number of hex digits read so far, which
		/// wait at the end of token until the fourth one arrives.
		/// </summary>
		private int unicode = -1;
		/// <summary>
		/// Set when a string opens: true only inside an object that is waiting for a key, so the
		/// string's text becomes that container's Key instead of a value event.
		/// </summary>
		private bool stringIsKey;

		public override int GetLength()
		{
			return 6;
		}

		public override string GetSuffix()
		{
			return "";
		}

		public void W(int standard)
		{
			Si(standard);
		}

		public void C(string value)
		{
			H(value);
		}

		public string L()
		{
			return q();
		}

		public bool H()
		{
			return i();
		}

		public override void ResetState()
		{
			base.ResetState();
			levels.Clear();
			containers.Clear();
			token.Length = 0;
			inString = false;
			escape = false;
			unicode = -1;
		}

		protected override string SegmentListName()
		{
			return RootName;
		}

		/// <summary>Writes one outgoing segment as JSON: an envelope opening or closing, or a segment.</summary>
		public void WriteSegment(EdiSegment segment, bool includeEmpty, bool expand, StringBuilder output, JsonWriter2 jsonWriter)
		{
			switch (TakeMark(segment))
			{
				case Interchange:
					// A new interchange drops whatever an earlier one left open, without writing
					// the closers of those levels.
					levels.Clear();
					Open(output, "root", '{', '}');
					Member(output, "Interchange");
					Open(output, "ix", '{', '}');
					Member(output, "Delimiters");
					Quote(DelimiterText(), output);
					Member(output, "Meta");
					WriteFields(segment, includeEmpty, expand, output);
					break;
				case Group:
					// Closes back to the interchange object, or to the groups array if an earlier
					// group was already written; only in the first case are the FunctionalGroups
					// member and array started.
					CloseTo(output, "groups", "ix");
					if (Top() != null && Top().Role == "ix")
					{
						Member(output, "FunctionalGroups");
						Open(output, "groups", '[', ']');
					}
					Item(output);
					Open(output, "group", '{', '}');
					Member(output, "Meta");
					WriteFields(segment, includeEmpty, expand, output);
					break;
				case Ts:
					// After a previous transaction set, txs is still on top and the new one joins
					// that array with a comma; otherwise the array is opened under the current
					// group, or under the interchange when no group came first.
					CloseTo(output, "group", "ix", "txs");
					if (Top() != null && Top().Role != "txs")
					{
						Member(output, "TransactionSets");
						Open(output, "txs", '[', ']');
					}
					Item(output);
					Open(output, "tx", '{', '}');
					Member(output, "Meta");
					WriteFields(segment, includeEmpty, expand, output);
					// The RootName array stays open, so the segments that follow land in it until
					// the transaction set closes.
					Member(output, RootName);
					Open(output, "segs", '[', ']');
					break;
				// This closes segs and tx but leaves txs open, so a second transaction set in the
				// same group is appended to it; -Group likewise leaves the groups array open.
				case -Ts:
					CloseTo(output, "tx");
					Close(output);
					break;
				case -Group:
					CloseTo(output, "group");
					Close(output);
					break;
				case -Interchange:
					// Closes every remaining level, groups and root included, so the brackets
					// balance even when closings for groups or transaction sets never came.
					while (levels.Count > 0)
					{
						Close(output);
					}
					break;
				default:
					// Inside a transaction set each segment is an item {"ID":{fields}}; anywhere
					// else it is written as a member of the object on top, or bare when no level
					// is open.
					if (Top() != null && Top().Role == "segs")
					{
						Item(output);
						output.Append('{');
						Quote(segment.GetSegmentId(), output);
						output.Append(':');
						WriteFields(segment, includeEmpty, expand, output);
						output.Append('}');
					}
					else
					{
						Member(output, segment.GetSegmentId());
						WriteFields(segment, includeEmpty, expand, output);
					}
					break;
			}
		}

		private Level Top()
		{
			return levels.Count == 0 ? null : levels[levels.Count - 1];
		}

		private void Open(StringBuilder output, string role, char opener, char closer)
		{
			output.Append(opener);
			Level level = new Level();
			level.Role = role;
			level.Closer = closer;
			levels.Add(level);
		}

		private void Close(StringBuilder output)
		{
			output.Append(Top().Closer);
			levels.RemoveAt(levels.Count - 1);
		}

		/// <summary>Closes levels until one of the roles is on top (or none is left).</summary>
		private void CloseTo(StringBuilder output, params string[] roles)
		{
			// With none of the roles on the stack this closes everything; e.g. CloseTo(output,
			// "tx") from inside segs writes ']' and stops at tx.
			while (levels.Count > 0 && System.Array.IndexOf(roles, Top().Role) < 0)
			{
				Close(output);
			}
		}

		/// <summary>
		/// Writes the separating comma for the second and later items of the level on top; with
		/// nothing open it writes nothing.
		/// </summary>
		private void Item(StringBuilder output)
		{
			Level level = Top();
			if (level != null)
			{
				if (level.HasItems)
				{
					output.Append(',');
				}
				level.HasItems = true;
			}
		}

		private void Member(StringBuilder output, string name)
		{
			Item(output);
			Quote(name, output);
			output.Append(':');
		}

		private static void Quote(string value, StringBuilder output)
		{
			output.Append('"');
			foreach (char c in value ?? "")
			{
				switch (c)
				{
					case '"': output.Append("\\\""); break;
					case '\\': output.Append("\\\\"); break;
					case '\n': output.Append("\\n"); break;
					case '\r': output.Append("\\r"); break;
					case '\t': output.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							output.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							output.Append(c);
						}
						break;
				}
			}
			output.Append('"');
		}

		private void WriteFields(EdiSegment segment, bool includeEmpty, bool expand, StringBuilder output)
		{
			output.Append('{');
			// With includeEmpty every element is written; otherwise GetLastElementIndex sets how
			// many are written.
			int count = includeEmpty ? segment.GetElementCount() : segment.GetLastElementIndex();
			for (int index = 0; index < count; index++)
			{
				DataElement element = segment.GetElement(index);
				if (index > 0)
				{
					output.Append(',');
				}
				Quote(ElementName(segment, element, index), output);
				output.Append(':');
				// When J() is 0 the field is written once, without brackets; otherwise RepeatCount
				// decides, and any positive count, even 1, gives a JSON array of that many values.
				int repeats = element.J() == 0 ? 0 : RepeatCount(element, includeEmpty);
				if (repeats > 0)
				{
					output.Append('[');
				}
				for (int repeat = 0; repeat < System.Math.Max(1, repeats); repeat++)
				{
					// H is called with each repeat index before that value is written, and with 0
					// after the loop.
					element.H(repeat);
					if (repeat > 0)
					{
						output.Append(',');
					}
					WriteElement(element, expand, output);
				}
				if (repeats > 0)
				{
					output.Append(']');
				}
				element.H(0);
			}
			output.Append('}');
		}

		private void WriteElement(DataElement element, bool expand, StringBuilder output)
		{
			ElementDefinition definition = element.C();
			if (element.z() == 0)
			{
				WriteValue(element.G(), definition, expand, output);
				return;
			}
			output.Append('{');
			string name = EdiUtil.H(element.W());
			for (int index = 0; index < element.z(); index++)
			{
				ElementDefinition part = definition == null ? null : definition.GetComponent(index);
				ComponentData component = element.v(index);
				if (index > 0)
				{
					output.Append(',');
				}
				// A component takes its definition's name when that exists and is not empty;
				// otherwise EdiUtil.W makes a name from the element name and the 1-based component
				// position.
				Quote(part != null && !EdiUtil.i(part.GetName()) ? part.GetName() : EdiUtil.W(name, index + 1), output);
				output.Append(':');
				if (component.GetCount() == 0)
				{
					WriteValue(component.B(), part, expand, output);
					continue;
				}
				// A component with sub-values is written as an array of plain strings, without
				// code expansion.
				output.Append('[');
				for (int sub = 0; sub < component.GetCount(); sub++)
				{
					if (sub > 0)
					{
						output.Append(',');
					}
					Quote(component.y(sub), output);
				}
				output.Append(']');
			}
			output.Append('}');
		}

		private static void WriteValue(string value, ElementDefinition definition, bool expand, StringBuilder output)
		{
			// Only fields whose definition has qualifiers expand, into
			// {"Code":value,"Value":QualifierText}; all other fields are plain strings.
			if (expand && definition != null && definition.GetQualifierCount() > 0)
			{
				output.Append("{\"Code\":");
				Quote(value, output);
				output.Append(",\"Value\":");
				Quote(QualifierText(definition, value), output);
				output.Append('}');
			}
			else
			{
				Quote(value, output);
			}
		}

		/// <summary>Reads more of a JSON document (in pieces of any size).</summary>
		public override void Read(string chunk)
		{
			// Each character is one step of the state machine, so a token, an escape or a string
			// may be split across calls.
			foreach (char c in chunk)
			{
				ReadChar(c);
			}
		}

		private void ReadChar(char c)
		{
			if (inString)
			{
				if (unicode >= 0)
				{
					token.Append(c);
					// After the fourth hex digit the four digits are taken off token and replaced
					// by the character they encode, e.g. 0041 becomes A.
					if (++unicode == 4)
					{
						string hex = token.ToString(token.Length - 4, 4);
						token.Length -= 4;
						token.Append((char)int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
						unicode = -1;
					}
					return;
				}
				if (escape)
				{
					escape = false;
					switch (c)
					{
						case 'n': token.Append('\n'); break;
						case 'r': token.Append('\r'); break;
						case 't': token.Append('\t'); break;
						case 'b': token.Append('\b'); break;
						case 'f': token.Append('\f'); break;
						case 'u': unicode = 0; break;
						// Any other escaped character, such as a quote, backslash or slash, is
						// kept as written.
						default: token.Append(c); break;
					}
					return;
				}
				if (c == '\\')
				{
					escape = true;
				}
				else if (c == '"')
				{
					inString = false;
					string value = token.ToString();
					token.Length = 0;
					if (stringIsKey)
					{
						containers[containers.Count - 1].Key = value;
					}
					else
					{
						Scalar(value);
					}
				}
				else
				{
					token.Append(c);
				}
				return;
			}
			// A bare literal (number, true, false, null) ends at a comma, a closing bracket or
			// whitespace, and null becomes an empty value; a literal that nothing follows is not
			// emitted yet.
			if (token.Length > 0 && (c == ',' || c == '}' || c == ']' || char.IsWhiteSpace(c)))
			{
				string literal = token.ToString();
				token.Length = 0;
				Scalar(literal == "null" ? "" : literal);
			}
			Container top = containers.Count == 0 ? null : containers[containers.Count - 1];
			switch (c)
			{
				// An object opens an element named after the key or array it sits in. An array
				// opens none, so each of its items is emitted under the array's name; e.g.
				// "BIG02":["a","b"] gives two BIG02 values.
				case '{':
					OnStart(ValueName(), null, null);
					Container obj = new Container();
					obj.ExpectKey = true;
					containers.Add(obj);
					break;
				case '[':
					Container array = new Container();
					array.IsArray = true;
					array.Name = ValueName();
					containers.Add(array);
					break;
				case '}':
				case ']':
					// Only objects send OnEnd, matching the OnStart they sent; a closer with
					// nothing open is ignored.
					if (top != null)
					{
						containers.RemoveAt(containers.Count - 1);
						if (!top.IsArray)
						{
							OnEnd();
						}
					}
					break;
				case '"':
					inString = true;
					stringIsKey = top != null && !top.IsArray && top.ExpectKey;
					break;
				case ':':
					if (top != null)
					{
						top.ExpectKey = false;
					}
					break;
				case ',':
					if (top != null && !top.IsArray)
					{
						top.ExpectKey = true;
					}
					break;
				default:
					if (!char.IsWhiteSpace(c))
					{
						token.Append(c);
					}
					break;
			}
		}

		private string ValueName()
		{
			if (containers.Count == 0)
			{
				return "";
			}
			Container top = containers[containers.Count - 1];
			// At top level the name is empty, and so is the name in an object whose key has not
			// been read yet.
			return top.IsArray ? top.Name : top.Key ?? "";
		}

		private void Scalar(string value)
		{
			// Each string or literal value becomes one complete start, text, end triple.
			OnStart(ValueName(), null, null);
			OnText(value);
			OnEnd();
		}
	}
}
