using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SapHana.Metadata
{
	/// <summary>
	/// A node of a JSON tree: an array (NodeKind.f), an object (NodeKind.u) or a value
	/// (NodeKind.O, the value given as JSON text). i names it, v sets its parent (B reads it), u
	/// adds a child, u() gives the kind, O writes the node as JSON and q lets go of the tree.
	/// </summary>
	internal sealed class ScopeNode
	{
		private static readonly JsonSerializerOptions Relaxed = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>The name given to a member whose name is empty.</summary>
		public const string EmptyName = "_";

		private readonly NodeKind kind;
		private readonly List<ScopeNode> children = new List<ScopeNode>();
		private string name = "";
		private readonly string value = "";
		private ScopeNode parent;

		public ScopeNode(NodeKind kind)
		{
			this.kind = kind;
		}

		public ScopeNode(NodeKind kind, string name, string value)
		{
			this.kind = kind;
			this.name = name ?? "";
			this.value = value ?? "";
		}

		public void i(string text)
		{
			name = text ?? "";
		}

		public void v(ScopeNode node)
		{
			parent = node;
		}

		public ScopeNode B()
		{
			return parent;
		}

		public void u(ScopeNode child)
		{
			children.Add(child);
		}

		public NodeKind u()
		{
			return kind;
		}

		internal string Name()
		{
			return name;
		}

		internal ScopeNode Child(string childName)
		{
			return children.Find(child => child.name == childName);
		}

		public void q()
		{
			foreach (ScopeNode child in children)
			{
				child.q();
				child.parent = null;
			}
			children.Clear();
		}

		/// <summary>Writes the node; members of an object are written with their names.</summary>
		public void O(string indent, TextBuilder output, bool format)
		{
			Write(indent, output, format, false);
		}

		private void Write(string indent, TextBuilder output, bool format, bool withName)
		{
			if (withName)
			{
				output.acM(JsonSerializer.Serialize<string>(name, Relaxed)).acM(format ? ": " : ":");
			}
			if (kind == NodeKind.O)
			{
				output.acM(value.Length == 0 ? "null" : value);
				return;
			}
			bool isObject = kind == NodeKind.u;
			output.acM(isObject ? '{' : '[');
			string inner = indent + "  ";
			for (int index = 0; index < children.Count; index++)
			{
				if (index > 0)
				{
					output.acM(',');
				}
				if (format)
				{
					output.acM('\n').acM(inner);
				}
				children[index].Write(inner, output, format, isObject);
			}
			if (format && children.Count > 0)
			{
				output.acM('\n').acM(indent);
			}
			output.acM(isObject ? '}' : ']');
		}
	}
}
