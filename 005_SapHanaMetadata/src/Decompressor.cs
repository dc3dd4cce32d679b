using System;
using System.IO;
using System.IO.Compression;

namespace SapHana.Metadata
{
	/// <summary>
	/// The decoder of a zip entry's method, which DeflateDecoderStream reads through: Open gives
	/// the decoded bytes of the compressed source. This one inflates raw deflate data (method 8).
	/// </summary>
	internal class Decompressor
	{
		public virtual Stream Open(ContentStream compressed)
		{
			return new DeflateStream(new SourceStream(compressed), CompressionMode.Decompress);
		}

		/// <summary>
		/// The compressed source as a plain read-only Stream that gives 0, not -1, at the end.
		/// </summary>
		internal sealed class SourceStream : Stream
		{
			private readonly ContentStream source;

			public SourceStream(ContentStream source)
			{
				this.source = source;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int read = source.Yr(buffer, offset, count);
				return read < 0 ? 0 : read;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					source.Close();
				}
				base.Dispose(disposing);
			}
		}
	}
}
