/*
 * Encodes byte blocks into an in-memory buffer and passes the encoded output to an
 * IProgressListener. SetPendingInput stores the next block. FlushPipeline creates the encoder
 * stream on first use, writes that block, and on finish flushes and closes the stream before
 * handing the buffer's bytes to EmitOutput. CaptureAndFinish also collects the final output so
 * GetAccumulatedBytes can return it.
 */
using SapHana.Metadata;

namespace SapHana.Metadata {
	internal sealed class EncodedOutputBuffer : MimeBase {
		public int EncoderType;

		private byte[] pendingInput;

		private IProgressListener progressListener;

		private MemoryBuffer2 buffer;

		private ContentStream encoderStream;

		private bool capturing;

		private bool writeHeader;

		private ByteBuffer captured = new ByteBuffer();

		private int compressionLevel = 4;

		public EncodedOutputBuffer(object listener, object owner) : base(owner) {
			if (listener is IProgressListener) {
				progressListener = (IProgressListener)listener;
			}
		}

		public void SetCompressionLevel(int level) {
			compressionLevel = level;
		}

		public void SetWriteHeader(bool value) {
			writeHeader = value;
		}

		public void SetEncoderType(int type) {
			EncoderType = type;
		}

		/// <summary>
		/// EncoderType picks TarOutputStream for KindPrimary, SecondaryStreamEncoder for
		/// KindFiltered or a plain CompressionStream2 for KindBasic; any other value wraps a null
		/// stream. writeHeader and compressionLevel are applied to the chosen stream.
		/// </summary>
		private ContentStream CreateEncoderStream(System.IO.Stream target) {
			CompressionStream2 stream = null;
			if (EncoderType == KindPrimary) {
				stream = new TarOutputStream((ContentStream)target);
			} else if (EncoderType == KindFiltered) {
				stream = new SecondaryStreamEncoder((ContentStream)target);
			} else if (EncoderType == KindBasic) {
				stream = new CompressionStream2((ContentStream)target);
			}
			if (stream != null) {
				stream.SetSinkFlag(writeHeader);
				stream.SetStoreLevel(compressionLevel);
			}
			return (ContentStream)(System.IO.Stream)new StreamWrapper(stream);
		}

		public void FlushPipeline(bool finish) {
			try {
				if (encoderStream == null) {
					if (buffer == null) {
						buffer = new MemoryBuffer2();
					}
					encoderStream = CreateEncoderStream(buffer);
				}
				if (pendingInput != null && pendingInput.Length != 0) {
					encoderStream.Write(pendingInput, 0, pendingInput.Length);
					pendingInput = null;
				}
				if (finish) {
					encoderStream.Flush();
					encoderStream.Close();
					encoderStream = null;
				}
				// Without finish, the output so far is emitted and the buffer is kept, after v is
				// called on it, for the next call. With finish, both the buffer and the encoder
				// stream are dropped, so the next call starts fresh.
				byte[] output = buffer.u();
				EmitOutput(output);
				if (finish) {
					buffer = null;
				} else {
					buffer.v();
				}
			} catch (System.IO.IOException ex) {
				throw new ArchiveException(ex);
			}
		}

		public void SetPendingInput(byte[] data) {
			pendingInput = data;
		}

		private void EmitOutput(byte[] data) {
			if (data != null && data.Length != 0) {
				if (capturing) {
					captured.m(data);
				}
				if (progressListener != null) {
					progressListener.VQ(data);
				}
			}
		}

		public override void ReportProgress(int code, string message) {
			if (progressListener != null) {
				progressListener.xa(code, message);
			}
		}

		public byte[] GetAccumulatedBytes() {
			return captured.B();
		}

		/// <summary>
		/// captured is cleared with i first, so only this call's output is accumulated; capturing
		/// is switched off again even if flushing throws.
		/// </summary>
		public void CaptureAndFinish() {
			try {
				capturing = true;
				captured.i();
				FlushPipeline(true);
			} finally {
				capturing = false;
			}
		}

		public static int KindBasic = 0;

		public static int KindFiltered = 1;

		public static int KindPrimary = 2;
	}
}
