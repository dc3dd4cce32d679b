namespace SapHana.Metadata
{
	/// <summary>One entry of a directory listing: the raw line and the parsed name, kind, size and date.</summary>
	internal sealed class DirEntry
	{
		public readonly string Line;
		public readonly string Name;
		public readonly bool IsDir;
		public readonly bool IsSymlink;
		public readonly long Size;
		public readonly string Date;

		public DirEntry(string line, string name, bool isDir, bool isSymlink, long size, string date)
		{
			Line = line;
			Name = name;
			IsDir = isDir;
			IsSymlink = isSymlink;
			Size = size;
			Date = date;
		}
	}
}
