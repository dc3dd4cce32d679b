using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>
	/// An untyped list (ArrayList) with the position-first helpers its callers use: MT inserts, u reads a slot,
	/// SetAt/v overwrite a slot, Truncate cuts the list, D tells whether it is empty.
	/// </summary>
	internal class ObjectList : ArrayList
	{
		public bool D() { return this.Count == 0; }
		public object u(int index) { return this[index]; }
		public void MT(object item, int index) { this.Insert(index, item); }
		public void RemoveItem(object item) { this.Remove(item); }
		public void SetAt(object item, int index) { this[index] = item; }
		public void v(object item, int index) { this[index] = item; }

		public void Truncate(int count)
		{
			if (count < this.Count) this.RemoveRange(count, this.Count - count);
		}
	}
}
