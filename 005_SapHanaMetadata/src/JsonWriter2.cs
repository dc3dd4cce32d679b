/*
 * Builds JSON text by hand and reads a parsed document back through slash paths. Writing appends
 * to one StringBuilder, and a stack with one flag per open object or array decides where commas,
 * line breaks and indentation go. Reading is separate from writing: u stores the text and drops
 * any tree, SL parses it into a tree of Node copies, and uT, TrySetXPath, A, C and the other
 * getters work on the current node. SL must therefore run after u and before any path is used;
 * Reset clears both sides.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a JSON document and reads one back by path. Writing: SC/Se open and close an
	/// object, SK/SO an array, uH writes a member name, H a value of a type (2 string, 3 number,
	/// 4 true/false, 5 null, anything else as given), P a member with its value, ua a value as
	/// raw JSON; L gives the text. The loop helpers of the EDI writer (WriteHeader, WriteText,
	/// CloseHeader, CloseLoop) write {"type":..,"name":..,"&lt;container&gt;":[...]}. Reading: u
	/// sets the text, SL parses it, uT moves to a path such as "/json/items/[2]/id" (array items
	/// and members are counted from 1), A gives the text there (string values unescaped, objects
	/// and arrays empty unless uS(true) asks for their JSON), C its children.
	/// </summary>
	internal sealed class JsonWriter2
	{
		/// <summary>
		/// UnsafeRelaxedJsonEscaping leaves non-ASCII and HTML-sensitive characters unescaped in
		/// member names and string values, and escapes only what JSON itself requires.
		/// </summary>
		private static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>
		/// A copy of one parsed element that outlives the JsonDocument: Raw is its JSON text, Text
		/// the unescaped value for strings and Raw otherwise, and Children its members or array
		/// items in document order.
		/// </summary>
		private sealed class Node
		{
			public string Name = "";
			public JsonValueKind Kind;
			public string Raw = "";
			public string Text = "";
			public Node Parent;
			public readonly List<Node> Children = new List<Node>();
		}

		private readonly StringBuilder output = new StringBuilder();
		/// <summary>
		/// One entry per open object or array, innermost on top; the flag turns true once a member
		/// or item is written, so the next one gets a leading comma.
		/// </summary>
		private readonly Stack<bool> hasItems = new Stack<bool>();
		private bool afterName;
		private bool formatted;
		private int mode;
		private bool buildTree = true;
		private bool rawContainers;
		private string input = "";
		private Node root;
		private Node current;
		private readonly Stack<string> loopContainers = new Stack<string>();

		public JsonWriter2(object owner, object context)
		{
		}

		public void Reset()
		{
			output.Clear();
			hasItems.Clear();
			afterName = false;
			input = "";
			root = null;
			current = null;
			loopContainers.Clear();
		}

		public void SetFormatted(bool value)
		{
			formatted = value;
		}

		/// <summary>The mode the document is used in (1 read, 2 write, 3 both); kept for the owner.</summary>
		public void uv(int value)
		{
			mode = value;
		}

		/// <summary>Whether parsing keeps the tree that paths are read from.</summary>
		public void O(bool value)
		{
			buildTree = value;
		}

		public void uS(bool value)
		{
			rawContainers = value;
		}

		public bool GetNavigationFlag()
		{
			return rawContainers;
		}

		private void BeforeValue()
		{
			// Writing {"a":1,"b":2} with SC, P and P: uH for a finds the top flag false, so it
			// writes no comma and sets the flag; H then only clears afterName; uH for b finds the
			// flag true and writes the comma.
			if (afterName)
			{
				afterName = false;
				return;
			}
			if (hasItems.Count > 0)
			{
				if (hasItems.Peek())
				{
					output.Append(',');
				}
				hasItems.Pop();
				hasItems.Push(true);
				NewLine();
			}
		}

		private void NewLine()
		{
			if (formatted)
			{
				output.Append('\n').Append(' ', 2 * hasItems.Count);
			}
		}

		private void Open(char bracket)
		{
			BeforeValue();
			output.Append(bracket);
			hasItems.Push(false);
		}

		private void Close(char bracket)
		{
			if (hasItems.Count == 0)
			{
				throw new ArchiveException(202, "No open JSON object or array to close.");
			}
			bool items = hasItems.Pop();
			// The break before the closing bracket is written only when the container has items,
			// so an empty container stays {} or [] on one line.
			if (items)
			{
				NewLine();
			}
			output.Append(bracket);
		}

		public void SC()
		{
			Open('{');
		}

		public void Se()
		{
			Close('}');
		}

		public void SK()
		{
			Open('[');
		}

		public void SO()
		{
			Close(']');
		}

		public void uH(string name)
		{
			BeforeValue();
			output.Append(JsonSerializer.Serialize<string>(name ?? "", Relaxed)).Append(formatted ? ": " : ":");
			afterName = true;
		}

		public void H(string value, int valueType)
		{
			BeforeValue();
			switch (valueType)
			{
				case 2:
					output.Append(JsonSerializer.Serialize<string>(value ?? "", Relaxed));
					break;
				// Numbers and booleans are written as given, with no check that the text is valid
				// JSON; an empty or null value becomes null, as in the default case.
				case 3:
				case 4:
					output.Append(string.IsNullOrEmpty(value) ? "null" : value);
					break;
				case 5:
					output.Append("null");
					break;
				default:
					output.Append(string.IsNullOrEmpty(value) ? "null" : value);
					break;
			}
		}

		public void P(string name, string value, int valueType)
		{
			uH(name);
			H(value, valueType);
		}

		public void ua(string json)
		{
			BeforeValue();
			output.Append(json ?? "");
		}

		public string L()
		{
			return output.ToString();
		}

		/// <summary>Starts the header of an EDI loop: the loop type goes in "type", the children later in container.</summary>
		public void WriteHeader(string container, string type, int valueType)
		{
			// The container name waits on a stack until CloseHeader names the children array with
			// it, so loops can nest; a null container becomes "".
			loopContainers.Push(container ?? "");
			P("type", type, valueType);
		}

		public void WriteText(string name)
		{
			P("name", name, 2);
		}

		public void CloseHeader()
		{
			uH(loopContainers.Count > 0 ? loopContainers.Peek() : "");
			SK();
		}

		public void CloseLoop()
		{
			// Closes only the children array and drops its container name; the surrounding object
			// is closed with Se.
			SO();
			if (loopContainers.Count > 0)
			{
				loopContainers.Pop();
			}
		}

		public void u(string text)
		{
			input = text ?? "";
			root = null;
			current = null;
		}

		public void SL()
		{
			try
			{
				// The tree is built inside the using block because a JsonElement cannot be read
				// once its document is disposed; Build copies every text out.
				using (JsonDocument document = JsonDocument.Parse(input))
				{
					root = Build("json", document.RootElement, null);
				}
			}
			catch (JsonException e)
			{
				throw new ArchiveException(e, 201, "Invalid JSON: " + e.Message);
			}
			if (!buildTree)
			{
				// Without the tree only the root is left, so "/json" still resolves and GetSubTree
				// still gives the whole document, but every deeper path is not found.
				root.Children.Clear();
			}
			current = root;
		}

		private static Node Build(string name, JsonElement element, Node parent)
		{
			Node node = new Node { Name = name, Kind = element.ValueKind, Raw = element.GetRawText(), Parent = parent };
			node.Text = element.ValueKind == JsonValueKind.String ? element.GetString() : node.Raw;
			if (element.ValueKind == JsonValueKind.Object)
			{
				foreach (JsonProperty member in element.EnumerateObject())
				{
					node.Children.Add(Build(member.Name, member.Value, node));
				}
			}
			else if (element.ValueKind == JsonValueKind.Array)
			{
				foreach (JsonElement item in element.EnumerateArray())
				{
					// Array items take the array's own name, so the node at /json/items/[2] is
					// named items and C reports each item under that name.
					node.Children.Add(Build(name, item, node));
				}
			}
			return node;
		}

		private Node Find(string path)
		{
			if (root == null || string.IsNullOrEmpty(path))
			{
				return null;
			}
			// A path starting with / is absolute and its first step must be json, which selects
			// the root; any other path starts from the current node.
			Node node = path.StartsWith("/", StringComparison.Ordinal) ? null : current;
			foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
			{
				if (node == null)
				{
					if (part != "json")
					{
						return null;
					}
					node = root;
					continue;
				}
				if (part == "..")
				{
					node = node.Parent;
				}
				else if (part.StartsWith("[", StringComparison.Ordinal) && part.EndsWith("]", StringComparison.Ordinal))
				{
					int index;
					string number = part.Substring(1, part.Length - 2);
					if (number == "last()")
					{
						index = node.Children.Count;
					}
					else if (!int.TryParse(number, out index))
					{
						return null;
					}
					// Indexes count from 1 and apply to the children of any node, object members
					// included: [2] on {"a":1,"b":2} selects b, and [last()] on a node with no
					// children gives 0 and fails.
					node = index >= 1 && index <= node.Children.Count ? node.Children[index - 1] : null;
				}
				else
				{
					node = node.Kind == JsonValueKind.Object ? node.Children.Find(child => child.Name == part) : null;
				}
				if (node == null)
				{
					return null;
				}
			}
			return node;
		}

		public void uT(string path)
		{
			Node node = Find(path);
			if (node == null)
			{
				throw new ArchiveException(203, "XPath not found: " + path + ".");
			}
			current = node;
		}

		public bool TrySetXPath(string path)
		{
			Node node = Find(path);
			if (node == null)
			{
				// Unlike uT, a path that is not found leaves the current node as it was and
				// returns false instead of throwing.
				return false;
			}
			current = node;
			return true;
		}

		public bool HasXPath(string path)
		{
			return Find(path) != null;
		}

		private static string PathOf(Node node)
		{
			if (node == null)
			{
				return "";
			}
			if (node.Parent == null)
			{
				return "/json";
			}
			// Rebuilds a path that Find accepts: array items become [n] counted from 1 and other
			// nodes their member name, so the second item of items gives /json/items/[2].
			string step = node.Parent.Kind == JsonValueKind.Array ? "[" + (node.Parent.Children.IndexOf(node) + 1) + "]" : node.Name;
			return PathOf(node.Parent) + "/" + step;
		}

		public string GetXPath()
		{
			return PathOf(current);
		}

		public string GetParentPath()
		{
			return current == null || current.Parent == null ? "" : PathOf(current.Parent);
		}

		public string GetElementName()
		{
			return current == null ? "" : current.Name;
		}

		public string A()
		{
			if (current == null)
			{
				return "";
			}
			if (current.Kind == JsonValueKind.Object || current.Kind == JsonValueKind.Array)
			{
				return rawContainers ? current.Raw : "";
			}
			// Strings come back unescaped; numbers, true, false and null come back as their JSON
			// text, so a null member reads as the text null.
			return current.Text;
		}

		public string GetSubTree()
		{
			return current == null ? "" : current.Raw;
		}

		public ObjectList C()
		{
			ObjectList children = new ObjectList();
			if (current != null)
			{
				foreach (Node child in current.Children)
				{
					string text = child.Kind == JsonValueKind.Object || child.Kind == JsonValueKind.Array ? (rawContainers ? child.Raw : "") : child.Text;
					children.Add(new JsonEntry(child.Name, text));
				}
			}
			return children;
		}

		public int GetChildCount()
		{
			return current == null ? 0 : current.Children.Count;
		}
	}
}
