using System;
using System.Diagnostics;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Shared state and helpers of the archive components. O is the state: 0 idle, 1 archive
	/// open, 2 writing, 3 extracting; 2 and 3 count as busy. hfd names the archive file, her and
	/// heq are the streams read from and written to instead of it, and with hfa set the data goes
	/// out through u and WriteChunk instead of to files. hfb counts the bytes done of hfc; hen
	/// asks a running operation to stop. Events have no listener here: errors (G) are thrown,
	/// warnings (K) go to the trace, the entry and progress events (D, Qz, pr) change nothing.
	/// </summary>
	internal abstract class ComponentBase
	{
		public static int hev = 65536;

		public static char hex = Path.DirectorySeparatorChar;

		private readonly object owner;

		protected internal bool o;

		protected internal int O;

		protected internal bool hen;

		protected internal bool hep = true;

		protected internal bool het;

		protected internal string hem = "";

		protected internal ContentStream heq;

		protected internal ContentStream her;

		protected internal int hez = 6;

		protected internal bool hfa;

		protected internal long hfb;

		protected internal long hfc;

		protected internal string hfd = "";

		protected internal bool p = true;

		protected internal bool f;

		private bool guiAvailable;

		private bool overwrite;

		private string hashAlgorithm = "";

		protected ComponentBase(object owner)
		{
			this.owner = owner;
		}

		/// <summary>
		/// Entries go to files on disk unless the data is written to the progress event.
		/// </summary>
		protected internal bool k
		{
			get { return !hfa; }
		}

		protected internal bool L()
		{
			return O == 2 || O == 3;
		}

		protected internal void i(int code, string message)
		{
			throw new ArchiveException(code, message);
		}

		/// <summary>
		/// Back to idle, so the archive is read again before the next operation.
		/// </summary>
		protected internal void H()
		{
			O = 0;
		}

		/// <summary>
		/// Rethrows error as an ArchiveException, wrapping any other exception.
		/// </summary>
		protected internal void R(Exception error)
		{
			if (error is ArchiveException)
			{
				throw (ArchiveException)error;
			}
			throw new ArchiveException(error);
		}

		/// <summary>
		/// Sets the archive file name.
		/// </summary>
		public virtual void ExtractTo(string path)
		{
			hfd = path ?? "";
		}

		protected internal string vJ()
		{
			return hfd;
		}

		/// <summary>
		/// Reads the archive from data instead of a file.
		/// </summary>
		protected internal void W(byte[] data)
		{
			her = new ByteArrayInputStream(data);
		}

		/// <summary>
		/// Asks the running operation to stop.
		/// </summary>
		public virtual void CloseAll()
		{
			hen = true;
		}

		/// <summary>
		/// Checks that there is somewhere to write the archive to.
		/// </summary>
		protected internal virtual bool ValidateAll()
		{
			if (hfd.Length == 0 && heq == null && !hfa)
			{
				i(119, "A valid archive filename must be specified.");
			}
			return true;
		}

		protected internal virtual bool CanExtract()
		{
			return false;
		}

		/// <summary>
		/// Lets go of the caller's streams.
		/// </summary>
		public virtual void Close2(bool disposing)
		{
			heq = null;
			her = null;
		}

		protected internal virtual void Reset()
		{
			hen = false;
		}

		/// <summary>
		/// The component's own configuration settings; the base knows none and answers "".
		/// </summary>
		protected internal virtual string GetProperty(ArgumentReader request)
		{
			return "";
		}

		protected internal bool xw()
		{
			return guiAvailable;
		}

		protected internal void pg(bool value)
		{
			guiAvailable = value;
		}

		/// <summary>
		/// WriteToProgressEvent.
		/// </summary>
		protected internal bool vv()
		{
			return hfa;
		}

		protected internal void QR(bool value)
		{
			hfa = value;
		}

		protected internal int vL()
		{
			return hez;
		}

		protected internal void VM(int level)
		{
			hez = level;
		}

		/// <summary>
		/// Overwrite: whether existing files may be replaced.
		/// </summary>
		protected internal void z(bool value)
		{
			overwrite = value;
		}

		public void D(bool value)
		{
			overwrite = value;
		}

		protected internal bool IsOverwrite()
		{
			return overwrite;
		}

		/// <summary>
		/// Whether the running operation was asked to stop.
		/// </summary>
		protected internal bool J()
		{
			return hen;
		}

		/// <summary>
		/// Bytes done so far.
		/// </summary>
		protected internal long F()
		{
			return hfb;
		}

		protected internal void P(long bytesDone)
		{
			hfb = bytesDone;
		}

		/// <summary>
		/// Whether extracted files get the modified time of their entry.
		/// </summary>
		protected internal bool v()
		{
			return hep;
		}

		protected internal string q()
		{
			return hashAlgorithm;
		}

		protected internal void QW(string value)
		{
			hashAlgorithm = value ?? "";
		}

		/// <summary>
		/// Paths compare with case unless the platform's file names ignore it.
		/// </summary>
		protected internal bool B()
		{
			return !(OperatingSystem.IsWindows() || OperatingSystem.IsMacOS());
		}

		/// <summary>
		/// The path with local separators.
		/// </summary>
		protected internal string Ro(string path)
		{
			return path.Replace('/', hex).Replace('\\', hex);
		}

		/// <summary>
		/// The path with the '/' separators of archive entry names.
		/// </summary>
		protected internal string RQ(string path)
		{
			return path.Replace('\\', '/');
		}

		private static int LastSeparator(string path)
		{
			return Math.Max(path.LastIndexOf('/'), path.LastIndexOf('\\'));
		}

		/// <summary>
		/// The part after the last separator: "dir/a.txt" gives "a.txt".
		/// </summary>
		protected internal string RV(string path)
		{
			return path.Substring(LastSeparator(path) + 1);
		}

		/// <summary>
		/// The folder part with its separator: "dir/a.txt" gives "dir/", "a.txt" gives "".
		/// </summary>
		protected internal string RR(string path)
		{
			return path.Substring(0, LastSeparator(path) + 1);
		}

		/// <summary>
		/// The path without trailing separators, so that RV gives a folder's own name.
		/// </summary>
		protected internal string Rk(string path)
		{
			string trimmed = path.TrimEnd('/', '\\');
			return trimmed.Length == 0 ? path : trimmed;
		}

		/// <summary>
		/// Creates the folders that fileName goes in.
		/// </summary>
		protected internal void QP(string fileName)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
			if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
			{
				Directory.CreateDirectory(folder);
			}
		}

		/// <summary>
		/// The DOS attributes of a file: 1 read-only, 2 hidden, 4 system, 16 directory, 32 archive.
		/// </summary>
		protected internal int K(FileHandle file, bool isDirectory)
		{
			int attributes = isDirectory ? 16 : 0;
			string path = file.Xp();
			if (File.Exists(path) || Directory.Exists(path))
			{
				attributes |= (int)File.GetAttributes(path) & 0x37;
			}
			return attributes;
		}

		/// <summary>
		/// Sets the read-only, hidden, system and archive attributes of a file from DOS attributes.
		/// </summary>
		protected internal void P(FileHandle file, int attributes)
		{
			string path = file.Xp();
			if (!File.Exists(path))
			{
				return;
			}
			FileAttributes kept = File.GetAttributes(path) & ~(FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System | FileAttributes.Archive);
			File.SetAttributes(path, kept | (FileAttributes)(attributes & 0x27));
		}

		/// <summary>
		/// Copies input to output, or, without output, to the file fileName (through the progress
		/// event when entries do not go to disk). An existing file is kept unless overwrite is
		/// set, and then false is returned. The modified time (milliseconds since 1970) is set
		/// when hep is on. The extractors pass the entry's index as the fifth argument and set
		/// attributes themselves, so it sets none.
		/// </summary>
		protected internal bool K(string fileName, string entryName, ContentStream input, long modifiedTime, int index, bool append, ContentStream output)
		{
			byte[] buffer = new byte[hev];
			int read;
			if (output != null || !k || fileName.Length == 0)
			{
				while (!hen && (read = input.Read(buffer, 0, hev)) > 0)
				{
					if (output != null)
					{
						output.Write(buffer, 0, read);
					}
					hfb += read;
					u(buffer, read, entryName, hfb);
				}
				return true;
			}
			if (File.Exists(fileName) && !overwrite && !append)
			{
				return false;
			}
			QP(fileName);
			using (FileStream file = new FileStream(fileName, append ? FileMode.Append : FileMode.Create, FileAccess.Write))
			{
				while (!hen && (read = input.Read(buffer, 0, hev)) > 0)
				{
					file.Write(buffer, 0, read);
					hfb += read;
					u(null, 0, fileName, hfb);
				}
			}
			FileHandle handle = new FileHandle(fileName);
			if (hep && modifiedTime > 0)
			{
				handle.G(modifiedTime);
			}
			return true;
		}

		/// <summary>
		/// The progress event: with data (length bytes of it) when the data is written to the
		/// progress event, and the percentage of hfc done.
		/// </summary>
		protected internal void u(byte[] data, int length, string fileName, long bytesDone)
		{
			byte[] chunk = new byte[data == null || !hfa ? 0 : length];
			if (chunk.Length > 0)
			{
				Buffer.BlockCopy(data, 0, chunk, 0, length);
			}
			int percent = hfc > 0 ? (int)Math.Min(100L, bytesDone * 100L / hfc) : 0;
			WriteChunk(chunk, fileName, bytesDone, percent);
		}

		/// <summary>
		/// Receives the progress event; subclasses that collect the data override it.
		/// </summary>
		protected internal virtual void WriteChunk(byte[] data, string name, long size, int mode)
		{
		}

		/// <summary>
		/// The error event. With no listener the error stops the operation.
		/// </summary>
		protected internal void G(string message, int code, int index, string path)
		{
			throw new ArchiveException(code, message);
		}

		/// <summary>
		/// The warning event, written to the trace.
		/// </summary>
		protected internal void K(string message, int code, int index, string path, bool skipped)
		{
			Trace.TraceWarning("{0} ({1}) [{2}] {3}", message, code, index, path);
		}

		/// <summary>
		/// The entry-start event; a listener could set skip[0].
		/// </summary>
		protected internal void D(int index, bool[] skip)
		{
		}

		/// <summary>
		/// The entry-end event.
		/// </summary>
		protected internal void Qz(int index)
		{
		}

		/// <summary>
		/// The progress tick raised while copying.
		/// </summary>
		protected internal void pr(int percent)
		{
		}
	}
}
