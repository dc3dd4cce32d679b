using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>An untyped list: A counts, y reads a slot, J appends another list.</summary>
	internal class ItemList2 : ArrayList
	{
		public int A() { return this.Count; }
		public object y(int index) { return this[index]; }
		public void J(ItemList2 other) { if (other != null) this.AddRange(other); }
	}
}
