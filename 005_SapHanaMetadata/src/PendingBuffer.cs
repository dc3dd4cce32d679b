using System;

namespace SapHana.Metadata
{
    /// <summary>
    /// The growing byte store behind ByteBufferWriter: L appends, A gives the byte count, e copies
    /// the bytes out and W empties it.
    /// </summary>
    internal sealed class PendingBuffer
    {
        private byte[] data = new byte[256];
        private int length;

        public void L(byte[] source, int offset, int count)
        {
            if (length + count > data.Length)
            {
                byte[] grown = new byte[Math.Max(data.Length * 2, length + count)];
                Buffer.BlockCopy(data, 0, grown, 0, length);
                data = grown;
            }
            Buffer.BlockCopy(source, offset, data, length, count);
            length += count;
        }

        public long A()
        {
            return length;
        }

        public byte[] e()
        {
            byte[] copy = new byte[length];
            Buffer.BlockCopy(data, 0, copy, 0, length);
            return copy;
        }

        public void W()
        {
            length = 0;
        }
    }
}
