using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// A file or folder path and what the file system says about it: J the path, G the file name,
	/// H the parent folder, W the absolute form, L whether it exists, C whether it is a folder, Hr
	/// whether it is a readable file, t the last write time (ms since 1970, 0 when missing), HY the
	/// files of a folder; B is the path separator.
	/// </summary>
	internal class FileInfoReader
	{
		private readonly string path;

		public FileInfoReader(string path)
		{
			this.path = path ?? "";
		}

		public static char B() { return Path.DirectorySeparatorChar; }

		public string J() { return this.path; }
		public string G() { return Path.GetFileName(this.path); }
		public string H() { return Path.GetDirectoryName(this.path) ?? ""; }
		public FileInfoReader W() { return new FileInfoReader(Path.GetFullPath(this.path)); }
		public bool L() { return File.Exists(this.path) || Directory.Exists(this.path); }
		public bool C() { return Directory.Exists(this.path); }

		public bool Hr()
		{
			try
			{
				using (new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public long t()
		{
			FileInfo info = new FileInfo(this.path);
			return info.Exists ? new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds() : 0L;
		}

		public string[] HY() { return Directory.Exists(this.path) ? Directory.GetFiles(this.path) : null; }
	}
}
