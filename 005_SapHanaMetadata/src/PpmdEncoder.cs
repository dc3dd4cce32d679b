/*
 * Encoder that writes a two-byte header holding the model order and the sub-allocation size, then
 * runs input through PpmdModel.m into OutputBits and copies the result out through EncodeInto. A
 * flush finalises the model with an empty RangeState and moves to state 2.
 */
using SapHana.Metadata;

namespace SapHana.Metadata {
	internal sealed class PpmdEncoder : CompressionEncoder {
		private bool headerWritten;

		private PpmdModel model;

		private int maxOrder = 16;

		private int subAllocSize = 64;

		public PpmdEncoder(int maxOrder, int subAllocSize) {
			this.maxOrder = maxOrder;
			this.subAllocSize = subAllocSize;
			OutputBits = new BitWriter();
			State = 0;
			TotalBytes = 0L;
			window = new byte[65535];
			BufferFill = 0;
			BufferPos = 0;
			Reset();
		}

		public override int EncodeChunk(byte[] buffer, int offset, int count) {
			try {
				int state = State;
				if (state == 1) {
					// The header is written here only when no input was encoded since the last
					// flush, because the input path sets headerWritten.
					if (!headerWritten) {
						// maxOrder-1 fills the low 4 bits and subAllocSize-1 starts at bit 4.
						// Example: 16 and 64 give 15 | 63<<4 = 1023, written as the bytes 255 and
						// 3.
						int header = 65535 & (maxOrder - 1 | subAllocSize - 1 << 4);
						OutputBits.WriteBits(header & 255, 8);
						OutputBits.WriteBits(header >> 8 & 255, 8);
					}
					if (model == null) {
						model = new PpmdModel(maxOrder, subAllocSize);
						if (!model.e(0L)) {
							throw new ArchiveException(153, "Memory allocation for PPMd failed!");
						}
					}
					PpmdModel.RangeState endState = new PpmdModel.RangeState();
					model.m(endState, OutputBits);
					int flushed = EncodeInto(buffer, offset, count);
					State = 2;
					headerWritten = false;
					return flushed;
				}
				if (state != 0 && state != 3) {
					return 0;
				}
				if (state == 0) {
					int header = 65535 & (maxOrder - 1 | subAllocSize - 1 << 4);
					OutputBits.WriteBits(header & 255, 8);
					OutputBits.WriteBits(header >> 8 & 255, 8);
					model = new PpmdModel(maxOrder, subAllocSize);
					if (!model.e(0L)) {
						throw new ArchiveException(153, "Memory allocation for PPMd failed!");
					}
					State = 3;
				}
				headerWritten = true;
				PpmdModel.RangeState inputState = new PpmdModel.RangeState(this);
				int status = model.m(inputState, OutputBits);
				int produced = EncodeInto(buffer, offset, count);
				// A status of 1 from m moves the encoder to state 2, the same state a flush ends
				// in.
				if (status == 1) {
					State = 2;
				}
				return produced;
			} catch (System.Exception) {
				throw new ArchiveException(101, "Error encoding data.");
			}
		}
	}
}
