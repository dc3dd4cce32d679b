/*
 * Holds a compressed payload and its algorithm code, and converts between plain and compressed
 * bytes in two ways. Whole-buffer mode uses Compress, DecompressInto, WriteBody and ReadBody on
 * the stored data. Streaming mode goes through ProcessInput, FlushFullBlocks and FlushFinal. These
 * build a decoder over a CompressedDataInputStream, or an encoder over a CompressionOutputStream,
 * once and keep it in Input or Output. Those helper streams call back into this packet's L and i.
 * Codes 1, 2 and 3 choose the codec, while 0 passes bytes through unchanged.
 */
namespace SapHana.Metadata {
    internal sealed class CompressedDataPacket : BufferedPacketBase {
        private byte algorithm;
        private int compressionLevel;
        internal ContentStream Input;
        internal ContentStream Output;
        private TextBuffer data = new TextBuffer();
        public CompressedDataPacket() {
            this.setPacketTag(8);
            algorithm = 1;
            compressionLevel = 4;
            Input = null;
            this.Output = null;
        }
        public byte GetAlgorithm() {
            checkData();
            return algorithm;
        }
        public void SetAlgorithm(byte value) {
            if (algorithm != value) {
                algorithm = value;
                this.setDirty();
            }
        }
        public byte[] GetData() {
            checkData();
            return this.data.q();
        }
        public int GetDataLength() {
            checkData();
            return this.data.u();
        }
        public void SetData(byte[] buffer, int length) {
            this.data.K(buffer, length);
            this.setDirty();
        }
        /// <summary>
        /// The level is read only when Compress or FlushFullBlocks creates an encoder, so a change
        /// after Output exists does not affect that stream. Code 0 ignores the level entirely.
        /// </summary>
        public void SetLevel(int level) {
            compressionLevel = level;
        }
        public override int GetFormatCode() {
            return 1;
        }
        public void DecompressInto(TextBuffer target) {
            ContentStream stream = new ByteArrayInputStream(GetData());
            try {
                // There is no default branch: code 0 and any unknown code leave the raw stream in
                // place, so the stored bytes are copied to target unchanged. ProcessInput, unlike
                // this method, rejects unknown codes.
                switch (GetAlgorithm()) {
                case 1:
                    stream = new DeflateDecoderStream(stream);
                    break;
                case 2:
                    stream = new ZlibStream(stream);
                    break;
                case 3:
                    stream = new DeflateDecoderStream(stream, new Bzip2Decompressor(), 4096, 0, false);
                    break;
                }
                int count = 0;
                byte[] buffer = new byte[65536];
                // Reads in 64 KiB chunks until Yr returns 0 or -1, so an empty payload
                // leaves target unchanged.
                while ((count = stream.Yr(buffer, 0, buffer.Length)) > 0) {
                    target.L(buffer, count);
                }
                stream.Close();
            } catch (System.IO.IOException ex) {
                throw new ArchiveException(ex, 132, "Decompress data failed.");
            }
        }
        public void Compress(byte[] buffer, int length) {
            // Null input, or a length of zero or less, returns without touching the stored data or
            // the dirty flag.
            if (buffer == null || length <= 0) {
                return;
            }
            MemoryBuffer2 memory = new MemoryBuffer2();
            ContentStream stream = null;
            try {
                switch (GetAlgorithm()) {
                case 1:
                    stream = new CompressionStream2(memory);
                    ((CompressionStream2)(object)stream).SetStoreLevel(compressionLevel);
                    break;
                case 2:
                    stream = new SecondaryStreamEncoder(memory);
                    ((SecondaryStreamEncoder)(object)stream).q(compressionLevel);
                    break;
                case 3:
                    stream = new Bzip2OutputStream(memory, compressionLevel, null);
                    break;
                default:
                    this.SetData(buffer, length);
                    return;
                }
                stream.Write(buffer, 0, length);
                // Closing before memory.u() lets the encoder write its final bytes into memory, so
                // the stored result is complete.
                stream.Close();
                byte[] result = memory.u();
                this.SetData(result, result.Length);
            } catch (System.IO.IOException ex) {
                throw new ArchiveException(ex, 133, "Decompress data failed.");
            }
        }
        /// <summary>
        /// Called once for each block to decode. The first call builds Input and later calls reuse
        /// it. Each call resets outputPos and outputLen, then reads up to 131072 bytes into
        /// outputBuffer.
        /// </summary>
        protected internal override void ProcessInput() {
            try {
                int count;
                if (Input == null) {
                    CompressedDataInputStream source = new CompressedDataInputStream(this);
                    switch (GetAlgorithm()) {
                    case 1:
                        Input = new DeflateDecoderStream(source);
                        break;
                    case 2:
                        Input = new ZlibStream(source);
                        break;
                    case 3:
                        Input = new DeflateDecoderStream(source, new Bzip2Decompressor(), 4096, 0, false);
                        break;
                    case 0:
                        Input = source;
                        break;
                    default:
                        throw new ArchiveException(132, "Unsupported compression algorithm.");
                    }
                }
                outputPos = 0;
                outputLen = 0;
                count = Input.Yr(outputBuffer, 0, 131072);
                // A positive count becomes outputLen. A negative count closes Input and leaves
                // outputLen at 0. A count of 0 leaves outputLen at 0 without closing.
                if (count > 0) {
                    outputLen = count;
                } else if (count < 0) {
                    Input.Close();
                }
            } catch (System.IO.IOException ex) {
                throw new ArchiveException(ex, 132, "Decompress data failed.");
            }
        }
        /// <summary>
        /// Creates Output on first use, writes the first outputLen bytes of outputBuffer through it
        /// and resets outputLen, so each block is written once. Bytes reach the packet through
        /// CompressionOutputStream, which buffers them before calling i.
        /// </summary>
        protected internal override void FlushFullBlocks() {
            try {
                if (this.Output == null) {
                    CompressionOutputStream sink = new CompressionOutputStream(this);
                    switch (GetAlgorithm()) {
                    case 1:
                        this.Output = new CompressionStream2(sink);
                        ((CompressionStream2)(object)this.Output).SetStoreLevel(compressionLevel);
                        break;
                    case 2:
                        this.Output = new SecondaryStreamEncoder(sink);
                        ((SecondaryStreamEncoder)(object)this.Output).q(compressionLevel);
                        break;
                    case 3:
                        this.Output = new Bzip2OutputStream(sink, compressionLevel, null);
                        break;
                    case 0:
                        this.Output = sink;
                        break;
                    default:
                        throw new ArchiveException(133, "Unsupported compression algorithm.");
                    }
                }
                this.Output.Write(outputBuffer, 0, outputLen);
                outputLen = 0;
            } catch (System.IO.IOException ex) {
                throw new ArchiveException(ex, 133, "Decompress data failed.");
            }
        }
        /// <summary>
        /// Output is created only in FlushFullBlocks, so this call must follow at least one of
        /// those. Closing the chain lets the encoder emit its tail, which
        /// CompressionOutputStream.Close then hands to the packet.
        /// </summary>
        protected internal override void FlushFinal() {
            try {
                this.Output.Close();
            } catch (System.IO.IOException ex) {
                throw new ArchiveException(ex, 133, "Decompress data failed.");
            }
        }
        protected internal override void WriteBody(TextBuffer target) {
            // The algorithm code is always written as one byte. When isWritingDynamic is true,
            // only this byte is written, and the stored data is neither checked nor written.
            PgpObjectBase.L(target, algorithm, 1);
            if (!isWritingDynamic()) {
                if (this.data.u() <= 0) {
                    throw new ArchiveException(131, PgpUtilities.ju(131));
                }
                target.L(this.data.q(), this.data.u());
            }
        }
        protected internal override void ReadBody() {
            // Mirrors WriteBody: one algorithm byte comes first, then the stored data is cleared
            // and refilled from the rest of the body.
            algorithm = (byte)readInt(1);
            this.data.B();
            this.readRemaining(this.data, -1);
        }
        public override string ToString() {
            // The base call's return value is discarded; the text returned is built from sb.
            base.ToString();
            sb.H("\r\n\tCompression Algorithm: ");
            sb.H(PgpUtilities.kA(GetAlgorithm()));
            sb.H("\r\n\tCompressed Data: ");
            if (isDynamic() || isWritingDynamic()) {
                sb.H("[Dynamic Data]");
                if (isDynamic()) {
                    sb.H(", len = ");
                    sb.v(getCurrentLen());
                }
            } else {
                PgpUtilities.KU(GetData(), GetDataLength(), sb);
            }
            return sb.i();
        }
    }
}
