/*
 * Reads its parts in the order J added them. Each Read is passed entirely to the current part, so
 * a single call never spans two parts.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>A read-only stream that reads the streams added with J one after another.</summary>
	internal sealed class ConcatenatedReadStream : Stream
	{
		private readonly List<Stream> parts = new List<Stream>();
		private int current;

		public void J(Stream part)
		{
			parts.Add(part);
		}

		public override bool CanRead => true;
		public override bool CanSeek => false;
		public override bool CanWrite => false;
		public override long Length => throw new NotSupportedException();
		public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

		public override int Read(byte[] buffer, int offset, int count)
		{
			while (current < parts.Count)
			{
				int read = parts[current].Read(buffer, offset, count);
				// A part that returns 0 is treated as finished and skipped for good. With no parts
				// at all, Read returns 0 at once.
				if (read > 0)
				{
					return read;
				}
				current++;
			}
			return 0;
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
		public override void SetLength(long value) => throw new NotSupportedException();
		public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
	}
}
