/*
 * ContentStream that compresses everything written to it through a CompressionPipeline into a
 * target stream wrapped by StreamByteSink. Subclasses supply WriteHeader, written once before the
 * first data, and WriteTrailer, written on Close after the pipeline is flushed.
 */
namespace SapHana.Metadata {
	internal class CompressionStream2 : ContentStream {
		protected internal CompressionPipeline Pipeline;

		protected internal global::IByteSink ByteSink;

		protected internal bool HeaderWritten;

		/// <summary>
		/// The parameterless constructor leaves Pipeline and ByteSink null, so Write, Flush and
		/// Close rely on a subclass setting them.
		/// </summary>
		internal bool IsClosed = true;

		public CompressionStream2() {
			ByteSink = null;
			Pipeline = null;
			IsClosed = false;
		}

		public CompressionStream2(ContentStream target) {
			ByteSink = new StreamByteSink(target, null);
			Pipeline = new CompressionPipeline(ByteSink);
			HeaderWritten = false;
			IsClosed = false;
		}

		internal void SetSinkFlag(bool value) {
			if (ByteSink != null) {
				ByteSink.ha(value);
			}
		}

		internal void SetStoreLevel(int level) {
			Pipeline.SetStoreLevel(level);
		}

		protected internal virtual void WriteHeader() {
		}

		protected internal virtual void WriteTrailer() {
		}

		public override void WriteByte(int value) {
			byte[] data = new byte[1];
			data[0] = (byte)value;
			Write(data, 0, 1);
		}

		public override void WriteBytes(byte[] data) {
			Write(data, 0, data.Length);
		}

		public override void Write(byte[] data, int offset, int count) {
			if (IsClosed) {
				throw new System.IO.IOException("Output stream was already closed.");
			}
			if (offset < 0 || offset + count > data.Length) {
				throw new System.Exception("Array index out of bounds.");
			}
			if (!HeaderWritten) {
				WriteHeader();
				HeaderWritten = true;
			}
			Pipeline.WriteChunk(data, offset, count);
		}

		/// <summary>
		/// A second Close returns at once. The header is written even when no data was, so an empty
		/// stream still has one.
		/// </summary>
		public override void Close() {
			if (IsClosed) {
				return;
			}
			if (!HeaderWritten) {
				WriteHeader();
			}
			Pipeline.FlushStream();
			WriteTrailer();
			ByteSink.Vk();
			ByteSink.Vo();
			IsClosed = true;
		}

		/// <summary>
		/// Flush runs FinishStream while Close runs FlushStream; EncodedOutputBuffer calls Flush
		/// and then Close when finishing.
		/// </summary>
		public override void Flush() {
			if (IsClosed) {
				throw new System.IO.IOException("Output stream was already closed.");
			}
			Pipeline.FinishStream();
			ByteSink.Vk();
		}

		protected internal void WriteInt32(int value) {
			Pipeline.WriteInt32(value);
		}
	}
}
