namespace SapHana.Metadata
{
	/// <summary>
	/// A position in a transaction schema while segments are matched: the container node being
	/// walked, the index of the current child in it and how often that child has been used. Sq
	/// goes into the current child, SB back to the parent cursor, Su to the next child. q(segment)
	/// tells whether the current child (a segment, or a loop starting with it) matches; a choice
	/// never matches directly, its alternatives are tried through Sq.
	/// </summary>
	internal class SchemaCursor
	{
		private readonly SchemaCursor parent;
		private readonly NodeDefinition container;
		private int index;
		private int uses;

		public SchemaCursor(SchemaCursor parent, NodeDefinition container, int index)
		{
			this.parent = parent;
			this.container = container;
			this.index = index;
		}

		private NodeDefinition Current
		{
			get { return index < container.A() ? container.W(index) : null; }
		}

		public bool q(EdiSegment segment)
		{
			NodeDefinition node = Current;
			return node != null && node.J() != 3 && node.StartsWith(segment.GetSegmentId());
		}

		/// <summary>The container is a loop, so leaving it closes that loop.</summary>
		public bool q()
		{
			return container.J() == 2;
		}

		/// <summary>The container is a choice: its alternatives are not each required.</summary>
		public bool B()
		{
			return container.J() == 3;
		}

		public bool e()
		{
			return Current != null && Current.J() == 2;
		}

		public bool H()
		{
			return Current != null && Current.J() == 3;
		}

		public string v()
		{
			return Current == null ? "" : Current.u();
		}

		public string m()
		{
			return Current == null ? "" : Current.u();
		}

		public string u()
		{
			return Current == null ? "" : Current.u();
		}

		public int W()
		{
			return Current == null ? 0 : Current.Max;
		}

		public int Si()
		{
			return uses;
		}

		public SegmentDefinition A()
		{
			return Current as SegmentDefinition;
		}

		public SchemaCursor Sq()
		{
			return new SchemaCursor(this, Current, 0);
		}

		public SchemaCursor SB()
		{
			return parent;
		}

		public bool Su()
		{
			if (index + 1 >= container.A())
			{
				return false;
			}
			index++;
			uses = 0;
			return true;
		}

		public void X()
		{
			uses++;
		}

		public void i()
		{
			uses++;
		}

		/// <summary>Reports the current node when it is being passed over without its required uses.</summary>
		public void i(ErrorReporter reporter, int position, EdiSegment segment)
		{
			NodeDefinition node = Current;
			if (reporter == null || node == null || uses >= node.Min)
			{
				return;
			}
			string kind = node.J() == 1 ? "Segment " : node.J() == 2 ? "Loop " : "Choice ";
			reporter.l(10, kind + node.u() + " is required, but it's missing.", position, segment.GetSegmentId(), "000", "3", "3", 0, segment.GetStartOffset(0), segment.GetEndOffset(0));
		}

		/// <summary>Reports the current node when it has been used more often than it may be.</summary>
		public void i(ErrorReporter reporter, int position, string segmentId, int line, int column)
		{
			NodeDefinition node = Current;
			if (reporter == null || node == null || node.Max <= 0 || uses <= node.Max)
			{
				return;
			}
			bool loop = node.J() != 1;
			reporter.l(14, (loop ? "Loop " : "Segment ") + node.u() + " occurs " + uses + " times, more than the maximum of " + node.Max + ".", position, segmentId, "000", "3", loop ? "4" : "5", 0, line, column);
		}
	}
}
