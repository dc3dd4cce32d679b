using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The file access scripts are given as the "file.service": files of the local file system,
	/// opened as ReadableStream. Open modes: r read, w write, + append, f create missing folders.
	/// </summary>
	internal class FileService
	{
		/// <summary>The last write time of the file or folder, in ms since 1970; FileNotFoundException when it is missing.</summary>
		public virtual long ZI(string path)
		{
			FileInfoReader info = new FileInfoReader(path);
			if (!info.L())
			{
				throw new FileNotFoundException("File not found: " + path, path);
			}
			return info.C() ? new DateTimeOffset(Directory.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds() : info.t();
		}

		/// <summary>The file name part of the path.</summary>
		public virtual string Zx(string path)
		{
			return Path.GetFileName(path);
		}

		/// <summary>Opens the file to write; truncate empties an existing file.</summary>
		public virtual object Ta(string path, string mode, bool truncate)
		{
			return Open(path, mode, truncate);
		}

		/// <summary>Opens the file in the mode given.</summary>
		public virtual object Tb(string path, string mode, bool truncate)
		{
			return Open(path, mode, truncate);
		}

		private static ReadableStream Open(string path, string mode, bool truncate)
		{
			mode = mode ?? "r";
			if (mode.IndexOf('w') < 0)
			{
				return new ReadableStream(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			}
			string folder = Path.GetDirectoryName(Path.GetFullPath(path));
			if (mode.IndexOf('f') >= 0 && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			FileMode fileMode = mode.IndexOf('+') >= 0 && !truncate ? FileMode.Append : FileMode.Create;
			return new ReadableStream(new FileStream(path, fileMode, FileAccess.Write, FileShare.Read));
		}
	}
}
