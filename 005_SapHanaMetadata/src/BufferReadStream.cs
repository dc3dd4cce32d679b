/*
 * Read-only stream view over a TempFileBuffer. Read and Length forward to the buffer, Position
 * reports the buffer's read position, and seeking, resizing and writing throw
 * NotSupportedException.
 */
using System.IO;

namespace SapHana.Metadata
{
    internal sealed class BufferReadStream : ContentStream
    {
        private TempFileBuffer buffer;

        public BufferReadStream(TempFileBuffer buffer)
        {
            this.buffer = buffer;
        }

        public override int Read(byte[] data, int offset, int count)
        {
            return this.buffer.Read(data, offset, count);
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return false; } }
        public override void Flush() { }

        /// <summary>
        /// This is the buffer's reported length when one is set, otherwise the number of bytes
        /// written to it so far.
        /// </summary>
        public override long Length { get { return this.buffer.GetLength(); } }
        /// <summary>
        /// Assigning Position has no effect; the position moves only as the buffer is read.
        /// </summary>
        public override long Position { get { return this.buffer.GetReadPosition(); } set { } }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new System.NotSupportedException("Not Support seek");
        }

        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("Not Support set length");
        }

        public override void Write(byte[] data, int offset, int count)
        {
            throw new System.NotSupportedException("Not Support write");
        }
    }
}
