namespace SapHana.Metadata
{
	/// <summary>
	/// An element of the tree XmlParser builds (BuildDOM), also the node a script directive is read
	/// from. It keeps its parent (D; u sets it), its children (G adds one), its name (K the name as
	/// written, i the local name), its attribute and namespace lists (Y, kbp), its text (T), the
	/// parser that read it with the document's paths (kby), its line (kbu), the character positions
	/// of its content (kbs to kbt) and end (kbr), and a value a directive may store on it (kbx). s
	/// is its absolute path and L follows a path from it.
	/// </summary>
	internal sealed class DomNode
	{
		private DomNode parent;
		private readonly QualifiedNameInfo name;
		private readonly ValueList children = new ValueList();
		public readonly TextBuilder T = new TextBuilder();
		public ValueList Y;
		public ValueList kbp;
		public ParserBase kby;
		public int kbu;
		public int kbs;
		public int kbt;
		public int kbr;
		public object kbx;

		public DomNode(DomNode parent, QualifiedNameInfo name, ValueList attributes, ValueList namespaces, int start, int contentStart, ParserBase parser, int line)
		{
			this.parent = parent;
			this.name = name;
			this.Y = attributes;
			this.kbp = namespaces;
			this.kbs = contentStart;
			this.kbt = contentStart;
			this.kbr = contentStart;
			this.kby = parser;
			this.kbu = line;
		}

		public DomNode D() { return this.parent; }
		public void u(DomNode node) { this.parent = node; }
		public void G(DomNode child) { this.children.Add(child); }
		public string K() { return this.name.QualifiedName; }
		public string i() { return this.name.LocalName; }

		public string s()
		{
			return DomPath.PathOf(this, n => n.parent, n => n.children, n => n.name.QualifiedName);
		}

		/// <summary>
		/// Follows the path parts left in paths. An absolute path starts at the root, and its first
		/// part must name the root.
		/// </summary>
		public DomNode L(PathSplitter paths, bool absolute)
		{
			DomNode node = this;
			if (absolute)
			{
				while (node.parent != null)
				{
					node = node.parent;
				}
				int index;
				if (!node.name.MatchesName(DomPath.Split(paths.NextToken(), out index)) || index > 1)
				{
					return null;
				}
			}
			while (node != null && paths.P())
			{
				node = DomPath.Step(node, paths.NextToken(), n => n.parent, n => n.children, (n, part) => n.name.MatchesName(part));
			}
			return node;
		}
	}
}
