/*
 * Keeps bytes in an array that may be longer than its data: count marks the end of the written
 * data and position the next byte to read, so reads and writes move apart. Writes go through Grow,
 * which at least doubles the array; reads go through Need, which throws error 601 when a read
 * would pass count. Wide values are built from narrower reads and writes, high byte first.
 */
using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// A growable big-endian byte buffer with a read position, for building and parsing wire
	/// packets (AMQP frames, MQTT properties). Writes append at the end; reads advance Position.
	/// The short-named members are the same operations under the names the MQTT code uses.
	/// </summary>
	internal sealed class PacketBuffer
	{
		/// <summary>
		/// Capacity; only the first count bytes hold data.
		/// </summary>
		private byte[] data;
		private int count;
		/// <summary>
		/// Moved by reads only; writing leaves it where it is.
		/// </summary>
		private int position;

		public PacketBuffer()
		{
			data = new byte[64];
		}

		public PacketBuffer(byte[] content)
		{
			// The content is cloned, so later changes to the caller's array do not reach the
			// buffer; null gives an empty buffer.
			data = content == null ? new byte[0] : (byte[])content.Clone();
			count = data.Length;
		}

		public int Length { get { return count; } }

		/// <summary>
		/// Not range-checked; a position past count makes the next read fail in Need.
		/// </summary>
		public int Position { get { return position; } set { position = value; } }

		public int Remaining() { return count - position; }

		public void Rewind() { position = 0; }

		public byte[] ToArray()
		{
			byte[] result = new byte[count];
			Buffer.BlockCopy(data, 0, result, 0, count);
			return result;
		}

		private void Need(int bytes)
		{
			if (position + bytes > count)
				throw new ArchiveException(601, "Malformed data; unexpected end of buffer.");
		}

		private void Grow(int bytes)
		{
			if (count + bytes <= data.Length) return;
			// With 60 of 64 bytes used, a 10-byte write grows the array to 128, while a 200-byte
			// write goes straight to 260.
			byte[] bigger = new byte[Math.Max(data.Length * 2, count + bytes)];
			Buffer.BlockCopy(data, 0, bigger, 0, count);
			data = bigger;
		}

		public int ReadByte()
		{
			Need(1);
			return data[position++];
		}

		public int ReadUInt16()
		{
			Need(2);
			// High byte first: 0x01 0x02 reads as 258.
			int value = (data[position] << 8) | data[position + 1];
			position += 2;
			return value;
		}

		public int ReadInt32()
		{
			Need(4);
			// A first byte of 0x80 or more gives a negative int; uS masks that back to an unsigned
			// value.
			int value = (data[position] << 24) | (data[position + 1] << 16) | (data[position + 2] << 8) | data[position + 3];
			position += 4;
			return value;
		}

		public long ReadInt64()
		{
			// Both halves are masked to 32 bits, so a negative low word cannot fill the high half
			// with ones.
			long high = ReadInt32() & 0xFFFFFFFFL;
			long low = ReadInt32() & 0xFFFFFFFFL;
			return (high << 32) | low;
		}

		public byte[] ReadBytes(int length)
		{
			if (length < 0) throw new ArchiveException(601, "Malformed data; negative length.");
			Need(length);
			byte[] result = new byte[length];
			Buffer.BlockCopy(data, position, result, 0, length);
			position += length;
			return result;
		}

		public void WriteByte(int value)
		{
			Grow(1);
			// Only the low eight bits are kept: 0x1FF is stored as 0xFF.
			data[count++] = (byte)value;
		}

		public void WriteUInt16(int value)
		{
			WriteByte(value >> 8);
			WriteByte(value);
		}

		public void WriteInt32(int value)
		{
			WriteUInt16(value >> 16);
			WriteUInt16(value);
		}

		public void WriteInt64(long value)
		{
			WriteInt32((int)(value >> 32));
			WriteInt32((int)value);
		}

		/// <summary>Overwrites four bytes at offset (the length placeholder of a frame).</summary>
		public void WriteUInt32(int offset, int value)
		{
			// Writes into the array directly, without Grow and without moving count, so the offset
			// and its three following bytes must already lie inside the written data.
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}

		public void Write(byte[] bytes)
		{
			// A null array writes nothing.
			if (bytes == null) return;
			Grow(bytes.Length);
			Buffer.BlockCopy(bytes, 0, data, count, bytes.Length);
			count += bytes.Length;
		}

		public void SB(int value) { WriteUInt16(value); }
		public void H(byte[] bytes) { Write(bytes); }
		public int uT() { return ReadUInt16(); }
		public byte[] pi(int length) { return ReadBytes(length); }
		/// <summary>
		/// Empties the buffer by resetting both marks; the array and its capacity are kept.
		/// </summary>
		public void xE() { count = 0; position = 0; }
		public void Si(int value) { WriteByte(value); }
		public void SJ(int value) { WriteInt32(value); }
		public void Su(short value) { WriteUInt16(value); }
		public void Sq(byte value) { WriteByte(value); }
		public int O() { return count; }
		public byte[] i() { return ToArray(); }
		public int H() { return Remaining(); }
		public byte uf() { return (byte)ReadByte(); }
		/// <summary>
		/// Reads four bytes as unsigned: 0xFF 0xFF 0xFF 0xFF gives 4294967295 rather than -1.
		/// </summary>
		public long uS() { return ReadInt32() & 0xFFFFFFFFL; }
	}
}
