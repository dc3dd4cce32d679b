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

        public override void WriteSegment(byte[] data, int offset, int count)
        {
            try
            {
                buffer.L(data, offset, count);
            }
            catch (Exception ex)
            {
                i(ex);
            }
        }

        public override int GetLength()
        {
            return (int)buffer.A();
        }

        public override byte[] ToArray()
        {
            return buffer.e();
        }

        public override void Reset()
        {
            buffer.W();
        }
    }
}
