namespace SapHana.Metadata
{
	/// <summary>
	/// An element of the tree MarkupParser builds: its parent (G), its children (D adds one), its
	/// name, its text (kkh) and the positions of its content (J to t) and end (v). u follows a path
	/// from it.
	/// </summary>
	internal sealed class ElementContext
	{
		private readonly ElementContext parent;
		private readonly QualifiedName name;
		private readonly ValueList children = new ValueList();
		public readonly TextBuilder kkh = new TextBuilder();
		public int J;
		public int t;
		public int v;

		public ElementContext(ElementContext parent, QualifiedName name, ValueList attributes, ValueList namespaces, int start, int contentStart, BaseParser parser, int line)
		{
			this.parent = parent;
			this.name = name;
			this.J = contentStart;
			this.t = contentStart;
			this.v = contentStart;
		}

		public ElementContext G() { return this.parent; }
		public void D(ElementContext child) { this.children.Add(child); }

		/// <summary>
		/// Follows the path parts left in parts. An absolute path starts at the root, and its first
		/// part must name the root.
		/// </summary>
		public ElementContext u(PathSplitter parts, bool absolute)
		{
			ElementContext node = this;
			if (absolute)
			{
				while (node.parent != null)
				{
					node = node.parent;
				}
				int index;
				if (!node.name.MatchesName(DomPath.Split(parts.NextToken(), out index)) || index > 1)
				{
					return null;
				}
			}
			while (node != null && parts.P())
			{
				node = DomPath.Step(node, parts.NextToken(), n => n.parent, n => n.children, (n, part) => n.name.MatchesName(part));
			}
			return node;
		}
	}
}
