using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A loaded transaction schema: the root node whose children (A/W) are the segments, loops and
	/// choices of the transaction set, child 0 being its header segment. i is the transaction set
	/// id, O the version, and J/FindSegment look a segment up in the schema's dictionary.
	/// </summary>
	internal class ElementNode : NodeDefinition
	{
		private readonly string version;
		private readonly EdiSchema source;
		private readonly Dictionary<string, SegmentDefinition> segments = new Dictionary<string, SegmentDefinition>();

		public ElementNode(string id, string version) : base(0, id, id)
		{
			this.version = version ?? "";
		}

		/// <summary>
		/// The runtime form of a JSON schema. The loader stores the DocumentType value with SetRelease
		/// and the Release value with SetDocumentType, so the id is read from GetRelease.
		/// </summary>
		public ElementNode(EdiSchema schema) : this(schema.GetRelease(), schema.GetDocumentType())
		{
			source = schema;
			for (int index = 0; index < schema.GetSegmentCount(); index++)
			{
				NodeDefinition node = Convert(schema.GetSegment(index), this);
				if (node != null)
				{
					Add(node);
				}
			}
		}

		public string i()
		{
			return id;
		}

		public string O()
		{
			return version;
		}

		public SegmentDefinition J(string tag)
		{
			if (EdiUtil.i(tag))
			{
				return null;
			}
			SegmentDefinition definition;
			if (!segments.TryGetValue(tag, out definition))
			{
				SegmentDefinition2 entry = source == null ? null : source.FindSegment(tag);
				definition = entry == null ? null : SegmentDefinition.From(entry);
				segments[tag] = definition;
			}
			return definition;
		}

		/// <summary>
		/// The segment at a loop path such as "N1Loop1/N1" (loops by name, then the segment tag; a
		/// choice is looked through), or else the dictionary's segment with the path's last tag.
		/// </summary>
		public SegmentDefinition FindSegment(string path)
		{
			if (EdiUtil.i(path))
			{
				return null;
			}
			string[] parts = path.Split('/');
			NodeDefinition node = this;
			for (int index = 0; index < parts.Length && node != null; index++)
			{
				node = Child(node, parts[index], index == parts.Length - 1 ? 1 : 2);
			}
			return node as SegmentDefinition ?? J(parts[parts.Length - 1]);
		}

		private static NodeDefinition Child(NodeDefinition parent, string name, int kind)
		{
			for (int index = 0; index < parent.A(); index++)
			{
				NodeDefinition child = parent.W(index);
				if (child.J() == kind && (kind == 1 ? child.rd() : child.u()) == name)
				{
					return child;
				}
				if (child.J() == 3)
				{
					NodeDefinition found = Child(child, name, kind);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		private NodeDefinition Convert(LoopDefinition loop, NodeDefinition parent)
		{
			NodeDefinition node;
			if (loop.GetChildCount() == 0)
			{
				SegmentDefinition template = J(loop.K());
				if (template == null)
				{
					throw new ArchiveException(1044, "Invalid schema: segment \"" + loop.K() + "\" is not in the dictionary.");
				}
				node = new SegmentDefinition(template, parent);
			}
			else
			{
				node = loop.IsChoice() ? new NodeDefinition(3, loop.K(), loop.K()) : new LoopDefinition2(loop.K());
				for (int index = 0; index < loop.GetChildCount(); index++)
				{
					node.Add(Convert(loop.GetChild(index), node));
				}
			}
			node.Min = loop.GetMin();
			node.Max = loop.GetMax();
			return node;
		}
	}
}
