/*
 * Feeds data through a CompressionEncoder and sends the encoder's output to an IByteSink,
 * optionally encrypting each byte with Cipher on the way. WriteChunk splits input into pieces of
 * at most 1000 bytes and drains the encoder after each piece. FlushStream and FinishStream switch
 * the encoder into its flush or finish state and drain it until it reports done. The WriteInt
 * helpers skip both encoder and cipher and write little-endian values straight to the sink.
 */
namespace SapHana.Metadata {
	internal class CompressionPipeline {
		protected internal CryptoKeys Cipher;

		private byte[] outputBuffer;

		protected internal CompressionEncoder Encoder;

		protected internal global::IByteSink Sink;

		public CompressionPipeline(global::IByteSink sink, CompressionEncoder encoder) {
			Sink = sink;
			outputBuffer = new byte[4096];
			Encoder = encoder;
		}

		public CompressionPipeline(global::IByteSink sink) : this(sink, new StoreEncoder()) {
		}

		public global::IByteSink GetSink() {
			return Sink;
		}

		public void SetStoreLevel(int level) {
			if (Encoder is StoreEncoder) {
				((StoreEncoder)Encoder).O(level);
			}
		}

		private int EncodeNext() {
			int produced = Encoder.EncodeChunk(outputBuffer, 0, outputBuffer.Length);
			EmitBytes(outputBuffer, produced);
			return produced;
		}

		/// <summary>
		/// Encrypts in place: each byte is XORed with the next key byte and the keys are updated
		/// with the plain byte, so data no longer holds plaintext afterwards.
		/// </summary>
		public void EmitBytes(byte[] data, int count) {
			if (Cipher != null) {
				for (int index = 0;
				index < count; index++) {
					byte encrypted = (byte)(data[index] ^ Cipher.GetDecryptByte());
					Cipher.UpdateKeys(data[index]);
					data[index] = encrypted;
				}
			}
			if (count > 0) {
				Sink.WriteData(data, 0, count);
			}
		}

		public virtual void WriteChunk(byte[] data, int offset, int count) {
			while (count > 0) {
				int chunk = count < 1000 ? count : 1000;
				Encoder.SetInput(data, offset, chunk);
				while (!Encoder.IsInputFinished()) {
					// A pass that produces nothing while input remains is reported as an
					// IOException rather than looping again.
					if (EncodeNext() <= 0 && !Encoder.IsInputFinished()) {
						throw new System.IO.IOException("Failed to deflate input.");
					}
				}
				offset += chunk;
				count -= chunk;
			}
		}

		public virtual void FlushStream() {
			Encoder.BeginFlush();
			while (!Encoder.IsFlushed()) {
				EncodeNext();
			}
			Sink.Vk();
		}

		public virtual void FinishStream() {
			Encoder.BeginFinish();
			while (!Encoder.IsIdle()) {
				if (EncodeNext() <= 0 && !Encoder.IsIdle()) {
					throw new ArchiveException(199, "Unable to deflate all input.");
				}
			}
			int remaining = Encoder.EncodeWithHeader(outputBuffer, 0, outputBuffer.Length);
			if (remaining > 0) {
				Sink.WriteData(outputBuffer, 0, remaining);
			}
			Sink.Vk();
		}

		public virtual void CloseSink() {
			Sink.Vo();
		}

		protected internal void WriteInt16(int value) {
			Sink.hY((byte)value);
			Sink.hY((byte)(value >> 8));
		}

		protected internal void WriteInt32(int value) {
			WriteInt16(value);
			WriteInt16(value >> 16);
		}

		/// <summary>
		/// Example: 0x0102030405060708 goes out as the bytes 08 07 06 05 04 03 02 01.
		/// </summary>
		protected internal void WriteInt64(long value) {
			WriteInt32((int)value);
			WriteInt32((int)(value >> 32));
		}
	}
}
