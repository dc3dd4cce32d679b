/*
 * Implements PacketWriter on a PendingBuffer created with the writer, and each member forwards to
 * a single PendingBuffer call. Any exception raised while writing is handed to ThrowWriteError
 * instead of escaping directly.
 */
using System;

namespace SapHana.Metadata
{
    internal class ByteBufferWriter : PacketWriter
    {
        private PendingBuffer buffer;

        public ByteBufferWriter()
        {
            buffer = new PendingBuffer();
        }

        public override void WriteBytes(byte[] data, int offset, int count)
        {
            try
            {
                buffer.L(data, offset, count);
            }
            catch (Exception ex)
            {
                ThrowWriteError(ex);
            }
        }

        public override int GetLength()
        {
            return (int)buffer.A();
        }

        public override byte[] GetBytes()
        {
            return buffer.e();
        }

        public override void Clear()
        {
            buffer.W();
        }
    }
}
