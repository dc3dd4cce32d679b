using System;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// A growable array of bytes. The append methods return the buffer so calls can be chained;
	/// two-index forms take a start and an end, offset forms an offset and a count.
	/// </summary>
	internal sealed class ByteBuffer
	{
		private const int InitialCapacity = 256;

		private byte[] data;
		private int count;

		public ByteBuffer()
		{
			data = new byte[InitialCapacity];
		}

		/// <summary>
		/// Makes room for at least capacity bytes.
		/// </summary>
		public void B(int capacity)
		{
			Reserve(capacity);
		}

		private void Reserve(int capacity)
		{
			if (capacity > data.Length)
			{
				byte[] grown = new byte[Math.Max(capacity, data.Length * 2)];
				Buffer.BlockCopy(data, 0, grown, 0, count);
				data = grown;
			}
		}

		public ByteBuffer v(byte[] source, int offset, int length)
		{
			Reserve(count + length);
			Buffer.BlockCopy(source, offset, data, count, length);
			count += length;
			return this;
		}

		public ByteBuffer J(byte[] source, int start, int end)
		{
			return v(source, start, end - start);
		}

		public ByteBuffer J(byte[] source)
		{
			return v(source, 0, source.Length);
		}

		public ByteBuffer m(byte[] source)
		{
			return v(source, 0, source.Length);
		}

		public ByteBuffer A(byte value)
		{
			Reserve(count + 1);
			data[count++] = value;
			return this;
		}

		public ByteBuffer e(int value)
		{
			return A((byte)value);
		}

		public int u()
		{
			return count;
		}

		public int GetLength()
		{
			return count;
		}

		/// <summary>
		/// A copy of the content.
		/// </summary>
		public byte[] B()
		{
			return H(0, count);
		}

		/// <summary>
		/// A copy of the bytes from start up to, not including, end.
		/// </summary>
		public byte[] H(int start, int end)
		{
			if (start < 0 || end > count || start > end)
			{
				throw new ArgumentOutOfRangeException(nameof(start));
			}
			byte[] result = new byte[end - start];
			Buffer.BlockCopy(data, start, result, 0, end - start);
			return result;
		}

		public byte[] GetRange(int offset, int length)
		{
			return H(offset, offset + length);
		}

		public void RemoveRange(int offset, int length)
		{
			if (offset < 0 || length < 0 || offset + length > count)
			{
				throw new ArgumentOutOfRangeException(nameof(offset));
			}
			Buffer.BlockCopy(data, offset + length, data, offset, count - offset - length);
			count -= length;
		}

		/// <summary>
		/// The content as UTF-8 text.
		/// </summary>
		public string J()
		{
			return Encoding.UTF8.GetString(data, 0, count);
		}

		/// <summary>
		/// Empties the buffer and keeps its storage.
		/// </summary>
		public void i()
		{
			count = 0;
		}

		/// <summary>
		/// Empties the buffer and gives back its storage.
		/// </summary>
		public void q()
		{
			count = 0;
			data = new byte[InitialCapacity];
		}

		public static bool A(byte[] first, byte[] second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			return first.AsSpan().SequenceEqual(second);
		}
	}
}
