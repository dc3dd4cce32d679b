namespace SapHana.Metadata
{
	/// <summary>
	/// A segment of a JSON dictionary as read: its tag (L()), description (L(text)), elements (J
	/// counts them, J(element) adds one) and syntax rules (t).
	/// </summary>
	internal class SegmentDefinition2
	{
		private readonly string tag;
		private string description = "";
		private readonly ObjectList elements = new ObjectList();
		private ObjectList rules = new ObjectList();

		public SegmentDefinition2(string tag)
		{
			this.tag = tag;
		}

		public string L()
		{
			return tag;
		}

		public void L(string value)
		{
			description = value ?? "";
		}

		public int J()
		{
			return elements.Count;
		}

		public void J(ElementDefinition element)
		{
			elements.Add(element);
		}

		public void t(ObjectList value)
		{
			rules = value;
		}

		internal ElementDefinition GetElement(int index)
		{
			return (ElementDefinition)elements[index];
		}

		internal ObjectList GetRules()
		{
			return rules;
		}
	}
}
