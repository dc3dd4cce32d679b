using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The pack streams of a 7z archive or folder: L(s) appends, K reads, F appends another list,
	/// v counts, L() tells whether it is empty, J empties it.
	/// </summary>
	internal sealed class PackList
	{
		private readonly List<PackSegment> items = new List<PackSegment>();

		public void L(PackSegment segment) { items.Add(segment); }
		public bool L() { return items.Count == 0; }
		public PackSegment K(int index) { return items[index]; }
		public void F(PackList other) { if (other != null) items.AddRange(other.items); }
		public int v() { return items.Count; }
		public void J() { items.Clear(); }
	}
}
