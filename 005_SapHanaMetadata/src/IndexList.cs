using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A list of indexes (or, for the metadata reader, of IndexInfo rows). L(i) appends, P reads an
	/// index, m tells whether an index is present, F appends another list, v counts, L() tells
	/// whether the list is empty, J empties it.
	/// </summary>
	internal class IndexList
	{
		private readonly List<object> items = new List<object>();

		public void AddItem(object item) { this.items.Add(item); }
		public void L(int index) { this.items.Add(index); }
		public bool L() { return this.items.Count == 0; }
		public int P(int position) { return (int)this.items[position]; }
		public bool m(int index) { return this.items.Contains(index); }
		public void F(IndexList other) { if (other != null) this.items.AddRange(other.items); }
		public void J() { this.items.Clear(); }
		public int v() { return this.items.Count; }
		public IndexInfo[] ToArray() { return this.items.ConvertAll(item => (IndexInfo)item).ToArray(); }
	}
}
