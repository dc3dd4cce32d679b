using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Collects what is written in memory: u and ToArray give a copy, v empties it. It cannot be
	/// read as a stream.
	/// </summary>
	internal sealed class MemoryBuffer2 : ContentStream
	{
		private readonly MemoryStream stream = new MemoryStream();

		public override void Write(byte[] buffer, int offset, int count)
		{
			stream.Write(buffer, offset, count);
		}

		public override void Flush()
		{
		}

		public byte[] u()
		{
			return stream.ToArray();
		}

		public byte[] ToArray()
		{
			return stream.ToArray();
		}

		public void v()
		{
			stream.SetLength(0);
		}

		public override int Available()
		{
			throw new NotSupportedException("MemoryBuffer2 is write-only.");
		}

		public override int ReadByte()
		{
			throw new NotSupportedException("MemoryBuffer2 is write-only.");
		}

		public override int Read(byte[] array, int offset, int length)
		{
			throw new NotSupportedException("MemoryBuffer2 is write-only.");
		}

		public override void Close()
		{
		}
	}
}
