/*
 * Encoder that passes every input byte to a Bzip2Encoder and receives that encoder's output
 * through its own WriteData, which forwards it to chainedSink and counts it in TotalBytes.
 * EncodeChunk returns 0 on every path, so output reaches the pipeline only through the chained
 * sink.
 */
using SapHana.Metadata;

namespace SapHana.Metadata {
	internal sealed class ModelOrderEncoder : CompressionEncoder, IOutputChainable, IByteSink {
		private Bzip2Encoder blockEncoder;

		private IByteSink chainedSink;

		private int blockSize = 16;

		public ModelOrderEncoder(int blockSize) {
			this.blockSize = blockSize;
			State = 0;
			OutputBits = new BitWriter();
			Reset();
		}

		public override int EncodeChunk(byte[] buffer, int offset, int count) {
			try {
				int state = State;
				// A flush request calls q on the block encoder, creating one first if needed, and
				// moves to state 2. State 0 starts a new block encoder sized by count, or by 4096
				// when count is not positive.
				if (state == 1) {
					if (blockEncoder == null) {
						blockEncoder = new Bzip2Encoder(null, blockSize, this, count);
					}
					blockEncoder.q();
					State = 2;
					return 0;
				}
				if (state != 0 && state != 3) {
					return 0;
				}
				if (state == 0) {
					State = 3;
					blockEncoder = new Bzip2Encoder(null, blockSize, this, count > 0 ? count : 4096);
				}
				if (!IsInputFinished()) {
					while (true) {
						int value = ReadInputByte();
						if (value == -1) {
							break;
						}
						blockEncoder.v(value);
					}
				}
				return 0;
			} catch (System.Exception) {
				throw new ArchiveException(104, "Error encoding data.");
			}
		}

		public void SetChainedSink(IByteSink sink) {
			chainedSink = sink;
		}

		public void WriteData(byte[] buffer, int offset, int count) {
			if (chainedSink != null) {
				try {
					chainedSink.WriteData(buffer, offset, count);
				} catch (System.Exception) {
					throw;
				}
			}
			TotalBytes += count;
		}
	}
}
