/*
 * Write-only stream view over a TempFileBuffer, for code that needs a stream to write into. Writes
 * go straight to the buffer and Position reports the bytes written, while reading, seeking and
 * resizing throw NotSupportedException.
 */
using System.IO;

namespace SapHana.Metadata
{
    internal sealed class BufferWriteStream : ContentStream
	{
        private TempFileBuffer buffer;

        public BufferWriteStream(TempFileBuffer buffer)
        {
            this.buffer = buffer;
        }

        public override void Write(byte[] data, int offset, int count)
        {
            this.buffer.Write(data, offset, count);
        }

        public override bool CanRead { get { return false; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        /// <summary>
        /// Nothing to flush here: every Write call has already been handed to the buffer.
        /// </summary>
        public override void Flush() { }

        public override long Length { get { return this.buffer.GetLength(); } }
        /// <summary>
        /// Assigning Position has no effect; it always reflects the buffer's total written count.
        /// </summary>
        public override long Position { get { return this.buffer.GetWrittenCount(); } set { } }

        public override int Read(byte[] data, int offset, int count)
        {
            throw new System.NotSupportedException("Not support read");
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new System.NotSupportedException("Not support seek");
        }

        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("Not support set length");
        }
    }
}
