using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads a file from its start: H reads up to count bytes into a buffer and returns how many
	/// were read (0 at the end), aMw closes the file. It is also usable where a ReadableStream is
	/// expected; both read the same open file.
	/// </summary>
	internal class FileReader
	{
		private readonly FileStream stream;

		public FileReader(string path)
		{
			this.stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
		}

		public FileReader(FileInfoReader file) : this(file.J())
		{
		}

		public int H(byte[] buffer, int offset, int count)
		{
			int total = 0;
			while (total < count)
			{
				int read = stream.Read(buffer, offset + total, count - total);
				if (read <= 0)
				{
					break;
				}
				total += read;
			}
			return total;
		}

		public void aMw()
		{
			stream.Dispose();
		}

		public static implicit operator ReadableStream(FileReader reader)
		{
			return new ReadableStream(reader.stream);
		}
	}
}
