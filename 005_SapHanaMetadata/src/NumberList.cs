using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>A list of 64-bit numbers: L(n) appends, C reads, v counts, F appends another list, L() tells whether it is empty, J empties it.</summary>
	internal class NumberList
	{
		private readonly List<long> items = new List<long>();

		public void L(long value) { this.items.Add(value); }
		public bool L() { return this.items.Count == 0; }
		public long C(int index) { return this.items[index]; }
		public void F(NumberList other) { if (other != null) this.items.AddRange(other.items); }
		public void J() { this.items.Clear(); }
		public int v() { return this.items.Count; }
	}
}
