using System;
using System.Collections.Generic;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The file service with folder operations: gj tells whether a path exists, gM whether it is
	/// a "file" or a "dir", gY creates a folder (with its parents), pS copies a file, pc lists a
	/// folder's entries matching a mask ("file", "dir" or "all" of them) and ga deletes a file or
	/// an empty folder. The second text argument of gj, gM and ga is kept for the service's
	/// options and not used by the local file system.
	/// </summary>
	internal class DirectoryFileService : FileService
	{
		public bool gj(string path, string options)
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public string gM(string path, string options)
		{
			return Directory.Exists(path) ? "dir" : "file";
		}

		public void gY(string path, string options)
		{
			Directory.CreateDirectory(path);
		}

		/// <summary>Copies a file; with "f" in the options, missing folders of the target are made.</summary>
		public void pS(string source, string destination, string options)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(destination));
			if ((options ?? "").IndexOf('f') >= 0 && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
			File.Copy(source, destination, true);
		}

		public FileEntry[] pc(string path, string mask, string kind)
		{
			if (!Directory.Exists(path))
			{
				throw new DirectoryNotFoundException("The folder " + path + " does not exist.");
			}
			string pattern = string.IsNullOrEmpty(mask) ? "*" : mask;
			List<FileEntry> entries = new List<FileEntry>();
			if (kind == "dir" || kind == "all")
			{
				foreach (string folder in Directory.GetDirectories(path, pattern))
				{
					entries.Add(new FileEntry { h = Path.GetFileName(folder), W = folder, X = "dir" });
				}
			}
			if (kind == "file" || kind == "all")
			{
				foreach (string file in Directory.GetFiles(path, pattern))
				{
					entries.Add(new FileEntry { h = Path.GetFileName(file), W = file, X = "file" });
				}
			}
			return entries.ToArray();
		}

		public void ga(string path, string options)
		{
			if (Directory.Exists(path))
			{
				Directory.Delete(path, false);
			}
			else
			{
				File.Delete(path);
			}
		}
	}
}
