using System;

namespace SapHana.Metadata
{
    /// <summary>
    /// Little-endian reading. The static readers take protocol fields from a packet reader:
    /// ReadHalf one byte, ReadFieldCount a 16-bit count, ReadLength a 32-bit length, ReadLongValue
    /// a 64-bit value; ReadShort decodes a signed 16-bit value from two bytes of an array. An
    /// instance reads a window of a byte array (binary JSON values), positions being indexes into
    /// that array.
    /// </summary>
    internal sealed class ByteReader
    {
        private readonly byte[] data;
        private readonly int end;
        private int position;

        public ByteReader(byte[] data, int index, int length)
        {
            this.data = data;
            this.position = index;
            this.end = index + length;
        }

        public static int ReadHalf(IPacketReader reader)
        {
            return reader.ReadByte();
        }

        public static int ReadFieldCount(IPacketReader reader)
        {
            return (short)reader.ReadUInt16LE();
        }

        public static int ReadLength(IPacketReader reader)
        {
            return reader.ReadInt32LE();
        }

        public static long ReadLongValue(IPacketReader reader)
        {
            return reader.ReadInt64LE();
        }

        public static int ReadShort(byte[] bytes, int offset)
        {
            return (short)(bytes[offset] | bytes[offset + 1] << 8);
        }

        public int GetPosition()
        {
            return position;
        }

        public void SetPosition(int position)
        {
            this.position = position;
        }

        public byte ReadByte()
        {
            Need(1);
            return data[position++];
        }

        public short ReadInt16()
        {
            Need(2);
            short value = (short)(data[position] | data[position + 1] << 8);
            position += 2;
            return value;
        }

        public int ReadInt32()
        {
            Need(4);
            int value = BinaryReaderBase.GetInt32LE(data, position);
            position += 4;
            return value;
        }

        public long ReadInt64()
        {
            Need(8);
            long value = BinaryReaderBase.GetInt64LE(data, position);
            position += 8;
            return value;
        }

        public byte[] ReadBytes(int count)
        {
            Need(count);
            byte[] result = new byte[count];
            Buffer.BlockCopy(data, position, result, 0, count);
            position += count;
            return result;
        }

        private void Need(int count)
        {
            if (count < 0 || position < 0 || position + count > end)
            {
                throw new IndexOutOfRangeException("Read past the end of the binary value at " + position + ".");
            }
        }
    }
}
