/*
 * Decodes LZMA range-coded data into a circular window that also serves as the dictionary. Bit,
 * DirectBits, Tree and ReverseTree pull bits from the range coder and adapt the probability
 * arrays, and Decode combines them into literals, matches and repeated matches that copy from the
 * window through rep0. The window, its counters, the state and the rep distances persist between
 * calls, so chunks decoded in turn after one ResetDictionary share their history. SetLcLpPb must
 * be followed by ResetState before decoding, because only ResetState fills the literal table.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The LZMA decoder: hQ takes the five property bytes (lc/lp/pb and the dictionary size), YN
	/// decodes a stream of outSize bytes (up to the end marker when outSize is negative). LZMA2
	/// drives the same decoder chunk by chunk (DecodeChunk, AppendStored, the resets).
	/// </summary>
	internal sealed class LzmaDecoderCore
	{
		/// <summary>
		/// Range is renormalised, by shifting one byte into code, whenever it drops below 2^24.
		/// </summary>
		private const int TopValue = 1 << 24;

		private int lc = 3;
		private int lp;
		private int pb = 2;
		private int dictionarySize = 1 << 22;
		private byte[] window;
		/// <summary>
		/// windowTotal counts every byte put since the last dictionary reset and drives posState,
		/// the literal context and the distance check, while windowPos wraps around the window.
		/// </summary>
		private long windowTotal;
		private int windowPos;
		private int state;
		/// <summary>
		/// rep0 holds the last distance minus one, so 0 means the byte just written.
		/// </summary>
		private uint rep0, rep1, rep2, rep3;

		private readonly ushort[] isMatch = new ushort[12 << 4];
		private readonly ushort[] isRep = new ushort[12];
		private readonly ushort[] isRepG0 = new ushort[12];
		private readonly ushort[] isRepG1 = new ushort[12];
		private readonly ushort[] isRepG2 = new ushort[12];
		private readonly ushort[] isRep0Long = new ushort[12 << 4];
		private readonly ushort[] posSlot = new ushort[4 << 6];
		/// <summary>
		/// The 114 entries cover slots 4 to 13: slot 13 has base 96 and offset 82, which reaches
		/// index 113.
		/// </summary>
		private readonly ushort[] posSpecial = new ushort[114];
		private readonly ushort[] align = new ushort[16];
		/// <summary>
		/// Layout: two choice bits, 8 low lengths per posState (16×8), 8 mid lengths per posState,
		/// then 256 high lengths.
		/// </summary>
		private readonly ushort[] lenCoder = new ushort[2 + (16 << 3) + (16 << 3) + 256];
		private readonly ushort[] repLenCoder = new ushort[2 + (16 << 3) + (16 << 3) + 256];
		private ushort[] literal;

		private Stream input;
		private uint range;
		private uint code;

		public void hQ(byte[] properties)
		{
			if (properties.Length < 5)
			{
				throw new LzmaException("Invalid LZMA properties.");
			}
			SetLcLpPb(properties[0]);
			// Bytes 1 to 4 are the little-endian dictionary size.
			int size = properties[1] | (properties[2] << 8) | (properties[3] << 16) | (properties[4] << 24);
			dictionarySize = Math.Max(size, 4096);
		}

		internal void SetLcLpPb(int value)
		{
			// Example: 0x5D = 93 gives lc 3, lp 0 and pb 2, and a literal table of 0x300 << 3 =
			// 6144 entries.
			if (value >= 9 * 5 * 5)
			{
				throw new LzmaException("Invalid LZMA properties.");
			}
			lc = value % 9;
			value /= 9;
			lp = value % 5;
			pb = value / 5;
			literal = new ushort[0x300 << (lc + lp)];
		}

		internal void SetDictionarySize(int size)
		{
			dictionarySize = Math.Max(size, 4096);
		}

		public void YN(ContentStream inStream, ContentStream outStream, long inSize, long outSize, object progress)
		{
			ResetDictionary();
			ResetState();
			if (outSize == 0)
			{
				return;
			}
			input = new Decompressor.SourceStream(inStream);
			StartRange();
			Decode(outStream, outSize);
		}

		internal void ResetDictionary()
		{
			// The window is reused when its size is unchanged; only the positions are cleared.
			if (window == null || window.Length != dictionarySize)
			{
				window = new byte[dictionarySize];
			}
			windowPos = 0;
			windowTotal = 0;
		}

		internal void ResetState()
		{
			if (literal == null)
			{
				// Allocates the literal table from the current lc, lp and pb (3, 0 and 2 by
				// default).
				SetLcLpPb(lc + 9 * (lp + 5 * pb));
			}
			foreach (ushort[] probs in new[] { isMatch, isRep, isRepG0, isRepG1, isRepG2, isRep0Long, posSlot, posSpecial, align, lenCoder, repLenCoder, literal })
			{
				// 1024 is half of 2048, the 11-bit probability scale, so every bit starts at even
				// odds.
				Array.Fill(probs, (ushort)1024);
			}
			state = 0;
			rep0 = rep1 = rep2 = rep3 = 0;
		}

		/// <summary>
		/// Decodes one LZMA2 chunk of unpackedSize bytes from its packed bytes.
		/// </summary>
		internal void DecodeChunk(byte[] packed, int unpackedSize, Stream output)
		{
			// The range coder restarts on each chunk's packed bytes, while the window and the
			// state carry over.
			input = new MemoryStream(packed, false);
			StartRange();
			Decode(output, unpackedSize);
		}

		/// <summary>
		/// Adds the bytes of an LZMA2 stored chunk to the output and the dictionary.
		/// </summary>
		internal void AppendStored(byte[] data, Stream output)
		{
			foreach (byte value in data)
			{
				PutByte(value);
			}
			output.Write(data, 0, data.Length);
		}

		private void StartRange()
		{
			range = 0xFFFFFFFFu;
			code = 0;
			for (int index = 0; index < 5; index++)
			{
				code = (code << 8) | NextByte();
			}
		}

		private uint NextByte()
		{
			int value = input.ReadByte();
			if (value < 0)
			{
				throw new LzmaException("The LZMA data is truncated.");
			}
			return (uint)value;
		}

		private int Bit(ushort[] probs, int index)
		{
			// bound splits range in proportion to the probability of a 0, the chosen side becomes
			// the new range, and the probability moves 1/32 of the way towards the observed bit.
			uint bound = (range >> 11) * probs[index];
			int bit;
			if (code < bound)
			{
				range = bound;
				probs[index] += (ushort)((2048 - probs[index]) >> 5);
				bit = 0;
			}
			else
			{
				range -= bound;
				code -= bound;
				probs[index] -= (ushort)(probs[index] >> 5);
				bit = 1;
			}
			if (range < TopValue)
			{
				range <<= 8;
				code = (code << 8) | NextByte();
			}
			return bit;
		}

		private uint DirectBits(int count)
		{
			uint result = 0;
			for (int index = 0; index < count; index++)
			{
				range >>= 1;
				// t is 1 when code is below the halved range, because the subtraction wraps and
				// sets the top bit; this gives bit 0 and leaves code unchanged, and otherwise
				// range is subtracted and the bit is 1.
				uint t = (code - range) >> 31;
				code -= range & (t - 1);
				result = (result << 1) | (1 - t);
				if (range < TopValue)
				{
					range <<= 8;
					code = (code << 8) | NextByte();
				}
			}
			return result;
		}

		private int Tree(ushort[] probs, int offset, int bits)
		{
			// m walks a binary tree from node 1; after bits steps it lies in [2^bits, 2^(bits+1)),
			// and subtracting 2^bits gives the symbol.
			int m = 1;
			for (int index = 0; index < bits; index++)
			{
				m = (m << 1) | Bit(probs, offset + m);
			}
			return m - (1 << bits);
		}

		private int ReverseTree(ushort[] probs, int offset, int bits)
		{
			int m = 1;
			int symbol = 0;
			for (int index = 0; index < bits; index++)
			{
				int bit = Bit(probs, offset + m);
				m = (m << 1) | bit;
				symbol |= bit << index;
			}
			return symbol;
		}

		private int Length(ushort[] probs, int posState)
		{
			// Lengths 0-7 and 8-15 use per-posState trees and 16-271 a shared 8-bit tree; callers
			// add 2, giving lengths 2 to 273.
			if (Bit(probs, 0) == 0)
			{
				return Tree(probs, 2 + (posState << 3), 3);
			}
			if (Bit(probs, 1) == 0)
			{
				return 8 + Tree(probs, 2 + (16 << 3) + (posState << 3), 3);
			}
			return 16 + Tree(probs, 2 + (16 << 3) + (16 << 3), 8);
		}

		private byte GetByte(uint distance)
		{
			// A distance of 0 reads the byte just before windowPos, wrapping to the end of the
			// window.
			int index = windowPos - (int)distance - 1;
			if (index < 0)
			{
				index += window.Length;
			}
			return window[index];
		}

		private void PutByte(byte value)
		{
			window[windowPos++] = value;
			if (windowPos == window.Length)
			{
				windowPos = 0;
			}
			windowTotal++;
		}

		private void Decode(Stream output, long outSize)
		{
			byte[] pending = new byte[65536];
			int pendingCount = 0;
			long done = 0;
			int pbMask = (1 << pb) - 1;
			int lpMask = (1 << lp) - 1;
			while (outSize < 0 || done < outSize)
			{
				int posState = (int)(windowTotal & pbMask);
				if (Bit(isMatch, (state << 4) + posState) == 0)
				{
					int previous = windowTotal > 0 ? GetByte(0) : 0;
					// Literal context combines the low lp bits of the position with the top lc
					// bits of the previous byte; for example lc 3, lp 0 and previous byte 0x41
					// give 0x300 * 2 = 1536.
					int offset = 0x300 * ((((int)windowTotal & lpMask) << lc) + (previous >> (8 - lc)));
					int symbol = 1;
					// After a match (state 7 and up), the byte at rep0 steers the probabilities
					// until the first bit that differs, and then the plain loop finishes the byte.
					if (state >= 7)
					{
						int matchByte = GetByte(rep0);
						while (symbol < 0x100)
						{
							int matchBit = (matchByte >> 7) & 1;
							matchByte <<= 1;
							int bit = Bit(literal, offset + ((1 + matchBit) << 8) + symbol);
							symbol = (symbol << 1) | bit;
							if (matchBit != bit)
							{
								break;
							}
						}
					}
					while (symbol < 0x100)
					{
						symbol = (symbol << 1) | Bit(literal, offset + symbol);
					}
					// States 0-3 go to 0, states 4-9 drop by 3 and states 10-11 drop by 6.
					state = state < 4 ? 0 : (state < 10 ? state - 3 : state - 6);
					Emit((byte)symbol, output, pending, ref pendingCount);
					done++;
					continue;
				}
				int length;
				if (Bit(isRep, state) == 1)
				{
					if (windowTotal == 0)
					{
						throw new LzmaException("The LZMA data is invalid.");
					}
					if (Bit(isRepG0, state) == 0)
					{
						// A zero here means a single-byte repeat of rep0 with no length.
						if (Bit(isRep0Long, (state << 4) + posState) == 0)
						{
							state = state < 7 ? 9 : 11;
							Emit(GetByte(rep0), output, pending, ref pendingCount);
							done++;
							continue;
						}
					}
					else
					{
						uint distance;
						if (Bit(isRepG1, state) == 0)
						{
							distance = rep1;
						}
						else
						{
							if (Bit(isRepG2, state) == 0)
							{
								distance = rep2;
							}
							else
							{
								// The chosen older distance moves to rep0, and the distances in
								// front of it shift back one place.
								distance = rep3;
								rep3 = rep2;
							}
							rep2 = rep1;
						}
						rep1 = rep0;
						rep0 = distance;
					}
					length = Length(repLenCoder, posState) + 2;
					state = state < 7 ? 8 : 11;
				}
				else
				{
					rep3 = rep2;
					rep2 = rep1;
					rep1 = rep0;
					length = Length(lenCoder, posState) + 2;
					state = state < 7 ? 7 : 10;
					// The slot tree is chosen by length: lengths 2, 3 and 4 use trees 0-2, and
					// lengths of 5 or more use tree 3.
					int slot = Tree(posSlot, Math.Min(length - 2, 3) << 6, 6);
					if (slot >= 4)
					{
						// Example: slot 9 gives 3 extra bits on a base of (2|1)<<3 = 24, so
						// distances 24 to 31; slots 14 and up read their middle bits directly and
						// the low 4 bits from the align tree.
						int directBits = (slot >> 1) - 1;
						rep0 = (uint)((2 | (slot & 1)) << directBits);
						if (slot < 14)
						{
							rep0 += (uint)ReverseTree(posSpecial, (int)rep0 - slot - 1, directBits);
						}
						else
						{
							rep0 += DirectBits(directBits - 4) << 4;
							rep0 += (uint)ReverseTree(align, 0, 4);
						}
					}
					else
					{
						rep0 = (uint)slot;
					}
					// A distance of all ones is the end marker; the loop stops and the pending
					// output is flushed.
					if (rep0 == 0xFFFFFFFFu)
					{
						break;
					}
				}
				// A distance that reaches past the bytes written or past the window size is
				// rejected.
				if (rep0 >= windowTotal || rep0 >= window.Length)
				{
					throw new LzmaException("The LZMA data is invalid.");
				}
				// A match is cut short once outSize bytes have been produced.
				for (int index = 0; index < length && (outSize < 0 || done < outSize); index++)
				{
					Emit(GetByte(rep0), output, pending, ref pendingCount);
					done++;
				}
			}
			output.Write(pending, 0, pendingCount);
		}

		private void Emit(byte value, Stream output, byte[] pending, ref int pendingCount)
		{
			PutByte(value);
			pending[pendingCount++] = value;
			// Output is written in 64 KiB batches, and Decode writes the remainder when it
			// finishes.
			if (pendingCount == pending.Length)
			{
				output.Write(pending, 0, pendingCount);
				pendingCount = 0;
			}
		}
	}
}
