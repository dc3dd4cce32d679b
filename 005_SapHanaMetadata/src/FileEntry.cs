namespace SapHana.Metadata
{
	/// <summary>An entry of a folder listing: h its name, W its full path, X its kind ("file" or "dir").</summary>
	internal sealed class FileEntry
	{
		public string h = "";
		public string W = "";
		public string X = "";
	}
}
