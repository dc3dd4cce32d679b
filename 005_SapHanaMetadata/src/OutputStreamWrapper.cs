using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// The XML writer's output file as a stream: writes and Flush go to the wrapped stream, Close
	/// flushes and closes it. It cannot be read.
	/// </summary>
	internal sealed class OutputStreamWrapper : ContentStream
	{
		private readonly ContentStream inner;

		public OutputStreamWrapper(ContentStream inner)
		{
			this.inner = inner;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			this.inner.Write(buffer, offset, count);
		}

		public override void Flush()
		{
			this.inner.Flush();
		}

		public override int Available()
		{
			throw new NotSupportedException("OutputStreamWrapper is write-only.");
		}

		public override int ReadByte()
		{
			throw new NotSupportedException("OutputStreamWrapper is write-only.");
		}

		public override int Read(byte[] array, int offset, int length)
		{
			throw new NotSupportedException("OutputStreamWrapper is write-only.");
		}

		public override void Close()
		{
			this.inner.Flush();
			this.inner.Close();
		}
	}
}
