using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Presents any Stream as a ContentStream: reads, writes and Close go to the wrapped stream,
	/// through its ContentStream members when it is one. Available of a plain stream is what is
	/// left of it when it can seek, else 0.
	/// </summary>
	internal sealed class StreamWrapper : ContentStream
	{
		private readonly Stream inner;
		private readonly ContentStream content;

		public StreamWrapper(Stream inner)
		{
			this.inner = inner;
			content = inner as ContentStream;
		}

		public override int Available()
		{
			if (content != null)
			{
				return content.Available();
			}
			return inner.CanSeek ? (int)Math.Min(int.MaxValue, inner.Length - inner.Position) : 0;
		}

		public override int ReadByte()
		{
			return content != null ? content.ReadByte() : inner.ReadByte();
		}

		public override int Read(byte[] array, int offset, int length)
		{
			return content != null ? content.Read(array, offset, length) : inner.Read(array, offset, length);
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			inner.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			inner.Flush();
		}

		public override void Close()
		{
			if (content != null)
			{
				content.Close();
			}
			else
			{
				inner.Close();
			}
		}
	}
}
