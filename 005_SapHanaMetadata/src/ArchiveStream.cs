using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Random access to an archive: a file (opened for reading with mode "r", else for reading and
	/// writing), a byte array, or a stream (read into memory when it cannot seek). u() reads a
	/// byte or gives -1 at the end, C() reads a byte and throws at the end, q() tells whether it is a file, G and q read into a
	/// buffer (-1 at the end), u(position) seeks, W is the position, m the length, O closes a file (data in memory or a caller's stream stays readable).
	/// </summary>
	internal sealed class ArchiveStream
	{
		private readonly Stream stream;

		private readonly bool owned;

		public ArchiveStream(FileHandle file, string mode) : this(file.Xp(), mode)
		{
		}

		public ArchiveStream(string path, string mode)
		{
			stream = mode == "r"
				? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)
				: new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
			owned = true;
		}

		public ArchiveStream(byte[] data)
		{
			stream = new MemoryStream(data, false);
		}

		public ArchiveStream(ContentStream source)
		{
			if (source.CanSeek)
			{
				stream = source;
				return;
			}
			MemoryStream copy = new MemoryStream();
			byte[] buffer = new byte[65536];
			int read;
			while ((read = source.Yr(buffer, 0, buffer.Length)) > 0)
			{
				copy.Write(buffer, 0, read);
			}
			copy.Position = 0;
			stream = copy;
		}

		public int u()
		{
			return stream.ReadByte();
		}

		public byte C()
		{
			int value = stream.ReadByte();
			if (value < 0)
			{
				throw new EndOfStreamException();
			}
			return (byte)value;
		}

		public int G(byte[] buffer, int offset, int count)
		{
			if (count == 0)
			{
				return 0;
			}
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
			return total > 0 ? total : -1;
		}

		/// <summary>
		/// Whether the archive is a file, which can be closed and opened again.
		/// </summary>
		public bool q()
		{
			return stream is FileStream;
		}

		public int q(byte[] buffer)
		{
			return G(buffer, 0, buffer.Length);
		}

		public void u(long position)
		{
			stream.Seek(position, SeekOrigin.Begin);
		}

		public long W()
		{
			return stream.Position;
		}

		public long m()
		{
			return stream.Length;
		}

		public void O()
		{
			if (owned)
			{
				stream.Dispose();
			}
		}
	}
}
