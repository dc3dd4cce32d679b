using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// An element of the tree the XML text parser builds (BuildDOM). It keeps its parent (Ro), its
	/// children (Rk; B adds one, vL removes one, RV removes all), its name (P and z the name as
	/// written, GetName the local name, i the namespace URI), its attribute and namespace lists (drm,
	/// drl), its text (vE appends, vp replaces, Rx reads) and the buffer offsets of its '&lt;' (dro),
	/// of its content (f to T) and of its end (u). RR is its depth (0 for the root), QW its absolute
	/// path and L follows a path from it.
	/// </summary>
	internal sealed class DomNode2
	{
		private readonly DomNode2 parent;
		private readonly ElementName name;
		private readonly ObjectList children = new ObjectList();
		private readonly StringBuilder text = new StringBuilder();
		public ObjectList drm;
		public ObjectList drl;
		public int dro;
		public int f;
		public int T;
		public int u;

		public DomNode2(DomNode2 parent, ElementName name, ObjectList attributes, ObjectList namespaces, int start, int contentStart)
		{
			this.parent = parent;
			this.name = name;
			this.drm = attributes;
			this.drl = namespaces;
			this.dro = start;
			this.f = contentStart;
			this.T = contentStart;
			this.u = contentStart;
		}

		public DomNode2 Ro() { return this.parent; }
		public ObjectList Rk() { return this.children; }
		public void B(DomNode2 child) { this.children.Add(child); }
		public void vL(DomNode2 child) { this.children.Remove(child); }
		public void RV() { this.children.Clear(); }

		public string P() { return this.name.FullName; }
		public string GetName() { return this.name.LocalName; }
		public string i() { return this.name.NamespaceUri; }
		public string z() { return this.name.FullName; }

		public string Rx() { return this.text.ToString(); }
		public void vE(string value) { this.text.Append(value); }

		public void vp(string value)
		{
			this.text.Length = 0;
			this.text.Append(value);
		}

		public int RR()
		{
			int depth = 0;
			for (DomNode2 node = this.parent; node != null; node = node.parent)
			{
				depth++;
			}
			return depth;
		}

		public string QW()
		{
			return DomPath.PathOf(this, n => n.parent, n => n.children, n => n.name.FullName);
		}

		/// <summary>
		/// Follows the path steps left in tokens. An absolute path starts at the root, and its first
		/// step must name the root.
		/// </summary>
		public DomNode2 L(PathSplitter2 tokens, bool absolute)
		{
			DomNode2 node = this;
			if (absolute)
			{
				while (node.parent != null)
				{
					node = node.parent;
				}
				int index;
				if (!node.name.Matches(DomPath.Split(tokens.v(), out index)) || index > 1)
				{
					return null;
				}
			}
			while (node != null && tokens.u())
			{
				node = DomPath.Step(node, tokens.v(), n => n.parent, n => n.children, (n, s) => n.name.Matches(s));
			}
			return node;
		}
	}
}
