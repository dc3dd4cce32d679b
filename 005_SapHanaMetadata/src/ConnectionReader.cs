/*
 * Implements the reader's cursor operations on a ByteArrayCursor, forwarding Mark, Restore, Seek
 * and reads to its overloaded members.
 */
using EvdeFen.Sql;

namespace SapHana.Metadata
{
    internal class ConnectionReader : BinaryReaderBase
    {
        private ByteArrayCursor source;

        public override void Mark()
        {
            source.i();
        }

        public override void Restore()
        {
            source.S();
        }

        public override void Seek(int position)
        {
            source.i(position);
        }

        public override int Remaining()
        {
            return source.p();
        }

        public override bool HasRemaining()
        {
            // Reports true only while p() returns a positive count.
            return source.p() > 0;
        }

        public override void Skip(int count)
        {
            // Skipping reads count bytes into a throwaway array, so each skip allocates that many
            // bytes; a negative count throws OverflowException.
            byte[] discarded = new byte[count];
            source.i(discarded, count);
        }

        public override int ReadInto(byte[] buffer, int offset, int count)
        {
            return source.i(buffer, offset, count);
        }
    }
}
