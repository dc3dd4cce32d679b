using SapHana.Metadata;

/// <summary>
/// The folders of a 7z archive, in archive order: i gives the folder at an index.
/// </summary>
internal sealed class FolderList : IOutStreamSetup
{
	public Folder i(int index)
	{
		return (Folder)e[index];
	}
}
