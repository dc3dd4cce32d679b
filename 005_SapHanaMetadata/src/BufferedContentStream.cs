/*
 * Puts a 64 KiB BufferedStream in front of another content stream, so small writes reach it in
 * larger pieces; reads also pass through that buffer.
 */
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>Buffers writes to another content stream; Flush and Close pass the buffered bytes on.</summary>
	internal sealed class BufferedContentStream : ContentStream
	{
		private readonly ContentStream inner;
		private readonly BufferedStream buffer;

		public BufferedContentStream(ContentStream inner)
		{
			this.inner = inner;
			buffer = new BufferedStream(inner, 65536);
		}

		public override int Available()
		{
			return inner.Available();
		}

		public override int Read(byte[] array, int offset, int length)
		{
			return buffer.Read(array, offset, length);
		}

		public override void Write(byte[] data, int offset, int count)
		{
			buffer.Write(data, offset, count);
		}

		public override void Flush()
		{
			buffer.Flush();
			inner.Flush();
		}

		/// <summary>
		/// Buffered bytes are flushed before the inner stream closes, or they would be lost.
		/// </summary>
		public override void Close()
		{
			buffer.Flush();
			inner.Close();
		}
	}
}
