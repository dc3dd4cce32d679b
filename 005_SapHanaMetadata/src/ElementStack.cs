namespace SapHana.Metadata
{
	/// <summary>
	/// The elements the XML writer has open, innermost last: O(x) pushes, O() pops, u() is the
	/// innermost and u(level) the one level steps further out, v counts, H tells whether it is empty
	/// and i clears.
	/// </summary>
	internal sealed class ElementStack
	{
		private readonly ObjectList items = new ObjectList();

		public bool H() { return this.items.Count == 0; }
		public int v() { return this.items.Count; }
		public void O(object element) { this.items.Add(element); }
		public void i() { this.items.Clear(); }

		public object O()
		{
			object top = this.u();
			if (top != null)
			{
				this.items.RemoveAt(this.items.Count - 1);
			}
			return top;
		}

		public object u()
		{
			return this.items.Count == 0 ? null : this.items[this.items.Count - 1];
		}

		public object u(int level)
		{
			return this.items[this.items.Count - 1 - level];
		}
	}
}
