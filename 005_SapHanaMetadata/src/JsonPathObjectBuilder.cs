using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SapHana.Metadata
{
	/// <summary>
	/// Builds a JSON object from paths: L(path, value, kind) sets the value at "/json/a/b" or
	/// "$['json']['a']['b']" (objects on the way are made as needed), the value written quoted for
	/// text (NodeKind.v) and as it is otherwise. L(bool) turns formatting on or off; ToString gives
	/// the document.
	/// </summary>
	internal sealed class JsonPathObjectBuilder
	{
		private static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		private readonly ScopeNode root = new ScopeNode(NodeKind.u);
		private bool format;

		public void L(bool formatted)
		{
			format = formatted;
		}

		public void L(string path, string value, NodeKind kind)
		{
			List<string> names = Split(path);
			if (names.Count == 0)
			{
				throw new ArchiveException(202, "Invalid JSON path: " + path + ".");
			}
			ScopeNode node = root;
			for (int index = 0; index < names.Count - 1; index++)
			{
				ScopeNode child = node.Child(names[index]);
				if (child == null)
				{
					child = new ScopeNode(NodeKind.u, names[index], "");
					child.v(node);
					node.u(child);
				}
				node = child;
			}
			string text = kind == NodeKind.v ? JsonSerializer.Serialize<string>(value ?? "", Relaxed) : (string.IsNullOrEmpty(value) ? "null" : value);
			ScopeNode leaf = new ScopeNode(NodeKind.O, names[names.Count - 1], text);
			leaf.v(node);
			node.u(leaf);
		}

		/// <summary>The member names of a path, without the leading "json".</summary>
		private static List<string> Split(string path)
		{
			List<string> names = new List<string>();
			string text = path ?? "";
			if (text.StartsWith("$", StringComparison.Ordinal))
			{
				int position = 1;
				while ((position = text.IndexOf("['", position, StringComparison.Ordinal)) >= 0)
				{
					int end = text.IndexOf("']", position + 2, StringComparison.Ordinal);
					if (end < 0)
					{
						break;
					}
					names.Add(text.Substring(position + 2, end - position - 2));
					position = end + 2;
				}
			}
			else
			{
				names.AddRange(text.Split('/', StringSplitOptions.RemoveEmptyEntries));
			}
			if (names.Count > 0 && names[0] == "json")
			{
				names.RemoveAt(0);
			}
			return names;
		}

		public override string ToString()
		{
			TextBuilder output = new TextBuilder();
			root.O("", output, format);
			return output.ToString();
		}
	}
}
