namespace SapHana.Metadata
{
	/// <summary>
	/// Makes the nodes of an interchange tree: P for an envelope or segment node of a segment, K
	/// for a loop named by its id, H for a node with no segment (the root).
	/// </summary>
	internal class NodeFactory
	{
		public EdiNode P(int kind, EdiSegment segment)
		{
			return new EdiNode(kind, KindName(kind, segment.GetDisplayName()), segment);
		}

		public EdiNode K(int kind, string name)
		{
			return new EdiNode(kind, name, null);
		}

		public EdiNode H(int kind)
		{
			return new EdiNode(kind, KindName(kind, ""), null);
		}

		private static string KindName(int kind, string name)
		{
			switch (kind)
			{
				case 3: return "Interchange";
				case 4: return "FunctionalGroup";
				case 5: return "TransactionSet";
				case 6: return "root";
				default: return name;
			}
		}
	}
}
