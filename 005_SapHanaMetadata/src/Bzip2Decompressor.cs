/*
 * Decodes bzip2 data as a read-only stream. Open wraps the compressed source in a Reader that
 * pulls bits most significant first. When the current block's bytes are used up, Read asks
 * NextBlock for another, and a new stream header is read where a stream has ended. Decode undoes
 * the Huffman, move-to-front and zero-run coding, inverts the Burrows-Wheeler transform through a
 * linked array and expands the four-byte runs. It then checks the block CRC and folds it into the
 * stream CRC, which the end marker is checked against. Read copies from the decoded block held in
 * output.
 */
using System;
using System.IO;

namespace SapHana.Metadata {
	/// <summary>
	/// The bzip2 decoder of a DeflateDecoderStream (zip method 12, OpenPGP compression 3): Open
	/// reads the compressed source block by block (Huffman and move-to-front decoding, inverse
	/// Burrows-Wheeler transform, run-length decoding) and checks each block's CRC and the
	/// stream's. Concatenated streams are read one after another.
	/// </summary>
	internal sealed class Bzip2Decompressor : Decompressor {
		public override Stream Open(ContentStream compressed) {
			return new Reader(new SourceStream(compressed));
		}

		private sealed class Reader : Stream {
			/// <summary>
			/// CRC-32 table, most significant bit first, with polynomial 0x04C11DB7 as bzip2 uses;
			/// each entry is the CRC of one byte value placed in the top eight bits.
			/// </summary>
			private static readonly uint[] CrcTable = MakeTable();
			private readonly Stream input;
			/// <summary>
			/// Unconsumed input bits sit in the low bitCount bits; anything shifted past bit 31 has
			/// already been used.
			/// </summary>
			private uint bits;
			private int bitCount;
			/// <summary>
			/// Zero means no stream is open, so the next block must be preceded by a stream header.
			/// </summary>
			private int blockSize;
			private uint combined;
			private MemoryStream block = new MemoryStream();
			private byte[] output = new byte[0];
			private int position;
			private bool ended;

			internal Reader(Stream input) {
				this.input = input;
			}

			private static uint[] MakeTable() {
				uint[] table = new uint[256];
				for (uint i = 0; i < 256; i++) {
					uint c = i << 24;
					for (int k = 0; k < 8; k++) {
						c = (c & 0x80000000) != 0 ? c << 1 ^ 0x04C11DB7 : c << 1;
					}
					table[i] = c;
				}
				return table;
			}

			/// <summary>
			/// Returns the next count bits, first bit most significant, topping up a byte at a
			/// time. count must be at most 24 so the buffer and the mask stay within 32 bits.
			/// Running out of input here throws, since a block cannot end mid-field.
			/// </summary>
			private int Bits(int count) {
				while (bitCount < count) {
					int b = input.ReadByte();
					if (b < 0) {
						throw new InvalidDataException("Unexpected end of bzip2 data.");
					}
					bits = bits << 8 | (uint)b;
					bitCount += 8;
				}
				bitCount -= count;
				return (int)(bits >> bitCount & ((1u << count) - 1));
			}

			/// <summary>
			/// Two 16-bit reads, because one 32-bit read would overflow the mask in Bits.
			/// </summary>
			private uint Bits32() { return (uint)Bits(16) << 16 | (uint)Bits(16); }

			/// <summary>Reads "BZh" and the block size; false at the end of the data.</summary>
			private bool StreamHeader() {
				// A concatenated stream starts on a byte boundary, so the padding bits left from
				// the previous stream are dropped.
				bitCount -= bitCount % 8;
				// A whole buffered byte comes from bits; otherwise the byte is read directly, so a
				// clean end of input returns false instead of throwing.
				int first = bitCount >= 8 ? Bits(8) : input.ReadByte();
				if (first < 0) {
					return false;
				}
				if (first != 'B' || Bits(8) != 'Z' || Bits(8) != 'h') {
					throw new InvalidDataException("Not bzip2 data.");
				}
				int level = Bits(8) - '0';
				if (level < 1 || level > 9) {
					throw new InvalidDataException("Invalid bzip2 block size.");
				}
				blockSize = level * 100000;
				combined = 0;
				return true;
			}

			private bool NextBlock() {
				while (true) {
					if (blockSize == 0 && !StreamHeader()) {
						return false;
					}
					int high = Bits(24);
					int low = Bits(24);
					if (high == 0x177245 && low == 0x385090) {
						if (Bits32() != combined) {
							throw new InvalidDataException("bzip2 stream CRC error.");
						}
						// Clearing blockSize sends the loop to look for another concatenated
						// stream.
						blockSize = 0;
						continue;
					}
					if (high != 0x314159 || low != 0x265359) {
						throw new InvalidDataException("Invalid bzip2 block header.");
					}
					Decode();
					return true;
				}
			}

			private void Decode() {
				uint expected = Bits32();
				if (Bits(1) != 0) {
					throw new InvalidDataException("Randomized bzip2 blocks are not supported.");
				}
				// The row of the sorted rotations that holds the original block, where the inverse
				// transform starts.
				int origin = Bits(24);
				byte[] symbols = new byte[256];
				int used = 0;
				// One bit per range of 16 byte values, then a 16-bit map for each set range.
				// symbols lists the used bytes in ascending order, so move-to-front indexes refer
				// to this compacted set.
				int ranges = Bits(16);
				for (int i = 0; i < 16; i++) {
					if ((ranges >> (15 - i) & 1) != 0) {
						int map = Bits(16);
						for (int j = 0; j < 16; j++) {
							if ((map >> (15 - j) & 1) != 0) {
								symbols[used++] = (byte)(i * 16 + j);
							}
						}
					}
				}
				// Symbols 0 and 1 are zero-run digits, 2 to used are move-to-front indexes 1 to
				// used-1, and used+1 ends the block.
				int alphabet = used + 2;
				int groups = Bits(3);
				int selectorCount = Bits(15);
				if (groups < 2 || groups > 6 || selectorCount == 0) {
					throw new InvalidDataException("Invalid bzip2 Huffman tables.");
				}
				byte[] order = new byte[groups];
				for (int i = 0; i < groups; i++) {
					order[i] = (byte)i;
				}
				byte[] selectors = new byte[selectorCount];
				// Each selector is a unary count of 1 bits, used as a move-to-front index into
				// order. For example, the bits 1, 1, 0 pick the table at position 2 and move it to
				// the front.
				for (int i = 0; i < selectorCount; i++) {
					int j = 0;
					while (Bits(1) == 1) {
						if (++j >= groups) {
							throw new InvalidDataException("Invalid bzip2 selector.");
						}
					}
					byte value = order[j];
					Array.Copy(order, 0, order, 1, j);
					order[0] = value;
					selectors[i] = value;
				}
				int[][] limit = new int[groups][];
				int[][] bases = new int[groups][];
				int[][] perm = new int[groups][];
				int[] minLength = new int[groups];
				for (int t = 0; t < groups; t++) {
					int[] lengths = new int[alphabet];
					// Lengths are delta coded from a five-bit start: 1 then 0 adds one, 1 then 1
					// subtracts one, and a 0 bit fixes the length for the current symbol.
					int current = Bits(5);
					for (int i = 0; i < alphabet; i++) {
						while (Bits(1) == 1) {
							current += Bits(1) == 0 ? 1 : -1;
						}
						if (current < 1 || current > 20) {
							throw new InvalidDataException("Invalid bzip2 code length.");
						}
						lengths[i] = current;
					}
					Tables(lengths, alphabet, out limit[t], out bases[t], out perm[t], out minLength[t]);
				}
				byte[] mtf = new byte[256];
				for (int i = 0; i < 256; i++) {
					mtf[i] = (byte)i;
				}
				int[] counts = new int[256];
				// Low eight bits hold the decoded byte, and a link index is added above them
				// later; with at most 900000 entries, the shifted index stays below 2^31.
				int[] tt = new int[blockSize];
				int length = 0;
				int run = 0;
				int weight = 1;
				int group = -1;
				int left = 0;
				while (true) {
					// Each selector covers 50 symbols, so running out of selectors before the
					// end-of-block symbol means the data is corrupt.
					if (left == 0) {
						if (++group >= selectorCount) {
							throw new InvalidDataException("Invalid bzip2 data.");
						}
						left = 50;
					}
					left--;
					int table = selectors[group];
					int size = minLength[table];
					int code = Bits(size);
					// Canonical decoding: the code is extended a bit at a time until it is no
					// greater than the largest code of its length, then mapped through bases and
					// perm to a symbol.
					while (size < 20 && code > limit[table][size]) {
						code = code << 1 | Bits(1);
						size++;
					}
					int symbol = perm[table][code - bases[table][size]];
					if (symbol <= 1) {
						// Zero runs are bijective base two, lowest digit first, with symbol 0
						// worth 1 and symbol 1 worth 2 at each place. For example, symbols 1 then
						// 0 give 2 + 1*2 = 4 repeats.
						run += (symbol + 1) * weight;
						weight <<= 1;
						continue;
					}
					if (run > 0) {
						// A finished run repeats the byte at the front of the move-to-front list
						// and is written before the symbol that ended it.
						byte b = symbols[mtf[0]];
						if (length + run > blockSize) {
							throw new InvalidDataException("bzip2 block too long.");
						}
						counts[b] += run;
						while (run-- > 0) {
							tt[length++] = b;
						}
						run = 0;
						weight = 1;
					}
					if (symbol == alphabet - 1) {
						break;
					}
					int index = symbol - 1;
					byte front = mtf[index];
					Array.Copy(mtf, 0, mtf, 1, index);
					mtf[0] = front;
					if (length >= blockSize) {
						throw new InvalidDataException("bzip2 block too long.");
					}
					counts[symbols[front]]++;
					tt[length++] = symbols[front];
				}
				if (origin >= length) {
					throw new InvalidDataException("Invalid bzip2 origin pointer.");
				}
				// start[b] is the first row of byte b in the sorted first column. Each row i is
				// linked in at its byte's slot there, so following the links walks the block in
				// its original order.
				int[] start = new int[256];
				for (int i = 1; i < 256; i++) {
					start[i] = start[i - 1] + counts[i - 1];
				}
				for (int i = 0; i < length; i++) {
					tt[start[tt[i] & 0xFF]++] |= i << 8;
				}
				block.SetLength(0);
				uint crc = 0xFFFFFFFF;
				int pointer = tt[origin] >> 8;
				int last = -1;
				int same = 0;
				for (int i = 0; i < length; i++) {
					pointer = tt[pointer];
					int b = pointer & 0xFF;
					pointer >>= 8;
					// After four equal bytes, the next value is a repeat count rather than data:
					// a, a, a, a, 3 gives seven a bytes. Resetting last stops the count from being
					// taken as a fifth a.
					if (same == 4) {
						for (int k = 0; k < b; k++) {
							block.WriteByte((byte)last);
							crc = crc << 8 ^ CrcTable[(crc >> 24) ^ (uint)last];
						}
						same = 0;
						last = -1;
						continue;
					}
					same = b == last ? same + 1 : 1;
					last = b;
					block.WriteByte((byte)b);
					crc = crc << 8 ^ CrcTable[(crc >> 24) ^ (uint)b];
				}
				crc = ~crc;
				if (crc != expected) {
					throw new InvalidDataException("bzip2 block CRC error.");
				}
				// Same fold as the encoder: the stream CRC is rotated left one bit and XORed with
				// the block CRC.
				combined = (combined << 1 | combined >> 31) ^ crc;
				output = block.ToArray();
				position = 0;
			}

			private static void Tables(int[] lengths, int alphabet, out int[] limit, out int[] bases, out int[] perm, out int minLength) {
				minLength = 32;
				int maxLength = 0;
				for (int i = 0; i < alphabet; i++) {
					minLength = Math.Min(minLength, lengths[i]);
					maxLength = Math.Max(maxLength, lengths[i]);
				}
				perm = new int[alphabet];
				int p = 0;
				for (int size = minLength; size <= maxLength; size++) {
					for (int j = 0; j < alphabet; j++) {
						if (lengths[j] == size) {
							perm[p++] = j;
						}
					}
				}
				bases = new int[23];
				limit = new int[23];
				for (int i = 0; i < alphabet; i++) {
					bases[lengths[i] + 1]++;
				}
				for (int i = 1; i < 23; i++) {
					bases[i] += bases[i - 1];
				}
				int vector = 0;
				for (int size = minLength; size <= maxLength; size++) {
					vector += bases[size + 1] - bases[size];
					limit[size] = vector - 1;
					vector <<= 1;
				}
				for (int size = maxLength + 1; size < 23; size++) {
					limit[size] = int.MaxValue;
				}
				for (int size = minLength + 1; size <= maxLength; size++) {
					bases[size] = ((limit[size - 1] + 1) << 1) - bases[size];
				}
			}

			public override int Read(byte[] buffer, int offset, int count) {
				// Loops until a block yields data or the input ends. The ended flag keeps later
				// calls from reading the input again.
				while (position >= output.Length) {
					if (ended || !NextBlock()) {
						ended = true;
						return 0;
					}
				}
				int n = Math.Min(count, output.Length - position);
				Array.Copy(output, position, buffer, offset, n);
				position += n;
				return n;
			}

			public override bool CanRead { get { return true; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return false; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }

			protected override void Dispose(bool disposing) {
				if (disposing) {
					input.Dispose();
				}
				base.Dispose(disposing);
			}
		}
	}
}
