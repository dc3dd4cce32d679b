using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A node of a transaction schema: J is its kind (0 the transaction set, 1 a segment, 2 a loop,
	/// 3 a choice), rd its id or tag, u its name, A/W its children. Min and Max are the times it
	/// may occur at its place (a Max of 0 or less means no limit).
	/// </summary>
	internal class NodeDefinition
	{
		private readonly int kind;
		private readonly List<NodeDefinition> children = new List<NodeDefinition>();
		protected string id;
		protected string name;
		public int Min;
		public int Max = 1;

		public NodeDefinition(int kind, string id, string name)
		{
			this.kind = kind;
			this.id = id ?? "";
			this.name = EdiUtil.i(name) ? this.id : name;
		}

		public int J()
		{
			return kind;
		}

		public string rd()
		{
			return id;
		}

		public string u()
		{
			return name;
		}

		public int A()
		{
			return children.Count;
		}

		public NodeDefinition W(int index)
		{
			return children[index];
		}

		internal void Add(NodeDefinition child)
		{
			children.Add(child);
		}

		/// <summary>Whether a segment with this tag can start this node.</summary>
		internal bool StartsWith(string tag)
		{
			if (kind == 1)
			{
				return EdiUtil.i(id, tag);
			}
			if (kind == 3)
			{
				foreach (NodeDefinition child in children)
				{
					if (child.StartsWith(tag))
					{
						return true;
					}
				}
				return false;
			}
			return children.Count > 0 && children[0].StartsWith(tag);
		}
	}
}
