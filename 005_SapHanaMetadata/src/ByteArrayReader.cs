/*
 * Reads from an in-memory array in which position is the index of the last byte consumed, so each
 * read starts at position + 1. Mark and Restore save one position and return to it, while Seek,
 * Skip and ReadInto move the cursor directly.
 */
namespace SapHana.Metadata
{
    internal class ByteArrayReader : BinaryReaderBase
    {
        private byte[] data;
        private int position;
        private int length;
        private int mark;

        public override void Mark()
        {
            mark = position;
        }

        public override void Restore()
        {
            // Restore consumes the mark by setting it to -1, so a second Restore without a new
            // Mark leaves position alone.
            if (mark > -1)
            {
                position = mark;
            }
            mark = -1;
        }

        public override void Seek(int offset)
        {
            // Setting position to offset - 1 makes the next read start exactly at offset.
            position = offset - 1;
        }

        public override int Remaining()
        {
            // Counts the bytes from position + 1 to the end; for example, length 10 and position 3
            // leave 6.
            return length - (position + 1);
        }

        public override bool HasRemaining()
        {
            return position + 1 < length;
        }

        public override void Skip(int count)
        {
            position += count;
        }

        public override int ReadByte()
        {
            position++;
            return data[position] & 0xFF;
        }

        public override int ReadInto(byte[] buffer, int offset, int count)
        {
            BufferUtils.H(data, position + 1, buffer, offset, count);
            // position advances by the full count, and count is returned regardless of what
            // BufferUtils.H did.
            position += count;
            return count;
        }
    }
}
