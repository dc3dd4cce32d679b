using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The coder descriptions of a 7z folder: L appends, A reads, v counts, J empties.
	/// </summary>
	internal sealed class CoderInfoList
	{
		private readonly List<CoderInfo> items = new List<CoderInfo>();

		public void L(CoderInfo info) { items.Add(info); }
		public CoderInfo A(int index) { return items[index]; }
		public int v() { return items.Count; }
		public void J() { items.Clear(); }
	}
}
