/*
 * Collects bytes written by an encoder in a 131072-byte buffer, hands them to its owning
 * CompressedDataPacket through i(buffer, count), then starts the buffer over. A handover happens
 * when a byte arrives while the buffer is full, and on every Flush or Close.
 */
namespace SapHana.Metadata {
    internal sealed class CompressionOutputStream : ContentStream {
        private CompressedDataPacket packet;
        protected internal int WriteCount;
        protected internal byte[] WriteBuffer = new byte[131072];
        internal CompressionOutputStream(CompressedDataPacket owner) {
            packet = owner;
        }
        public override void WriteByte(int value) {
            // Checking before storing keeps WriteCount within the buffer; a full buffer waits
            // until the next byte or a flush.
            if (this.WriteCount >= 131072) {
                FlushBuffer();
            }
            WriteBuffer[this.WriteCount++] = (byte)(value & 255);
        }
        public override void WriteBytes(byte[] buffer) {
            Write(buffer, 0, buffer.Length);
        }
        public override void Write(byte[] buffer, int offset, int count) {
            if (buffer == null) {
                throw new System.NullReferenceException();
            }
            // The offset + count < 0 test catches int overflow that would slip past the other
            // bound.
            if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0) {
                throw new System.Exception();
            }
            if (count == 0) {
                return;
            }
            for (int i = 0; i < count; i++) {
                WriteByte(buffer[offset + i]);
            }
        }
        public override void WriteString(string text) {
            WriteBytes(StringUtil2.Rc(text));
        }
        /// <summary>
        /// Only the low 8 bits survive, since WriteByte masks with 255: 0x1234 writes 0x34.
        /// WriteChar behaves the same way.
        /// </summary>
        public override void WriteLong(long value) {
            WriteByte((int)value);
        }
        public override void WriteChar(char value) {
            WriteByte(value);
        }
        public override void Flush() {
            FlushBuffer();
        }
        public override void Close() {
            FlushBuffer();
        }
        protected internal void FlushBuffer() {
            if (packet == null) {
                throw new ArchiveException(106, PgpUtilities.ju(106));
            }
            packet.i(WriteBuffer, this.WriteCount);
            this.WriteCount = 0;
        }
    }
}
