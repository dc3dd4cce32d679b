/*
 * Packs variable-width bit fields least significant bit first into a growable byte buffer and
 * hands them out as bytes. WriteBits emits two bytes whenever 16 bits collect, FlushBits writes
 * out a partial remainder, and ReadBytes copies pending bytes and rewinds both positions once
 * everything has been read.
 */
using SapHana.Metadata;

namespace SapHana.Metadata {
	internal sealed class BitWriter {
		protected internal byte[] Buffer;

		internal int ReadPos;

		internal int WritePos;

		internal int BitBuffer;

		internal int BitCount;

		/// <summary>
		/// Kept 20 bytes below the buffer length, so the two-byte stores in WriteBits stay in range
		/// after a Grow.
		/// </summary>
		internal int FlushThreshold;

		public BitWriter() {
			Buffer = new byte[33068];
			FlushThreshold = 33048;
		}

		public void Clear() {
			ReadPos = 0;
			WritePos = 0;
			BitCount = 0;
		}

		public void Grow() {
			byte[] grown = new byte[Buffer.Length * 2];
			ArrayUtil.F(Buffer, 0, grown, 0, Buffer.Length);
			Buffer = grown;
			FlushThreshold = Buffer.Length - 20;
		}

		public void FlushBits() {
			if (WritePos == Buffer.Length) {
				Grow();
			}
			if (BitCount > 0) {
				Buffer[WritePos++] = (byte)BitBuffer;
			}
			if (BitCount > 8) {
				Buffer[WritePos++] = (byte)(BitBuffer >> 8);
			}
			BitBuffer = 0;
			BitCount = 0;
		}

		/// <summary>
		/// Example: with BitCount 12, writing value 5 in 6 bits places it at bit 12 and gives 18
		/// bits; the low 16 go out as two bytes, leaving 2 bits.
		/// </summary>
		public void WriteBits(int value, int count) {
			BitBuffer |= value << BitCount;
			BitCount += count;
			if (BitCount >= 16) {
				if (WritePos > FlushThreshold) {
					Grow();
				}
				Buffer[WritePos++] = (byte)BitBuffer;
				Buffer[WritePos++] = (byte)(BitBuffer >> 8);
				BitBuffer >>= 16;
				BitCount -= 16;
			}
		}

		public bool IsEmpty() {
			return WritePos == 0;
		}

		/// <summary>
		/// A full pending byte is moved into the buffer first, so it can be read before the next
		/// 16-bit boundary.
		/// </summary>
		public int ReadBytes(byte[] target, int offset, int count) {
			if (BitCount >= 8) {
				Buffer[WritePos++] = (byte)BitBuffer;
				BitBuffer >>= 8;
				BitCount -= 8;
			}
			count = System.Math.Min(count, WritePos - ReadPos);
			ArrayUtil.F(Buffer, ReadPos, target, offset, count);
			ReadPos += count;
			if (ReadPos == WritePos) {
				WritePos = 0;
				ReadPos = 0;
			}
			return count;
		}
	}
}
