/*
 * Reads JSON one character at a time through a state machine: Feed either extends the pending
 * string or literal token, or, from the Expect state, opens a value, key or container or closes
 * one. The frames list is the element stack that events and queries see. A container pushes a
 * bracket frame on top of the element that holds it and shares that element's tree node, so
 * members and items hang under the member or root node. Closing a bracket pops its frame and then,
 * unless an array is now on top, the element that held it. When the tree is kept, every character
 * is also copied to source so that a container's raw text can be cut from it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A JSON reader that raises element events and, with F(true), keeps a tree to query.
	/// L sets the text and t parses it; lr feeds text in pieces. The document is the element
	/// "json"; with FireEventsOnBrackets each { and [ is an element of its own (ended by } and ]),
	/// object members are elements named by their key. Array items sit directly under the "[":
	/// an object or array item is only its bracket element, a scalar item raises OnValue and an
	/// end element named "" while the "[" is on top of the stack. The element stack is read with
	/// H (depth), i (name at a level) and A (index at a level: for a "[" the index of its current
	/// item, for an array item its index in the array, otherwise the position in its parent, from
	/// 0); B is the kind of the last value: 0 object, 1 array, 2 string, 3 number, 4 true/false,
	/// 5 null. OnValue receives the raw text (strings keep their quotes). With
	/// FireEndElementBeforeStackUpdate the end event comes while the element is still on the
	/// stack. Tree queries (array items are unnamed child nodes): O selects a node by
	/// "/json/a/[1]/b" (1-based) or "$['a'][0]['b']" (0-based) and throws when it is missing, C
	/// selects when present, P tests; then W is the node name, y its raw text and v its child
	/// count. u takes "Name=Value" settings and answers "" (with "Name" alone it answers the
	/// setting's value); C() starts over with default settings.
	/// </summary>
	internal class JsonParser : IDisposable
	{
		/// <summary>
		/// These are the values that B reports, and -1 means no value has ended yet. The same
		/// numbers mark the kind of the pending token, and Feed treats every kind from KindNumber
		/// up as an unquoted literal.
		/// </summary>
		private const int KindObject = 0, KindArray = 1, KindString = 2, KindNumber = 3, KindBoolean = 4, KindNull = 5;

		/// <summary>
		/// Gives what the next non-blank character may be. ValueOrClose and KeyOrClose follow an
		/// opening bracket, so they accept an empty container. Key follows a comma and fails on
		/// '}', so a trailing comma in an object is rejected.
		/// </summary>
		private enum Expect { Value, ValueOrClose, KeyOrClose, Key, Colon, CommaOrClose, Done }

		/// <summary>
		/// Name is the member name, "json" for the root and "" for an array item. Raw is a scalar's
		/// text as written or, for a container, the source text from its opening to its closing
		/// bracket. Start is the source index of that opening bracket.
		/// </summary>
		private sealed class Node
		{
			public string Name;
			public string Raw = "";
			public int Start;
			public readonly List<Node> Children = new List<Node>();
		}

		/// <summary>
		/// Children counts what has been opened under this level and hands out the next Index. A
		/// bracket frame has no node of its own: its Node is the node of the member, root or array
		/// item that holds the container.
		/// </summary>
		private sealed class Frame
		{
			public string Name;
			public int Index;
			public int Children;
			public bool Bracket;
			public Node Node;
		}

		private readonly IJsonEventHandler handler;
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly List<Frame> frames = new List<Frame>();
		private readonly StringBuilder token = new StringBuilder();
		/// <summary>
		/// Holds every character fed while the tree is kept; container Raw texts are cut from it by
		/// Start.
		/// </summary>
		private readonly StringBuilder source = new StringBuilder();
		private bool buildTree = true;
		private bool bracketEvents;
		private bool endBeforePop;
		private string input = "";
		private Expect expect;
		private bool started;
		/// <summary>
		/// This is -1 when no string or literal is being read.
		/// </summary>
		private int tokenKind = -1;
		/// <summary>
		/// A quoted token read where a member name is expected becomes an element instead of a
		/// value.
		/// </summary>
		private bool tokenIsKey;
		/// <summary>
		/// Set after a backslash inside a string, so that the next character, even a quote, does
		/// not end it.
		/// </summary>
		private bool escaped;
		private int lastKind = -1;
		private Node root;
		private Node current;
		/// <summary>
		/// Holds the node of the current array item, or null when the array has no node; scalar
		/// items store their raw text in it.
		/// </summary>
		private Node item;

		public JsonParser() : this(null)
		{
		}

		public JsonParser(IJsonEventHandler handler)
		{
			this.handler = handler;
			// C sets the default settings; the tree flag keeps its initial true.
			this.C();
		}

		public void F(bool keepTree) { this.buildTree = keepTree; }
		public void L(string text) { this.input = text ?? ""; }

		public string u(string setting)
		{
			// Without '=' the text is a name to look up, and a leading '=' gives no name and is
			// ignored. Every named setting is stored, and the two that steer events also set their
			// flags. Asking for either flag then answers with the flag's bool text, not with the
			// stored text.
			int equals = (setting ?? "").IndexOf('=');
			if (equals < 0) return this.Setting((setting ?? "").Trim());
			if (equals == 0) return "";
			string name = setting.Substring(0, equals).Trim();
			string value = setting.Substring(equals + 1).Trim();
			this.settings[name] = value;
			if (name.Equals("FireEventsOnBrackets", StringComparison.OrdinalIgnoreCase)) this.bracketEvents = StringUtil.ParseBool(value, false);
			if (name.Equals("FireEndElementBeforeStackUpdate", StringComparison.OrdinalIgnoreCase)) this.endBeforePop = StringUtil.ParseBool(value, false);
			return "";
		}

		private string Setting(string name)
		{
			// The two flags answer as bool.ToString(), "True" or "False"; other names give their
			// stored text or "".
			if (name.Equals("FireEventsOnBrackets", StringComparison.OrdinalIgnoreCase)) return this.bracketEvents.ToString();
			if (name.Equals("FireEndElementBeforeStackUpdate", StringComparison.OrdinalIgnoreCase)) return this.endBeforePop.ToString();
			string value;
			return this.settings.TryGetValue(name, out value) ? value : "";
		}

		/// <summary>Starts over: default settings, no input, no tree, nothing on the stack.</summary>
		public void C()
		{
			this.settings.Clear();
			this.bracketEvents = false;
			this.endBeforePop = false;
			this.input = "";
			this.ResetState();
		}

		/// <summary>
		/// Clears only the parse and keeps settings, input, handler and tree flag, so t can run the
		/// same setup again.
		/// </summary>
		private void ResetState()
		{
			this.frames.Clear();
			this.token.Clear();
			this.source.Clear();
			this.expect = Expect.Value;
			this.started = false;
			this.tokenKind = -1;
			this.escaped = false;
			this.lastKind = -1;
			this.root = null;
			this.current = null;
			this.item = null;
		}

		/// <summary>Parses the whole text given to L.</summary>
		public void t()
		{
			this.ResetState();
			foreach (char c in this.input) this.Feed(c);
			// An open string is an error here. A literal such as a whole text of 42 has no closing
			// character, so it is ended here instead.
			if (this.tokenKind == KindString) Fail("unterminated string");
			if (this.tokenKind >= KindNumber) this.EndLiteral();
			// Empty or blank input never starts a document and passes without error; OnEndOfInput
			// is still raised.
			if (this.started && this.expect != Expect.Done) Fail("unexpected end of input");
			if (this.handler != null) this.handler.OnEndOfInput();
			// After a full parse, relative queries start from the root.
			this.current = this.root;
		}

		/// <summary>Parses the next piece of a text that arrives in pieces.</summary>
		public void lr(char[] chars, int offset, int count)
		{
			// Feeds the piece into the running state with no reset and no end check, so a literal
			// at the very end of the last piece stays pending.
			for (int index = offset; index < offset + count; index++) this.Feed(chars[index]);
		}

		public int H() { return this.frames.Count; }
		public string i(int level) { return this.frames[level].Name; }
		public int A(int level) { return this.frames[level].Index; }
		public int B() { return this.lastKind; }

		public void O(string path)
		{
			Node node = this.Find(path);
			if (node == null) throw new EvaluationException("JsonParser", "The path '" + path + "' does not exist.");
			this.current = node;
		}

		public bool C(string path)
		{
			Node node = this.Find(path);
			if (node == null) return false;
			this.current = node;
			return true;
		}

		public bool P(string path) { return this.Find(path) != null; }
		public string W() { return this.current == null ? "" : this.current.Name; }
		public string y() { return this.current == null ? "" : this.current.Raw; }
		public int v() { return this.current == null ? 0 : this.current.Children.Count; }

		public void Dispose()
		{
			this.root = null;
			this.current = null;
			this.source.Clear();
		}

		private static void Fail(string message)
		{
			throw new EvaluationException("JsonParser", "Invalid JSON: " + message + ".");
		}

		private void Feed(char c)
		{
			// The character is copied before any dispatch, so during BeginValue the bracket just
			// read is already the last character of source.
			if (this.buildTree) this.source.Append(c);
			if (this.tokenKind == KindString)
			{
				this.token.Append(c);
				// After a backslash the next character is taken as is, so an escaped quote stays
				// in the token and only an unescaped one ends it.
				if (this.escaped) this.escaped = false;
				else if (c == '\\') this.escaped = true;
				else if (c == '"') this.EndString();
				return;
			}
			if (this.tokenKind >= KindNumber)
			{
				// A literal runs until a character that cannot be part of one. That character is
				// then handled as usual, so in [1,2] the ',' first ends 1 through EndLiteral and
				// then moves on to the next item.
				if (char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.')
				{
					this.token.Append(c);
					return;
				}
				this.EndLiteral();
			}
			// Blanks and a byte order mark are skipped anywhere outside a token.
			if (char.IsWhiteSpace(c) || c == '\uFEFF') return;
			switch (this.expect)
			{
				case Expect.ValueOrClose:
					if (c == ']')
					{
						this.CloseContainer(c);
						return;
					}
					this.BeginValue(c);
					return;
				case Expect.Value:
					this.BeginValue(c);
					return;
				case Expect.KeyOrClose:
				case Expect.Key:
					if (c == '}' && this.expect == Expect.KeyOrClose)
					{
						this.CloseContainer(c);
						return;
					}
					if (c != '"') Fail("expected a member name but found '" + c + "'");
					this.StartToken(KindString, c, true);
					return;
				case Expect.Colon:
					if (c != ':') Fail("expected ':' but found '" + c + "'");
					this.expect = Expect.Value;
					return;
				case Expect.CommaOrClose:
					// Here the top frame is the enclosing bracket, because a member's or array
					// item's end has already popped back to it.
					Frame container = this.frames[this.frames.Count - 1];
					bool inObject = container.Bracket && container.Name == "{";
					if (c == ',') this.expect = inObject ? Expect.Key : Expect.Value;
					else if (c == (inObject ? '}' : ']')) this.CloseContainer(c);
					else Fail("unexpected '" + c + "'");
					return;
				default:
					Fail("unexpected '" + c + "' after the end of the document");
					return;
			}
		}

		private void StartToken(int kind, char first, bool key)
		{
			this.tokenKind = kind;
			this.tokenIsKey = key;
			this.token.Clear();
			this.token.Append(first);
		}

		private void BeginValue(char c)
		{
			Frame array = null;
			// The first value opens the root element "json", whatever its kind, so a top-level
			// scalar becomes the text of json.
			if (!this.started)
			{
				this.started = true;
				if (this.handler != null) this.handler.OnStartDocument();
				this.PushElement("json", false);
			}
			else if (this.InArray())
			{
				// Each item takes the next position from the "[" frame, which also becomes that
				// frame's Index. The item gets an unnamed node only when the array has one.
				array = this.frames[this.frames.Count - 1];
				array.Index = array.Children++;
				this.item = null;
				if (array.Node != null)
				{
					this.item = new Node { Name = "" };
					array.Node.Children.Add(this.item);
				}
			}
			if (c == '{' || c == '[')
			{
				// A container that is an array item uses that item's node. Otherwise it uses the
				// node on top, which is that of the member just named or of the root.
				Node node = array != null ? this.item : this.frames[this.frames.Count - 1].Node;
				// source.Length - 1 is the bracket itself, since Feed has already appended it.
				if (node != null) node.Start = this.source.Length - 1;
				// Members pushed later under this frame are numbered from 0 by its own Children
				// count.
				this.PushBracket(c.ToString(), node, array != null ? array.Index : 0);
				this.expect = c == '{' ? Expect.KeyOrClose : Expect.ValueOrClose;
			}
			else if (c == '"') this.StartToken(KindString, c, false);
			else if (c == '-' || char.IsDigit(c)) this.StartToken(KindNumber, c, false);
			else if (c == 't' || c == 'f') this.StartToken(KindBoolean, c, false);
			else if (c == 'n') this.StartToken(KindNull, c, false);
			else Fail("unexpected '" + c + "'");
		}

		private void EndString()
		{
			this.tokenKind = -1;
			string raw = this.token.ToString();
			if (this.tokenIsKey)
			{
				// Keys are unescaped and lose their quotes, while scalar values keep both.
				this.PushElement(Unescape(raw.Substring(1, raw.Length - 2)), false);
				this.expect = Expect.Colon;
				return;
			}
			this.EndScalar(KindString, raw);
		}

		private void EndLiteral()
		{
			int kind = this.tokenKind;
			this.tokenKind = -1;
			string raw = this.token.ToString();
			double number;
			// Numbers are checked by invariant-culture double parsing. true, false and null must
			// match exactly, so a token such as trueish fails.
			bool valid = kind == KindNumber ? double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
				: kind == KindBoolean ? raw == "true" || raw == "false" : raw == "null";
			if (!valid) Fail("unexpected value '" + raw + "'");
			this.EndScalar(kind, raw);
		}

		private void EndScalar(int kind, string raw)
		{
			this.lastKind = kind;
			if (this.InArray())
			{
				// An array item has no element of its own: its end is announced with the "[" on top.
				if (this.item != null) this.item.Raw = raw;
				if (this.handler != null)
				{
					this.handler.OnValue(raw);
					this.handler.OnEndElement("");
				}
				this.expect = Expect.CommaOrClose;
				return;
			}
			// Here the top frame is the member or root that owns the value; it takes the raw text
			// and is closed at once.
			Frame holder = this.frames[this.frames.Count - 1];
			if (holder.Node != null) holder.Node.Raw = raw;
			if (this.handler != null) this.handler.OnValue(raw);
			this.EndElement();
		}

		private bool InArray()
		{
			Frame top = this.frames.Count == 0 ? null : this.frames[this.frames.Count - 1];
			return top != null && top.Bracket && top.Name == "[";
		}

		private void PushElement(string name, bool bracket)
		{
			Frame parent = this.frames.Count == 0 ? null : this.frames[this.frames.Count - 1];
			Frame frame = new Frame { Name = name, Index = parent == null ? 0 : parent.Children++, Bracket = bracket };
			if (this.buildTree)
			{
				frame.Node = new Node { Name = name };
				if (parent == null) this.root = frame.Node;
				else parent.Node.Children.Add(frame.Node);
			}
			this.frames.Add(frame);
			if (this.handler != null) this.handler.OnStartElement(name);
		}

		private void PushBracket(string name, Node node, int index)
		{
			this.frames.Add(new Frame { Name = name, Index = index, Bracket = true, Node = node });
			// A bracket frame raises a start event only with FireEventsOnBrackets.
			if (this.handler != null && this.bracketEvents) this.handler.OnStartElement(name);
		}

		private void CloseContainer(char close)
		{
			Frame bracket = this.frames[this.frames.Count - 1];
			this.lastKind = close == '}' ? KindObject : KindArray;
			// The closing character is already in source, so Raw spans the whole container exactly
			// as written, inner blanks included.
			if (bracket.Node != null) bracket.Node.Raw = this.source.ToString(bracket.Node.Start, this.source.Length - bracket.Node.Start);
			this.EndElement();
		}

		private void EndElement()
		{
			Frame frame = this.frames[this.frames.Count - 1];
			// A bracket frame ends under its closing character, so a "[" frame ends as "]".
			string name = frame.Bracket ? (frame.Name == "{" ? "}" : "]") : frame.Name;
			bool announce = this.handler != null && (!frame.Bracket || this.bracketEvents);
			// With FireEndElementBeforeStackUpdate the handler sees the element still on the
			// stack, so H and i still name it during the event.
			if (announce && this.endBeforePop) this.handler.OnEndElement(name);
			this.frames.RemoveAt(this.frames.Count - 1);
			if (announce && !this.endBeforePop) this.handler.OnEndElement(name);
			// A closed container also closes the member or root that held it, but inside an array
			// it is one item and the array stays open. For {"a":[1]}, ']' pops "[" and then a; '}'
			// pops "{" and then json, and the empty stack gives Done.
			if (frame.Bracket && !this.InArray()) this.EndElement();
			else this.expect = this.frames.Count == 0 ? Expect.Done : Expect.CommaOrClose;
		}

		private static string Unescape(string text)
		{
			if (text.IndexOf('\\') < 0) return text;
			StringBuilder result = new StringBuilder(text.Length);
			for (int index = 0; index < text.Length; index++)
			{
				char c = text[index];
				// A trailing lone backslash is kept as written.
				if (c != '\\' || index + 1 >= text.Length)
				{
					result.Append(c);
					continue;
				}
				char next = text[++index];
				switch (next)
				{
					case 'b': result.Append('\b'); break;
					case 'f': result.Append('\f'); break;
					case 'n': result.Append('\n'); break;
					case 'r': result.Append('\r'); break;
					case 't': result.Append('\t'); break;
					case 'u':
						// The u escape needs four hex digits after it. Otherwise only the 'u' is
						// kept, and the digits follow as plain text.
						if (index + 4 < text.Length && int.TryParse(text.Substring(index + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
						{
							result.Append((char)code);
							index += 4;
						}
						else result.Append(next);
						break;
					// Any other escape, such as an escaped quote or backslash, gives the character
					// after the backslash.
					default: result.Append(next); break;
				}
			}
			return result.ToString();
		}

		private Node Find(string path)
		{
			if (this.root == null || path == null) return null;
			path = path.Trim();
			if (path.StartsWith("$", StringComparison.Ordinal)) return this.FindJsonPath(path.Substring(1));
			// A leading '/' starts from nothing, so the first segment must name the root, matched
			// ignoring case. A relative path starts from the current node, or from nothing when
			// there is none.
			Node node = path.StartsWith("/", StringComparison.Ordinal) ? null : this.current;
			foreach (string segment in path.Split('/'))
			{
				if (segment.Length == 0) continue;
				if (node == null)
				{
					if (!segment.Equals(this.root.Name, StringComparison.OrdinalIgnoreCase)) return null;
					node = this.root;
					continue;
				}
				string name = segment;
				int position = -1;
				int open = segment.IndexOf('[');
				// A segment is name, name[n] or [n]. The name picks the first child with exactly
				// that name, then n picks the n-th child counting from 1. In /json/a/[1]/b, a's
				// node holds the array items, so [1] is the first item and b is its member.
				if (open >= 0 && segment.EndsWith("]", StringComparison.Ordinal))
				{
					name = segment.Substring(0, open);
					// A bracket part that is not a number makes the whole path miss.
					if (!int.TryParse(segment.Substring(open + 1, segment.Length - open - 2), out position)) return null;
				}
				if (name.Length > 0)
				{
					node = node.Children.Find(child => child.Name == name);
					if (node == null) return null;
				}
				if (open >= 0)
				{
					if (position < 1 || position > node.Children.Count) return null;
					node = node.Children[position - 1];
				}
			}
			return node;
		}

		private Node FindJsonPath(string path)
		{
			// JSONPath steps start at the root node, so $.a is the member a of the document.
			Node node = this.root;
			int index = 0;
			while (index < path.Length)
			{
				string name = null;
				int position = -1;
				if (path[index] == '.')
				{
					int end = path.IndexOfAny(new[] { '.', '[' }, index + 1);
					if (end < 0) end = path.Length;
					name = path.Substring(index + 1, end - index - 1);
					index = end;
				}
				else if (path[index] == '[')
				{
					int end = path.IndexOf(']', index);
					if (end < 0) return null;
					string inner = path.Substring(index + 1, end - index - 1).Trim();
					// A quoted bracket part is a name with its first and last characters dropped;
					// any other part must be a 0-based index.
					if (inner.Length >= 2 && (inner[0] == '\'' || inner[0] == '"')) name = inner.Substring(1, inner.Length - 2);
					else if (!int.TryParse(inner, out position)) return null;
					index = end + 1;
				}
				else
				{
					// Any other character at a step, such as a blank right after $, makes the path
					// miss.
					return null;
				}
				if (name != null) node = node.Children.Find(child => child.Name == name);
				else node = position >= 0 && position < node.Children.Count ? node.Children[position] : null;
				if (node == null) return null;
			}
			return node;
		}
	}
}
