using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// The bind pairs of a 7z folder, which join a coder's output stream to another's input: L
	/// appends, H reads, v counts, J empties.
	/// </summary>
	internal sealed class BindOffsetList
	{
		private readonly List<BindPair> items = new List<BindPair>();

		public void L(BindPair pair) { items.Add(pair); }
		public BindPair H(int index) { return items[index]; }
		public int v() { return items.Count; }
		public void J() { items.Clear(); }
	}
}
