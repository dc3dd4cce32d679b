using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads the bytes of an array, which is not copied. Read returns 0 and ReadByte -1 at the end.
	/// </summary>
	internal sealed class ByteArrayInputStream : ContentStream
	{
		private readonly byte[] data;
		private int position;

		public ByteArrayInputStream(byte[] data)
		{
			this.data = data ?? new byte[0];
		}

		public override int Available()
		{
			return data.Length - position;
		}

		public override int ReadByte()
		{
			return position < data.Length ? data[position++] : -1;
		}

		public override int Read(byte[] array, int offset, int length)
		{
			int count = Math.Min(length, data.Length - position);
			if (count <= 0)
			{
				return 0;
			}
			Buffer.BlockCopy(data, position, array, offset, count);
			position += count;
			return count;
		}

		public override void Close()
		{
		}
	}
}
