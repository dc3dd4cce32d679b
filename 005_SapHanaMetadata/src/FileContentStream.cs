/*
 * Reads a local file through a read-only FileStream that other readers may share, forwarding each
 * read call and reporting the bytes still unread.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads a file from the start. Read returns 0 and ReadByte -1 at the end.
	/// </summary>
	internal sealed class FileContentStream : ContentStream
	{
		private readonly FileStream stream;

		public FileContentStream(string path)
		{
			// FileShare.Read lets other readers open the file but stops writers while this stream
			// is open.
			stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
		}

		public FileContentStream(FileHandle file) : this(file.Xp())
		{
		}

		public override int Available()
		{
			// Capped so a file with over 2 GiB left reports int.MaxValue instead of overflowing
			// the cast.
			return (int)Math.Min(int.MaxValue, stream.Length - stream.Position);
		}

		public override int ReadByte()
		{
			return stream.ReadByte();
		}

		public override int Read(byte[] array, int offset, int length)
		{
			return stream.Read(array, offset, length);
		}

		public override void Close()
		{
			stream.Dispose();
		}
	}
}
