using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// A file opened for random access: "r" reads, "rw" reads and writes (creating the file). A
	/// reads into a buffer (-1 at the end), e writes, u seeks, SetLength cuts the file, G closes.
	/// </summary>
	internal sealed class FileAccessor
	{
		private readonly FileStream stream;

		public FileAccessor(FileHandle file, string mode)
		{
			stream = mode == "r"
				? new FileStream(file.Xp(), FileMode.Open, FileAccess.Read, FileShare.Read)
				: new FileStream(file.Xp(), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		}

		public int A(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
			int read = stream.Read(buffer, offset, count);
			return read > 0 ? read : -1;
		}

		public void e(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public void u(long position)
		{
			stream.Seek(position, SeekOrigin.Begin);
		}

		public void SetLength(long length)
		{
			stream.SetLength(length);
		}

		public void G()
		{
			stream.Dispose();
		}
	}
}
