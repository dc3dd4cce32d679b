using System;

namespace SapHana.Metadata
{
    /// <summary>
    /// A byte array read from a position: i() marks the position and S() returns to the mark,
    /// i(position) moves, p() gives the bytes left, i(buffer, count) and i(buffer, offset, count)
    /// copy bytes out and move past them (fewer at the end).
    /// </summary>
    internal sealed class ByteArrayCursor
    {
        private readonly byte[] data;
        private readonly int end;
        private int position;
        private int mark = -1;

        public ByteArrayCursor(byte[] data) : this(data, 0, data.Length)
        {
        }

        public ByteArrayCursor(byte[] data, int offset, int count)
        {
            this.data = data;
            this.position = offset;
            this.end = offset + count;
        }

        public void i()
        {
            mark = position;
        }

        public void S()
        {
            if (mark > -1)
            {
                position = mark;
            }
        }

        public void i(int position)
        {
            this.position = position;
        }

        public int p()
        {
            return Math.Max(end - position, 0);
        }

        public int i(byte[] buffer, int count)
        {
            return i(buffer, 0, count);
        }

        public int i(byte[] buffer, int offset, int count)
        {
            int copied = Math.Min(count, p());
            Buffer.BlockCopy(data, position, buffer, offset, copied);
            position += copied;
            return copied;
        }
    }
}
