/*
 * Text is buffered and parsed lazily: each appended chunk drops the tree, and the next lookup
 * parses the whole buffer by recursive descent, then walks the path one part at a time. Among
 * siblings with the same name, the first one wins. Every syntax error is an ArchiveException 1044
 * that carries the offset.
 */
using System;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads a JSON document given in pieces (ES) into JsonEntry nodes under a root named "json",
	/// found by slash paths such as "/json/Segments" (Eh); EB selects a node and fD reads the
	/// selected node's text. K, q, t and v are reader options the schema loader sets; they are
	/// kept but the reader reads the same way with any of them. Duplicate member names are kept.
	/// </summary>
	internal class JsonReader
	{
		private readonly StringBuilder input = new StringBuilder();
		private JsonEntry root;
		private JsonEntry selected;
		private bool optionK;
		private bool optionQ;
		private bool optionT;
		private bool optionV;
		private string text;
		private int pos;

		public JsonReader(object owner, object context)
		{
		}

		public void K(bool value)
		{
			optionK = value;
		}

		public void q(bool value)
		{
			optionQ = value;
		}

		public void t(bool value)
		{
			optionT = value;
		}

		public void v(bool value)
		{
			optionV = value;
		}

		public void ES(string chunk)
		{
			input.Append(chunk);
			// A chunk may end inside a token, so parsing waits until a lookup needs the tree.
			root = null;
		}

		public JsonEntry Eh(string path)
		{
			if (root == null)
			{
				Parse();
			}
			string[] parts = (path ?? "").Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
			// The first part must be "json", the root's name: "/json" returns the root, "Segments"
			// alone returns null.
			if (parts.Length == 0 || parts[0] != root.v())
			{
				return null;
			}
			JsonEntry node = root;
			// A part with no matching child makes node null, which ends the loop and returns null.
			for (int index = 1; index < parts.Length && node != null; index++)
			{
				JsonEntry child = node.uO();
				while (child != null && child.v() != parts[index])
				{
					child = child.uu();
				}
				node = child;
			}
			return node;
		}

		public bool EB(string path)
		{
			// The selection is replaced even when the path is not found, so fD then returns "".
			selected = Eh(path);
			return selected != null;
		}

		public string fD()
		{
			return selected == null ? "" : selected.uv();
		}

		private void Parse()
		{
			text = input.ToString();
			pos = 0;
			SkipSpace();
			if (pos >= text.Length)
			{
				throw new ArchiveException(1044, "Invalid schema: the JSON document is empty.");
			}
			root = ReadValue("json");
			SkipSpace();
			if (pos < text.Length)
			{
				throw Error("unexpected text after the document");
			}
		}

		private JsonEntry ReadValue(string name)
		{
			SkipSpace();
			if (pos >= text.Length)
			{
				throw Error("unexpected end of text");
			}
			int start = pos;
			char c = text[pos];
			if (c == '{' || c == '[')
			{
				char close = c == '{' ? '}' : ']';
				pos++;
				System.Collections.Generic.List<JsonEntry> children = new System.Collections.Generic.List<JsonEntry>();
				SkipSpace();
				// "{}" and "[]" close at once and give a node with no children.
				if (pos < text.Length && text[pos] == close)
				{
					pos++;
				}
				else
				{
					while (true)
					{
						// Array items take the array's own name: "a": [1, 2] gives two children
						// named "a".
						string childName = name;
						if (c == '{')
						{
							SkipSpace();
							childName = ReadString();
							SkipSpace();
							Expect(':');
						}
						children.Add(ReadValue(childName));
						SkipSpace();
						if (pos < text.Length && text[pos] == ',')
						{
							pos++;
							continue;
						}
						// A trailing comma fails here or below: in an object ReadString expects
						// '"', and in an array ReadValue finds no value.
						Expect(close);
						break;
					}
				}
				// A container's text is its raw source slice, brackets and inner spacing included.
				JsonEntry node = new JsonEntry(name, text.Substring(start, pos - start));
				foreach (JsonEntry child in children)
				{
					node.Add(child);
				}
				return node;
			}
			if (c == '"')
			{
				return new JsonEntry(name, ReadString());
			}
			// A bare value runs up to a delimiter or white space without being checked, so "tru"
			// or "1.2.3" are taken as text.
			while (pos < text.Length && ",}] \t\r\n".IndexOf(text[pos]) < 0)
			{
				pos++;
			}
			if (pos == start)
			{
				throw Error("a value is expected");
			}
			return new JsonEntry(name, text.Substring(start, pos - start));
		}

		private string ReadString()
		{
			Expect('"');
			StringBuilder value = new StringBuilder();
			while (pos < text.Length && text[pos] != '"')
			{
				char c = text[pos++];
				if (c == '\\' && pos < text.Length)
				{
					char e = text[pos++];
					switch (e)
					{
						case 'n': value.Append('\n'); break;
						case 'r': value.Append('\r'); break;
						case 't': value.Append('\t'); break;
						case 'b': value.Append('\b'); break;
						case 'f': value.Append('\f'); break;
						case 'u':
							if (pos + 4 > text.Length)
							{
								throw Error("bad \\u escape");
							}
							// Exactly four hex digits are read; bad hex throws the FormatException
							// of int.Parse rather than an ArchiveException.
							value.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
							pos += 4;
							break;
						// Other escapes, such as \" \\ and \/, add the escaped character itself.
						default: value.Append(e); break;
					}
				}
				else
				{
					value.Append(c);
				}
			}
			// A string without its closing quote runs to the end of the text, and this check then
			// throws.
			Expect('"');
			return value.ToString();
		}

		private void Expect(char c)
		{
			if (pos >= text.Length || text[pos] != c)
			{
				throw Error("'" + c + "' is expected");
			}
			pos++;
		}

		private void SkipSpace()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
			{
				pos++;
			}
		}

		private ArchiveException Error(string what)
		{
			return new ArchiveException(1044, "Invalid schema: " + what + " at offset " + pos + ".");
		}
	}
}
