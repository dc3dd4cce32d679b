using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>A typed list: W reads a slot, i counts, m removes a slot and returns its item.</summary>
	internal class ItemList<T> : List<T>
	{
		public T W(int index) { return this[index]; }
		public int i() { return this.Count; }

		public T m(int index)
		{
			T item = this[index];
			this.RemoveAt(index);
			return item;
		}
	}
}
