using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// Data blocks a 7z header refers to as "external" by index: i gives the block, v counts them.
	/// The reader adds none, so an external reference is reported as invalid.
	/// </summary>
	internal sealed class ExternalBufferList
	{
		private readonly List<byte[]> items = new List<byte[]>();

		public byte[] i(int index) { return items[index]; }
		public int v() { return items.Count; }
	}
}
