using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// A cache file being recorded: the output goes to a temporary file next to it, which replaces
	/// the cache file only when the recording is committed, so readers never see half a file.
	/// </summary>
	internal sealed class CacheFile
	{
		private readonly string path;
		private readonly string temporaryPath;

		public CacheFile(string path, ExecutionContext context)
		{
			this.path = path;
			this.temporaryPath = path + ".tmp";
		}

		public Stream OpenForRecording()
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(this.path));
			Directory.CreateDirectory(folder);
			return new FileStream(this.temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None);
		}

		public void Commit()
		{
			File.Move(this.temporaryPath, this.path, true);
		}
	}
}
