/*
 * Feeds bytes pulled from its owning CompressedDataPacket to a decoder stream. Bytes are staged in
 * a 131072-byte buffer: ReadByte serves them from ReadPosition up to ReadLimit, and when the two
 * meet it calls FillBuffer, which asks packet.L for up to a full buffer.
 */
namespace SapHana.Metadata {
    internal sealed class CompressedDataInputStream : ContentStream {
        private CompressedDataPacket packet;
        protected internal int ReadPosition;
        protected internal int ReadLimit;
        protected internal byte[] ReadBuffer = new byte[131072];
        internal CompressedDataInputStream(CompressedDataPacket owner) {
            packet = owner;
        }
        public override int ReadByte() {
            int value = -1;
            if (this.ReadPosition >= ReadLimit) {
                FillBuffer();
                // FillBuffer leaves ReadLimit at 0 when packet.L returns zero or less, and that is
                // the only end-of-data signal.
                if (ReadLimit == 0) {
                    return value;
                }
            }
            // Masking with 255 keeps results in 0..255, so -1 cannot be confused with a data byte.
            value = ReadBuffer[this.ReadPosition++] & 255;
            return value;
        }
        public override int Read(byte[] buffer) {
            return Read(buffer, 0, buffer.Length);
        }
        public override int Read(byte[] buffer, int offset, int count) {
            if (buffer == null) {
                throw new System.NullReferenceException();
            }
            if (offset < 0 || count < 0 || count > buffer.Length - offset) {
                throw new System.Exception();
            }
            if (count == 0) {
                return 0;
            }
            int value = ReadByte();
            // End of data before any byte yields -1. Once one byte is read, the method returns the
            // count, stopping early at end of data or on an IOException.
            if (value == -1) {
                return -1;
            }
            buffer[offset] = (byte)value;
            int read = 1;
            try {
                for (; read < count; read++) {
                    value = ReadByte();
                    if (value == -1) {
                        break;
                    }
                    buffer[offset + read] = (byte)value;
                }
            } catch (System.IO.IOException) {
            }
            return read;
        }
        protected internal void FillBuffer() {
            if (packet == null) {
                throw new ArchiveException(105, PgpUtilities.ju(105));
            }
            this.ReadPosition = 0;
            ReadLimit = 0;
            int count = packet.L(ReadBuffer, 131072);
            if (count > 0) {
                ReadLimit = count;
            }
        }
    }
}
