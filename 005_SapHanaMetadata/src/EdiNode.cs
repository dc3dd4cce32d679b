using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// A node of the tree an interchange read builds: its kind (rg: 1 segment, 2 loop, 3
	/// interchange, 4 functional group, 5 transaction set, 6 root), its segment (rU), parent (G),
	/// first child (rx) and next sibling (u). rk is the name it is shown and found under, ro the
	/// segment tag. Up appends a child; lp appends one and, in mode 1, first drops the children of
	/// the same kind so only the latest is kept. i walks a path of names ("N1", "N1[2]", "..")
	/// and v gives the node's own absolute path.
	/// </summary>
	internal class EdiNode
	{
		private readonly int kind;
		private readonly string name;
		private readonly EdiSegment segment;
		private EdiNode parent;
		private EdiNode firstChild;
		private EdiNode next;

		public EdiNode(int kind, string name, EdiSegment segment)
		{
			this.kind = kind;
			this.name = name ?? "";
			this.segment = segment;
		}

		public int rg()
		{
			return kind;
		}

		public string rk()
		{
			return name;
		}

		public string ro()
		{
			return segment == null ? "" : segment.GetSegmentId();
		}

		public EdiSegment rU()
		{
			return segment;
		}

		public EdiNode G()
		{
			return parent;
		}

		public EdiNode rx()
		{
			return firstChild;
		}

		public EdiNode u()
		{
			return next;
		}

		public void Up(EdiNode child)
		{
			child.parent = this;
			child.next = null;
			if (firstChild == null)
			{
				firstChild = child;
				return;
			}
			EdiNode last = firstChild;
			while (last.next != null)
			{
				last = last.next;
			}
			last.next = child;
		}

		public void lp(EdiNode child, int mode)
		{
			if (mode == 1)
			{
				EdiNode previous = null;
				for (EdiNode node = firstChild; node != null; node = node.next)
				{
					if (node.kind == child.kind)
					{
						if (previous == null)
						{
							firstChild = node.next;
						}
						else
						{
							previous.next = node.next;
						}
					}
					else
					{
						previous = node;
					}
				}
			}
			Up(child);
		}

		public EdiNode i(LineReader path, bool absolute)
		{
			EdiNode node = this;
			if (absolute)
			{
				string first = path.u();
				if (first != name)
				{
					return null;
				}
			}
			while (node != null && path.H())
			{
				string step = path.u();
				if (step == ".")
				{
					continue;
				}
				if (step == "..")
				{
					node = node.parent;
					continue;
				}
				int wanted = 1;
				int open = step.IndexOf('[');
				if (open > 0 && step.EndsWith("]"))
				{
					if (!int.TryParse(step.Substring(open + 1, step.Length - open - 2), NumberStyles.Integer, CultureInfo.InvariantCulture, out wanted) || wanted < 1)
					{
						return null;
					}
					step = step.Substring(0, open);
				}
				EdiNode found = null;
				for (EdiNode child = node.firstChild; child != null && found == null; child = child.next)
				{
					if (child.name == step && --wanted == 0)
					{
						found = child;
					}
				}
				node = found;
			}
			return node;
		}

		public string v()
		{
			if (parent == null)
			{
				return "";
			}
			int position = 0;
			for (EdiNode sibling = parent.firstChild; sibling != null; sibling = sibling.next)
			{
				if (sibling.name == name)
				{
					position++;
				}
				if (sibling == this)
				{
					break;
				}
			}
			return parent.v() + "/" + name + "[" + position.ToString(CultureInfo.InvariantCulture) + "]";
		}
	}
}
