/*
 * Base for the encoders driven by CompressionPipeline. Input arrives through SetInput, subclasses
 * consume it in EncodeChunk, and encoded bits collect in OutputBits until EncodeInto copies them
 * out. State is 1 after BeginFlush, 3 after BeginFinish or once a subclass starts encoding, and 2
 * when flushed. The Is checks also require OutputBits to be empty.
 */
using SapHana.Metadata;

namespace SapHana.Metadata {
	internal abstract class CompressionEncoder {
		internal byte[] window;

		internal int BufferFill;

		internal int BufferPos;

		internal byte[] InputBuffer;

		internal int InputPos;

		internal int InputEnd;

		internal long TotalBytes;

		internal BitWriter OutputBits;

		internal int State;

		public abstract int EncodeChunk(byte[] buffer, int offset, int count);

		public virtual void Reset() {
			State = 0;
			TotalBytes = 0L;
			OutputBits.Clear();
			BufferFill = 1;
			BufferPos = 1;
		}

		public long GetTotalBytes() {
			return TotalBytes;
		}

		public bool IsInputFinished() {
			return InputPos == InputEnd && OutputBits.IsEmpty();
		}

		public bool IsFlushed() {
			return State == 2 && OutputBits.IsEmpty();
		}

		public bool IsIdle() {
			return State == 0 && OutputBits.IsEmpty();
		}

		public int EncodeInto(byte[] buffer, int offset, int count) {
			int read = OutputBits.ReadBytes(buffer, offset, count);
			TotalBytes += read;
			return read;
		}

		/// <summary>
		/// When bits are pending, it appends a 3-bit zero field, writes out the partial bytes, then
		/// writes 0 and 65535 as 16-bit values before copying out. Unlike EncodeInto, it does not
		/// add to TotalBytes.
		/// </summary>
		public int EncodeWithHeader(byte[] buffer, int offset, int count) {
			if (OutputBits.BitCount > 0) {
				OutputBits.WriteBits(0, 3);
				OutputBits.FlushBits();
				OutputBits.WriteBits(0, 16);
				OutputBits.WriteBits(65535, 16);
			}
			return OutputBits.ReadBytes(buffer, offset, count);
		}

		public void SetInput(byte[] buffer, int offset, int count) {
			InputBuffer = buffer;
			InputPos = offset;
			InputEnd = offset + count;
		}

		public void BeginFlush() {
			State = 1;
		}

		public void BeginFinish() {
			State = 3;
		}

		internal int ReadInputByte() {
			if (InputPos < InputEnd) {
				return InputBuffer[InputPos++] & 255;
			}
			return -1;
		}

		protected CompressionEncoder() {
		}

		internal static short UnsetMarker = -1;
	}
}
