using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>
	/// Enumeration in the has-more/next style: aSY tells whether an item is left, aSa returns it and
	/// moves on. It walks a snapshot, so the source may change while it runs.
	/// </summary>
	internal class AttributeEnumerator
	{
		private readonly ArrayList items;
		private int position;

		public AttributeEnumerator(IEnumerable source)
		{
			this.items = new ArrayList();
			if (source != null)
				foreach (object item in source) this.items.Add(item);
		}

		public bool aSY() { return this.position < this.items.Count; }
		public object aSa() { return this.items[this.position++]; }
	}
}
