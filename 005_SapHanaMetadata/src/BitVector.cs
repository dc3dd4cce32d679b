using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A list of flags: L(b) appends, O reads (false past the end), u sets (growing the list), v counts,
	/// L() tells whether it is empty, J empties it.
	/// </summary>
	internal class BitVector
	{
		private readonly List<bool> bits = new List<bool>();

		public void L(bool value) { this.bits.Add(value); }
		public bool L() { return this.bits.Count == 0; }
		public bool O(int index) { return index >= 0 && index < this.bits.Count && this.bits[index]; }

		public void u(int index, bool value)
		{
			while (this.bits.Count <= index) this.bits.Add(false);
			this.bits[index] = value;
		}

		public void J() { this.bits.Clear(); }
		public int v() { return this.bits.Count; }
	}
}
