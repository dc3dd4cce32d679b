namespace SapHana.Metadata
{
	/// <summary>The file service scripts get as "file.service": the local file system.</summary>
	internal sealed class FileSystemService : DirectoryFileService
	{
	}
}
