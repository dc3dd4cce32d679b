/*
 * Tar archive writer whose WriteChunk appends chunk bytes to an optional TextBuffer, dropping them
 * when none is set; name, size and mode are ignored. SetSink passes to QR whether a sink exists.
 */
namespace SapHana.Metadata {
    internal sealed class DataSinkStream : TarArchiveWriter {
        internal TextBuffer Sink;
        public DataSinkStream(object archive, object options) : base(archive, options) {
            Sink = null;
        }
        public void SetSink(TextBuffer sink) {
            Sink = sink;
            QR(Sink != null);
        }
        public void Reset2() {
            Reset();
            this.SetSink(null);
        }
        protected internal override void WriteChunk(byte[] data, string name, long size, int mode) {
            if (Sink != null) {
                Sink.m(data);
            }
        }
    }
}
