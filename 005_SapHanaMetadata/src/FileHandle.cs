using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// A path on the local file system, file or directory, that may not exist yet. Times are
	/// milliseconds since 1970-01-01 UTC; a missing file has length and time 0.
	/// </summary>
	internal sealed class FileHandle
	{
		private static readonly Random random = new Random();

		private readonly string path;

		public FileHandle(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// The absolute path.
		/// </summary>
		public string Xp()
		{
			return Path.GetFullPath(path);
		}

		/// <summary>
		/// The absolute path, used to compare two handles.
		/// </summary>
		public string XS()
		{
			return Path.GetFullPath(path);
		}

		/// <summary>
		/// The folder that holds the file.
		/// </summary>
		public string X()
		{
			return Path.GetDirectoryName(Path.GetFullPath(path));
		}

		public FileHandle XI()
		{
			return new FileHandle(Xp());
		}

		/// <summary>
		/// Names of the entries of a directory, or null when this is not a directory.
		/// </summary>
		public string[] XJ()
		{
			if (!Directory.Exists(path))
			{
				return null;
			}
			string[] entries = Directory.GetFileSystemEntries(path);
			for (int index = 0; index < entries.Length; index++)
			{
				entries[index] = Path.GetFileName(entries[index]);
			}
			Array.Sort(entries, StringComparer.Ordinal);
			return entries;
		}

		public bool C()
		{
			return File.Exists(path) || Directory.Exists(path);
		}

		public bool Exists()
		{
			return C();
		}

		public bool XV()
		{
			return Directory.Exists(path);
		}

		/// <summary>
		/// Creates the directory and any missing parents; false when it could not be created.
		/// </summary>
		public bool XC()
		{
			try
			{
				Directory.CreateDirectory(path);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public long y()
		{
			return File.Exists(path) ? new FileInfo(path).Length : 0L;
		}

		public long Length()
		{
			return y();
		}

		public long D()
		{
			if (!C())
			{
				return 0L;
			}
			return new DateTimeOffset(File.GetLastWriteTimeUtc(path)).ToUnixTimeMilliseconds();
		}

		public long GetLastModified()
		{
			return D();
		}

		public bool G(long time)
		{
			try
			{
				DateTime utc = DateTimeOffset.FromUnixTimeMilliseconds(time).UtcDateTime;
				if (Directory.Exists(path))
				{
					Directory.SetLastWriteTimeUtc(path, utc);
				}
				else
				{
					File.SetLastWriteTimeUtc(path, utc);
				}
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool SetLastModified(long time)
		{
			return G(time);
		}

		/// <summary>
		/// Deletes the file, or the directory when it is empty; false when nothing was deleted.
		/// </summary>
		public bool J()
		{
			try
			{
				if (File.Exists(path))
				{
					File.Delete(path);
					return true;
				}
				if (Directory.Exists(path))
				{
					Directory.Delete(path, false);
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		public bool Delete()
		{
			return J();
		}

		public static Stream J(string path, FileMode mode, FileAccess access, FileShare share)
		{
			return new FileStream(path, mode, access, share);
		}

		/// <summary>
		/// Creates a new empty file named prefix, a random number and suffix in directory.
		/// </summary>
		public static FileHandle D(string prefix, string suffix, FileHandle directory)
		{
			string folder = directory == null ? Path.GetTempPath() : directory.path;
			while (true)
			{
				int number;
				lock (random)
				{
					number = random.Next();
				}
				string name = Path.Combine(folder, prefix + number + (suffix ?? ".tmp"));
				try
				{
					new FileStream(name, FileMode.CreateNew, FileAccess.Write).Dispose();
					return new FileHandle(name);
				}
				catch (IOException) when (File.Exists(name))
				{
				}
			}
		}

		public static FileHandle G(string prefix, string suffix)
		{
			return D(prefix, suffix, null);
		}
	}
}
