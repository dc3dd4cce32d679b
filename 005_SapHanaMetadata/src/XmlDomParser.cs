/*
 * Parses XML or lenient HTML in one pass and can keep a small element tree for path lookups. SJ
 * scans from each '<' to the next and sorts the markup into comments, CDATA, processing
 * instructions, declarations, end tags and start tags. It passes each one to the handler when a
 * handler is set, and tracks the open elements through each Node's Parent link. After SJ, root and
 * current point at the first top-level element; Sq, SW and hQ read that tree. attributes follows
 * the element last started or moved to, and hl keeps the settings and the handler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads XML or HTML. SJ parses a text, reporting its parts to the handler set with i and,
	/// with q(true), building a tree to read by path: SW tells whether a path such as
	/// "/Envelope/Body/Fault" (local names, "[n]" for the n-th child) is there, Sq moves to it,
	/// hQ gives its text. VZ, J and e give the count, names and values of the attributes of the
	/// element just reported or moved to. W(true) makes the parser strict about unbalanced tags
	/// (for XML); with W(false) it accepts HTML. hl starts over; Su reads or sets the settings
	/// BuildDOM and Validate.
	/// </summary>
	internal sealed class XmlDomParser
	{
		/// <summary>
		/// Holds one element of the tree under its local name. Text collects only the element's own
		/// text and CDATA, kept apart from its children, so hQ puts a parent's text before all of
		/// its children's text.
		/// </summary>
		private sealed class Node
		{
			public string Name = "";
			public Node Parent;
			public readonly List<Node> Children = new List<Node>();
			public readonly List<KeyValuePair<string, string>> Attributes = new List<KeyValuePair<string, string>>();
			public readonly StringBuilder Text = new StringBuilder();
		}

		/// <summary>
		/// Lists the HTML elements that never take content; they are treated as self-closing only
		/// when strict is off.
		/// </summary>
		private static readonly HashSet<string> VoidTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{ "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };

		private bool buildTree = true;
		private bool strict = true;
		private IXmlDomParserHandler handler;
		private Node root;
		/// <summary>
		/// Points at the element Sq last moved to, or at root after SJ; hQ reads from here.
		/// </summary>
		private Node current;
		/// <summary>
		/// Is shared with a Node's attribute list rather than copied, so VZ, J and e read the
		/// element that was last started or moved to.
		/// </summary>
		private List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();

		public void hl()
		{
			root = null;
			current = null;
			attributes = new List<KeyValuePair<string, string>>();
		}

		public void W(bool value)
		{
			strict = value;
		}

		public void q(bool value)
		{
			buildTree = value;
		}

		public void i(IXmlDomParserHandler value)
		{
			handler = value;
		}

		/// <summary>
		/// Either answers "True" or "False" for the named setting, or stores a new value and
		/// returns an empty string; any other name throws code 201.
		/// </summary>
		public string Su(string setting)
		{
			ArgumentReader request = new ArgumentReader(setting);
			if (request.L("BuildDOM"))
			{
				if (request.J())
				{
					return buildTree ? "True" : "False";
				}
				buildTree = request.A();
			}
			else if (request.L("Validate"))
			{
				if (request.J())
				{
					return strict ? "True" : "False";
				}
				strict = request.A();
			}
			else
			{
				throw new ArchiveException(201, "Unknown setting: " + request.GetName() + ".");
			}
			return "";
		}

		public int VZ()
		{
			return attributes.Count;
		}

		public string J(int index)
		{
			return attributes[index].Key;
		}

		public string e(int index)
		{
			return attributes[index].Value;
		}

		public void SJ(string text)
		{
			string input = text ?? "";
			// This synthetic node holds the top-level content, and it is where the upward search
			// for an end tag stops.
			Node document = new Node();
			Node open = document;
			int position = 0;
			while (position < input.Length)
			{
				int lt = input.IndexOf('<', position);
				if (lt < 0)
				{
					Text(open, input.Substring(position));
					break;
				}
				if (lt > position)
				{
					Text(open, input.Substring(position, lt - position));
				}
				if (Starts(input, lt, "<!--"))
				{
					// An unterminated comment runs to the end of the input, because Find then
					// returns the input length.
					int end = Find(input, "-->", lt + 4);
					Report(h => h.hE(input.Substring(lt + 4, end - lt - 4)));
					position = end + 3;
				}
				else if (Starts(input, lt, "<![CDATA["))
				{
					int end = Find(input, "]]>", lt + 9);
					string data = input.Substring(lt + 9, end - lt - 9);
					Report(h => h.hZ(data));
					open.Text.Append(data);
					position = end + 3;
				}
				else if (Starts(input, lt, "<?"))
				{
					int end = Find(input, "?>", lt + 2);
					string instruction = input.Substring(lt + 2, end - lt - 2);
					// Reports the attributes of an XML declaration one at a time; any other
					// processing instruction is reported whole.
					if (instruction.StartsWith("xml ", StringComparison.OrdinalIgnoreCase))
					{
						foreach (KeyValuePair<string, string> attribute in ParseAttributes(instruction.Substring(4)))
						{
							Report(h => h.Ia(attribute.Key, attribute.Value));
						}
					}
					else
					{
						Report(h => h.hh(instruction));
					}
					position = end + 2;
				}
				else if (Starts(input, lt, "<!"))
				{
					int end = Find(input, ">", lt + 2);
					string declaration = input.Substring(lt + 2, end - lt - 2);
					Report(h => h.Zb(declaration));
					position = end + 1;
				}
				else if (Starts(input, lt, "</"))
				{
					int end = Find(input, ">", lt + 2);
					string qName = input.Substring(lt + 2, end - lt - 2).Trim();
					position = end + 1;
					Node closing = open;
					// Searches upward by local name, ignoring case. When strict is off, a match
					// further up also closes every element opened after it, but only the matched
					// element gets an end report.
					while (closing != document && !closing.Name.Equals(LocalName(qName), StringComparison.OrdinalIgnoreCase))
					{
						closing = closing.Parent;
					}
					if (closing == document)
					{
						if (strict)
						{
							throw new ArchiveException(201, "End tag </" + qName + "> does not match any open element.");
						}
						// When strict is off, a stray end tag is skipped.
						continue;
					}
					if (strict && closing != open)
					{
						throw new ArchiveException(201, "End tag </" + qName + "> does not match <" + open.Name + ">.");
					}
					Report(h => h.SE("", LocalName(qName), qName, false));
					open = closing.Parent;
				}
				else
				{
					// TagEnd skips any '>' inside quoted values, so a tag such as <a title="x>y">
					// stays whole.
					int end = TagEnd(input, lt + 1);
					string tag = input.Substring(lt + 1, end - lt - 1);
					position = end + 1;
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
					// The name ends at the first whitespace. For "<br/>" the trailing slash has
					// already been removed, so qName is "br" and empty is true.
					string qName = tag.Substring(0, space);
					Node element = new Node { Name = LocalName(qName), Parent = open };
					element.Attributes.AddRange(ParseAttributes(tag.Substring(space)));
					open.Children.Add(element);
					attributes = element.Attributes;
					foreach (KeyValuePair<string, string> attribute in element.Attributes)
					{
						if (attribute.Key == "xmlns" || attribute.Key.StartsWith("xmlns:", StringComparison.Ordinal))
						{
							// "xmlns" reports an empty prefix and "xmlns:s" reports "s".
							Report(h => h.Ib(attribute.Key.Length > 5 ? attribute.Key.Substring(6) : "", attribute.Value));
						}
					}
					if (!strict && VoidTags.Contains(element.Name))
					{
						empty = true;
					}
					Report(h => h.HandleStartTag("", element.Name, qName, empty));
					if (empty)
					{
						Report(h => h.SE("", element.Name, qName, true));
					}
					else
					{
						// Only an element that is not empty becomes the container for the content
						// that follows.
						open = element;
					}
				}
			}
			// In strict mode, every element must be closed by the end of the input.
			if (strict && open != document)
			{
				throw new ArchiveException(201, "Element <" + open.Name + "> is not closed.");
			}
			// Only the first top-level element becomes root. With buildTree off, root is null, so
			// SW returns false, Sq throws and hQ returns "".
			root = buildTree && document.Children.Count > 0 ? document.Children[0] : null;
			current = root;
		}

		private void Report(Action<IXmlDomParserHandler> call)
		{
			if (handler != null)
			{
				call(handler);
			}
		}

		/// <summary>
		/// Both branches append the decoded text to the open node. Whitespace-only text goes
		/// through a different handler call than other text.
		/// </summary>
		private void Text(Node open, string raw)
		{
			string text = Decode(raw);
			if (text.Trim().Length == 0)
			{
				Report(h => h.hV(text));
			}
			else
			{
				Report(h => h.hd(text));
			}
			open.Text.Append(text);
		}

		private static bool Starts(string input, int position, string value)
		{
			return string.CompareOrdinal(input, position, value, 0, value.Length) == 0;
		}

		/// <summary>
		/// Returns the input length when nothing is found, so each caller's position moves past the
		/// end and the scan stops.
		/// </summary>
		private static int Find(string input, string value, int start)
		{
			int index = input.IndexOf(value, start, StringComparison.Ordinal);
			return index < 0 ? input.Length : index;
		}

		private static int TagEnd(string input, int start)
		{
			char quote = '\0';
			for (int index = start; index < input.Length; index++)
			{
				char c = input[index];
				if (quote != '\0')
				{
					if (c == quote)
					{
						quote = '\0';
					}
				}
				else if (c == '"' || c == '\'')
				{
					quote = c;
				}
				else if (c == '>')
				{
					return index;
				}
			}
			return input.Length;
		}

		/// <summary>
		/// "soap:Body" gives "Body". Names are stored without a prefix, so paths and end-tag
		/// matching ignore prefixes.
		/// </summary>
		private static string LocalName(string qName)
		{
			int colon = qName.IndexOf(':');
			return colon < 0 ? qName : qName.Substring(colon + 1);
		}

		/// <summary>
		/// Skips whitespace and '/'. A value may be quoted, bare (running to the next whitespace)
		/// or missing, so a b="1" gives ("a", "") and ("b", "1"). An unclosed quote runs to the
		/// end.
		/// </summary>
		private static List<KeyValuePair<string, string>> ParseAttributes(string text)
		{
			List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
			int index = 0;
			while (index < text.Length)
			{
				while (index < text.Length && (char.IsWhiteSpace(text[index]) || text[index] == '/'))
				{
					index++;
				}
				int start = index;
				while (index < text.Length && !char.IsWhiteSpace(text[index]) && text[index] != '=')
				{
					index++;
				}
				if (index == start)
				{
					break;
				}
				string name = text.Substring(start, index - start);
				while (index < text.Length && char.IsWhiteSpace(text[index]))
				{
					index++;
				}
				string value = "";
				if (index < text.Length && text[index] == '=')
				{
					index++;
					while (index < text.Length && char.IsWhiteSpace(text[index]))
					{
						index++;
					}
					if (index < text.Length && (text[index] == '"' || text[index] == '\''))
					{
						char quote = text[index++];
						int end = text.IndexOf(quote, index);
						if (end < 0)
						{
							end = text.Length;
						}
						value = text.Substring(index, end - index);
						index = end + 1;
					}
					else
					{
						start = index;
						while (index < text.Length && !char.IsWhiteSpace(text[index]))
						{
							index++;
						}
						value = text.Substring(start, index - start);
					}
				}
				result.Add(new KeyValuePair<string, string>(name, Decode(value)));
			}
			return result;
		}

		/// <summary>Replaces the predefined and numeric character references.</summary>
		private static string Decode(string text)
		{
			if (text.IndexOf('&') < 0)
			{
				return text;
			}
			StringBuilder result = new StringBuilder();
			int index = 0;
			while (index < text.Length)
			{
				int semicolon;
				// The entity name may have at most nine characters before the ';'. Unknown names
				// are copied unchanged one character at a time, so "&foo;" stays as it is, and
				// "&#60;" becomes "<".
				if (text[index] == '&' && (semicolon = text.IndexOf(';', index)) > index && semicolon - index <= 10)
				{
					string entity = text.Substring(index + 1, semicolon - index - 1);
					string value = null;
					switch (entity)
					{
						case "amp": value = "&"; break;
						case "lt": value = "<"; break;
						case "gt": value = ">"; break;
						case "quot": value = "\""; break;
						case "apos": value = "'"; break;
						default:
							int code;
							if (entity.StartsWith("#x", StringComparison.OrdinalIgnoreCase) && int.TryParse(entity.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
							{
								value = char.ConvertFromUtf32(code);
							}
							else if (entity.StartsWith("#", StringComparison.Ordinal) && int.TryParse(entity.Substring(1), out code))
							{
								value = char.ConvertFromUtf32(code);
							}
							break;
					}
					if (value != null)
					{
						result.Append(value);
						index = semicolon + 1;
						continue;
					}
				}
				result.Append(text[index++]);
			}
			return result.ToString();
		}

		/// <summary>
		/// The first path part must name root. Each later part picks, counting from 1, a child
		/// whose name matches regardless of case, so "/a/b[2]" is the second b under a. An empty
		/// name, as in "[2]", counts every child.
		/// </summary>
		private Node Find(string path)
		{
			if (root == null)
			{
				return null;
			}
			Node node = null;
			foreach (string part in (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				if (node == null)
				{
					if (!part.Equals(root.Name, StringComparison.OrdinalIgnoreCase))
					{
						return null;
					}
					node = root;
					continue;
				}
				string name = part;
				int index = 1;
				int open = part.IndexOf('[');
				if (open >= 0 && part.EndsWith("]", StringComparison.Ordinal))
				{
					name = part.Substring(0, open);
					// A non-numeric index makes the whole path fail. Index 0 or an index past the
					// last matching child fails below.
					if (!int.TryParse(part.Substring(open + 1, part.Length - open - 2), out index))
					{
						return null;
					}
				}
				List<Node> candidates = node.Children.FindAll(child => name.Length == 0 || child.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
				node = index >= 1 && index <= candidates.Count ? candidates[index - 1] : null;
				if (node == null)
				{
					return null;
				}
			}
			return node;
		}

		public bool SW(string path)
		{
			return Find(path) != null;
		}

		public void Sq(string path)
		{
			Node node = Find(path);
			if (node == null)
			{
				// A missing path leaves current and attributes unchanged.
				throw new ArchiveException(203, "XPath not found: " + path + ".");
			}
			current = node;
			attributes = node.Attributes;
		}

		/// <summary>The text of the element moved to, its child elements' text included.</summary>
		public string hQ()
		{
			if (current == null)
			{
				return "";
			}
			StringBuilder text = new StringBuilder();
			Collect(current, text);
			return text.ToString();
		}

		/// <summary>
		/// Works depth-first, adding each node's own text before the text of its children in
		/// document order.
		/// </summary>
		private static void Collect(Node node, StringBuilder text)
		{
			text.Append(node.Text);
			foreach (Node child in node.Children)
			{
				Collect(child, text);
			}
		}
	}
}
