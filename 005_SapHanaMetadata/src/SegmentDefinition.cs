using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A segment of the runtime schema: its tag (rd), name (u), element definitions (Ng counts
	/// them, L reads one, null past the end), the loop it stands in (n) and its syntax rules,
	/// which U checks against a read segment.
	/// </summary>
	internal class SegmentDefinition : NodeDefinition
	{
		private readonly List<ElementDefinition> elements = new List<ElementDefinition>();
		private ObjectList rules = new ObjectList();
		private NodeDefinition parent;

		public SegmentDefinition(string tag) : base(1, tag, tag)
		{
		}

		/// <summary>The same segment placed in a schema: shares the elements, has its own place.</summary>
		internal SegmentDefinition(SegmentDefinition template, NodeDefinition parent) : base(1, template.rd(), template.u())
		{
			elements = template.elements;
			rules = template.rules;
			this.parent = parent;
		}

		public int Ng()
		{
			return elements.Count;
		}

		public int GetElementCount()
		{
			return elements.Count;
		}

		public ElementDefinition L(int index)
		{
			return index >= 0 && index < elements.Count ? elements[index] : null;
		}

		public NodeDefinition n()
		{
			return parent;
		}

		internal void AddElement(ElementDefinition element)
		{
			elements.Add(element);
		}

		internal void SetRules(ObjectList value)
		{
			rules = value ?? new ObjectList();
		}

		/// <summary>Reports each syntax rule of the segment that the segment breaks.</summary>
		public void U(SegmentBase segment, int position, string segmentId, int elementIndex, int line, int column, ErrorReporter reporter)
		{
			foreach (object item in rules)
			{
				SyntaxRule rule = (SyntaxRule)item;
				string message = rule.Check(segment.IsElementPresent);
				if (message != null)
				{
					reporter.l(rule.e() == 1 || rule.e() == 4 ? 14 : 10, "Segment " + segmentId + ": " + message, position, segmentId, "000", "8", rule.e() == 1 || rule.e() == 4 ? "10" : "2", elementIndex, line, column);
				}
			}
		}

		/// <summary>The runtime form of a segment read from a JSON dictionary.</summary>
		internal static SegmentDefinition From(SegmentDefinition2 source)
		{
			SegmentDefinition target = new SegmentDefinition(source.L());
			for (int index = 0; index < source.J(); index++)
			{
				target.AddElement(FieldDefinition.From(source.GetElement(index)));
			}
			target.SetRules(source.GetRules());
			return target;
		}
	}
}
