namespace SapHana.Metadata {
	/// <summary>Output handed to the progress event: each write goes to the handler; closing sends an empty, last piece.</summary>
	internal sealed class PgpProgressOutputStream : ContentStream {
		private readonly IPgpHandler handler;
		private bool closed;

		public PgpProgressOutputStream(IPgpHandler handler) {
			this.handler = handler;
		}

		public override void Write(byte[] buffer, int offset, int count) {
			if (count > 0) {
				TextBuffer data = new TextBuffer();
				data.L(StringUtil2.subArray(buffer, offset, count), count);
				handler.OnWriteProgress(data);
			}
		}

		public override void Close() {
			if (!closed) {
				closed = true;
				handler.OnWriteProgress(new TextBuffer());
			}
		}
	}
}
