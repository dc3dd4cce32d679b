using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// A growable byte buffer: e/getBytes give the bytes, y/getLength their count, i() empties it,
	/// i/setBytes/W/u replace the content (W and u with the first count bytes), append adds bytes
	/// and matches compares the content with the first count bytes of an array.
	/// </summary>
	internal sealed class BufferState
	{
		private byte[] data = new byte[0];
		private int length;

		public byte[] e()
		{
			byte[] copy = new byte[length];
			Buffer.BlockCopy(data, 0, copy, 0, length);
			return copy;
		}

		public byte[] getBytes()
		{
			return e();
		}

		public int y()
		{
			return length;
		}

		public int getLength()
		{
			return length;
		}

		public void i()
		{
			length = 0;
		}

		public void i(byte[] value)
		{
			W(value, value == null ? 0 : value.Length);
		}

		public void setBytes(byte[] value)
		{
			i(value);
		}

		public void W(byte[] value, int count)
		{
			length = 0;
			append(value, count);
		}

		public void u(byte[] value, int count)
		{
			W(value, count);
		}

		public void append(byte[] value, int count)
		{
			if (value == null || count <= 0)
			{
				return;
			}
			count = Math.Min(count, value.Length);
			if (length + count > data.Length)
			{
				Array.Resize(ref data, Math.Max(length + count, data.Length * 2));
			}
			Buffer.BlockCopy(value, 0, data, length, count);
			length += count;
		}

		public bool matches(byte[] value, int count)
		{
			if (value == null || count != length || count > value.Length)
			{
				return false;
			}
			for (int index = 0; index < count; index++)
			{
				if (data[index] != value[index])
				{
					return false;
				}
			}
			return true;
		}
	}
}
