using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>The file entries of an archive: L adds, H reads, v counts, J empties.</summary>
	internal class EntryTable : List<FileTimeInfo>
	{
		public FileTimeInfo H(int index) { return this[index]; }
		public void J() { this.Clear(); }
		public void L(FileTimeInfo entry) { this.Add(entry); }
		public int v() { return this.Count; }
	}
}
