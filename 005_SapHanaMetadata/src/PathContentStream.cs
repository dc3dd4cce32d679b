/*
 * Write-only file stream over a FileStream: each constructor opens the file at once, Write and
 * Flush pass straight through, the read members throw NotSupportedException and Close disposes the
 * file.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a file, replacing it or, with append, adding to its end. It cannot be read.
	/// </summary>
	internal sealed class PathContentStream : ContentStream
	{
		private readonly FileStream stream;

		public PathContentStream(string path) : this(path, false)
		{
		}

		public PathContentStream(FileHandle file) : this(file.Xp(), false)
		{
		}

		public PathContentStream(FileHandle file, bool append) : this(file.Xp(), append)
		{
		}

		public PathContentStream(string path, bool append)
		{
			// FileMode.Create truncates an existing file, Append writes after its end, and
			// FileShare.Read lets others open the file for reading meanwhile.
			stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			stream.Flush();
		}

		public override int Available()
		{
			throw new NotSupportedException("PathContentStream is write-only.");
		}

		public override int ReadByte()
		{
			throw new NotSupportedException("PathContentStream is write-only.");
		}

		public override int Read(byte[] array, int offset, int length)
		{
			throw new NotSupportedException("PathContentStream is write-only.");
		}

		public override void Close()
		{
			stream.Dispose();
		}
	}
}
