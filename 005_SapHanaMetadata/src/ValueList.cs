using System.Collections;

namespace SapHana.Metadata
{
	/// <summary>
	/// An untyped list also used as a stack. H counts, reads (H(i)) or overwrites (H(x, i)) a slot;
	/// O inserts (O(x, i)) or removes (O(i)); u pushes, s peeks at the last item, X tells whether it is empty,
	/// P enumerates the items.
	/// </summary>
	internal class ValueList : ArrayList
	{
		public ValueList()
		{
		}

		public ValueList(ValueList source)
		{
			if (source != null) this.AddRange(source);
		}

		public void G(int index) { this.RemoveAt(index); }
		public int H() { return this.Count; }
		public object H(int index) { return this[index]; }
		public void H(object item, int index) { this[index] = item; }
		public object i(int index) { return this[index]; }
		public void O(object item, int index) { this.Insert(index, item); }
		public void O(int index) { this.RemoveAt(index); }
		public object s() { return this.Count == 0 ? null : this[this.Count - 1]; }
		public void u(object item) { this.Add(item); }
		public void v(int index, object item) { this[index] = item; }
		public bool X() { return this.Count == 0; }
		public AttributeEnumerator P() { return new AttributeEnumerator(this); }
	}
}
