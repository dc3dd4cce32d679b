namespace SapHana.Metadata
{
    /// <summary>
    /// A request being built in a fixed buffer of the session's packet size. GetBytes hands out the
    /// buffer itself, so the builder can patch header fields in place; GetLength is the number of
    /// bytes written; Clear empties it for reuse. Writing past the end fails.
    /// </summary>
    internal sealed class RequestBuffer : PacketWriter
    {
        private readonly byte[] buffer;
        private int length;

        public RequestBuffer(byte[] buffer)
        {
            this.buffer = buffer;
        }

        public override void WriteBytes(byte[] data, int offset, int count)
        {
            if (count > buffer.Length - length)
            {
                ThrowWriteError(new System.IO.IOException("The request is larger than the packet size of " + buffer.Length + " bytes."));
            }
            System.Buffer.BlockCopy(data, offset, buffer, length, count);
            length += count;
        }

        public override int GetLength()
        {
            return length;
        }

        public override byte[] GetBytes()
        {
            return buffer;
        }

        public override void Clear()
        {
            length = 0;
        }

        public int GetCapacity()
        {
            return buffer.Length;
        }
    }
}
