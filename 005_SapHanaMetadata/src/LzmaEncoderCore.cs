/*
 * Compresses bytes into an LZMA range-coded stream. The caller sets options (xl or
 * SetDictionarySize), then ResetWindow and ResetState, then feeds input with Feed. Encode walks
 * the fed bytes, choosing a repeat of rep0, a new match from the hash chains, or a literal at each
 * position. It turns each choice into bits through EncodeBit, which adapts the shared probability
 * arrays and drives the range coder fields (low, range, cache, cacheSize) onto output. The window,
 * chains, probabilities, state and rep distances persist across EncodeChunk calls; only StartRange
 * resets the coder, so each chunk's coded bytes are complete on their own.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// The LZMA encoder (lc 3, lp 0, pb 2): xl takes the dictionary size and the number of fast
	/// bytes (the longest match searched for), hc writes the five property bytes, YN encodes a
	/// whole stream with no end marker (the reader knows the size). Matches are found through a
	/// hash chain over the last bytes (up to the dictionary size, at most 4 MiB) and chosen
	/// greedily, with the last distance tried first. LZMA2 drives the same encoder chunk by chunk
	/// (Feed, EncodeChunk).
	/// </summary>
	internal sealed class LzmaEncoderCore
	{
		/// <summary>
		/// With lp 0 these give the property byte (2*5)*9+3 = 93 written by hc, and Lc splits
		/// literal into 8 subcoders of 0x300 probabilities each.
		/// </summary>
		private const int Lc = 3;
		private const int Pb = 2;
		/// <summary>
		/// The longest length EncodeLength can express: 2 + 8 + 8 + 255 = 273, using the high
		/// tree's largest value.
		/// </summary>
		private const int MaxMatch = 273;
		/// <summary>
		/// Hash masks to 16 bits, so head has one chain start per possible hash value.
		/// </summary>
		private const int HashSize = 1 << 16;
		/// <summary>
		/// At most 32 chain candidates are compared per position, which bounds search time.
		/// </summary>
		private const int ChainDepth = 32;

		private int dictionarySize = 1 << 22;
		private int fastBytes = 32;

		/// <summary>
		/// buffer holds the window plus unencoded input; previous holds, for each buffer index, the
		/// earlier index with the same hash, or -1.
		/// </summary>
		private byte[] buffer;
		private int[] head;
		private int[] previous;
		/// <summary>
		/// length counts fed bytes in buffer, position is the next byte to encode, and basePosition
		/// is the absolute stream offset of buffer[0], grown by each slide.
		/// </summary>
		private int length;
		private int position;
		private long basePosition;
		private int windowSize;

		/// <summary>
		/// LZMA state 0 to 11: values below 7 follow a literal, 7 and above a match or rep, and
		/// they select rows in the bit probability tables.
		/// </summary>
		private int state;
		private uint rep0, rep1, rep2, rep3;
		/// <summary>
		/// 12 states times 16 rows for posState; only posState 0 to 3 are used with Pb 2.
		/// </summary>
		private readonly ushort[] isMatch = new ushort[12 << 4];
		private readonly ushort[] isRep = new ushort[12];
		private readonly ushort[] isRepG0 = new ushort[12];
		private readonly ushort[] isRepG1 = new ushort[12];
		private readonly ushort[] isRepG2 = new ushort[12];
		private readonly ushort[] isRep0Long = new ushort[12 << 4];
		private readonly ushort[] posSlot = new ushort[4 << 6];
		private readonly ushort[] posSpecial = new ushort[114];
		private readonly ushort[] align = new ushort[16];
		/// <summary>
		/// Layout: two choice bits, 16 low trees of 8, 16 mid trees of 8, then a 256-entry high
		/// tree: 514 entries.
		/// </summary>
		private readonly ushort[] lenCoder = new ushort[2 + (16 << 3) + (16 << 3) + 256];
		private readonly ushort[] repLenCoder = new ushort[2 + (16 << 3) + (16 << 3) + 256];
		private readonly ushort[] literal = new ushort[0x300 << Lc];

		private Stream output;
		/// <summary>
		/// low carries a carry in bit 32; cacheSize counts the held byte plus pending 0xFF bytes
		/// not yet written.
		/// </summary>
		private ulong low;
		private uint range;
		private byte cache;
		private long cacheSize;

		public void xl(PropId[] ids, object[] values)
		{
			for (int index = 0; index < ids.Length; index++)
			{
				// Every value goes through Convert.ToInt32, so a non-numeric value throws even for
				// ids this method ignores.
				int value = Convert.ToInt32(values[index]);
				if (ids[index] == PropId.DictionarySize)
				{
					// Outside 4096 to 2^30 bytes the value is refused, leaving the previous size
					// in place.
					if (value < 4096 || value > (1 << 30))
					{
						throw new LzmaException("Unsupported LZMA dictionary size " + value + ".");
					}
					dictionarySize = value;
				}
				else if (ids[index] == PropId.NumFastBytes)
				{
					// Clamped into 5 to 273: 300 becomes 273, 2 becomes 5.
					fastBytes = Math.Min(MaxMatch, Math.Max(5, value));
				}
			}
		}

		internal void SetDictionarySize(int size)
		{
			// Sizes below 4096 are raised to 4096; larger sizes are capped later only for the
			// window, in ResetWindow.
			dictionarySize = Math.Max(size, 4096);
		}

		public void hc(ContentStream properties)
		{
			// The dictionary size follows the property byte in little-endian order.
			properties.Write(new byte[] { (Pb * 5) * 9 + Lc, (byte)dictionarySize, (byte)(dictionarySize >> 8), (byte)(dictionarySize >> 16), (byte)(dictionarySize >> 24) }, 0, 5);
		}

		internal static byte LcLpPb
		{
			get { return (Pb * 5) * 9 + Lc; }
		}

		public void YN(ContentStream inStream, ContentStream outStream, long inSize, long outSize, object progress)
		{
			ResetWindow();
			ResetState();
			// Range coder output goes one byte at a time, so it is buffered in 64 KiB blocks.
			BufferedStream buffered = new BufferedStream(outStream, 1 << 16);
			StartRange(buffered);
			Stream source = new Decompressor.SourceStream(inStream);
			byte[] chunk = new byte[1 << 16];
			int read;
			while ((read = source.Read(chunk, 0, chunk.Length)) > 0)
			{
				Feed(chunk, 0, read);
				// Stopping 273 bytes short of the fed data gives every match search full
				// look-ahead, so no match is cut short at a read boundary; when fewer bytes are
				// pending, nothing is encoded yet.
				Encode(length - MaxMatch);
			}
			// After the input ends, the remaining look-ahead bytes are encoded to the end.
			Encode(length);
			FlushRange();
			buffered.Flush();
		}

		internal void ResetWindow()
		{
			// Matches reach back at most 4 MiB even when the dictionary size is larger.
			windowSize = Math.Min(dictionarySize, 1 << 22);
			// Two windows plus one 64 KiB read plus look-ahead: with a 4 MiB window this is
			// 8,454,417 bytes.
			buffer = new byte[windowSize * 2 + (1 << 16) + MaxMatch];
			head = new int[HashSize];
			previous = new int[buffer.Length];
			// -1 marks an empty chain.
			Array.Fill(head, -1);
			length = 0;
			position = 0;
			basePosition = 0;
		}

		internal void ResetState()
		{
			foreach (ushort[] probs in new[] { isMatch, isRep, isRepG0, isRepG1, isRepG2, isRep0Long, posSlot, posSpecial, align, lenCoder, repLenCoder, literal })
			{
				// 1024 of 2048 is a probability of one half for every bit.
				Array.Fill(probs, (ushort)1024);
			}
			state = 0;
			rep0 = rep1 = rep2 = rep3 = 0;
		}

		/// <summary>
		/// Adds input after the bytes already there, sliding the window first when it is full.
		/// </summary>
		internal void Feed(byte[] data, int offset, int count)
		{
			// Only when the new data would not fit: the slide keeps windowSize bytes behind
			// position, so every reachable match source stays in buffer.
			if (length + count > buffer.Length)
			{
				int shift = Math.Max(0, position - windowSize);
				Array.Copy(buffer, shift, buffer, 0, length - shift);
				Array.Copy(previous, shift, previous, 0, length - shift);
				for (int index = 0; index < length - shift; index++)
				{
					// Links that pointed into the dropped bytes become -1 and end the chain; -1
					// stays -1.
					previous[index] = previous[index] >= shift ? previous[index] - shift : -1;
				}
				for (int index = 0; index < HashSize; index++)
				{
					head[index] = head[index] >= shift ? head[index] - shift : -1;
				}
				length -= shift;
				position -= shift;
				// Keeps basePosition + position equal to the absolute offset, which posState and
				// the rep check rely on.
				basePosition += shift;
			}
			Array.Copy(data, offset, buffer, length, count);
			length += count;
		}

		/// <summary>
		/// Encodes one LZMA2 chunk: the bytes fed since the last chunk, with a fresh range coder,
		/// to packed.
		/// </summary>
		internal void EncodeChunk(Stream packed)
		{
			// The fresh range coder makes each chunk's bytes decodable alone, while state, reps
			// and probabilities carry over from the previous chunk.
			StartRange(packed);
			Encode(length);
			FlushRange();
		}

		/// <summary>
		/// Bytes fed but not yet encoded.
		/// </summary>
		internal int Pending
		{
			get { return length - position; }
		}

		private int Hash(int at)
		{
			// Mixes three bytes; with b0 = 1, b1 = 2, b2 = 3 the hash is 0x100 ^ 0x20 ^ 3 = 0x123.
			return ((buffer[at] << 8) ^ (buffer[at + 1] << 4) ^ buffer[at + 2]) & (HashSize - 1);
		}

		private void Insert(int at, int end)
		{
			// Needs three bytes from at, so the last two positions before end are not hashed.
			if (at + 2 >= end)
			{
				return;
			}
			int hash = Hash(at);
			previous[at] = head[hash];
			head[hash] = at;
		}

		private int MatchLength(int at, int source, int limit)
		{
			int count = 0;
			// source lies before at, so the compared runs may overlap, which lets short distances
			// code long repeats.
			while (count < limit && buffer[at + count] == buffer[source + count])
			{
				count++;
			}
			return count;
		}

		/// <summary>
		/// Encodes from the current position up to end (bytes beyond end are not looked at).
		/// </summary>
		private void Encode(int end)
		{
			while (position < end)
			{
				// Matches never extend past end or beyond the fast bytes limit.
				int available = Math.Min(end - position, fastBytes);
				// The low two bits of the absolute position, matching Pb 2.
				int posState = (int)((basePosition + position) & 3);
				int bestLength = 0;
				int bestDistance = 0;
				int repLength = 0;
				// Distance rep0 + 1 needs that many bytes before the absolute position, and a rep
				// needs at least 2 bytes.
				if (basePosition + position > rep0 && available >= 2)
				{
					// After a slide the source can fall before buffer[0], and the check below then
					// skips the rep.
					int source = position - (int)rep0 - 1;
					if (source >= 0)
					{
						repLength = MatchLength(position, source, available);
					}
				}
				if (available >= 3)
				{
					int candidate = head[Hash(position)];
					// The chain is walked from the newest occurrence; it stops at -1, after 32
					// candidates, or once a candidate is farther back than windowSize.
					for (int depth = 0; candidate >= 0 && depth < ChainDepth && position - candidate <= windowSize; depth++)
					{
						int found = MatchLength(position, candidate, available);
						if (found > bestLength)
						{
							bestLength = found;
							// Distances are kept as offset minus one, as LZMA codes them.
							bestDistance = position - candidate - 1;
							if (found == available)
							{
								break;
							}
						}
						candidate = previous[candidate];
					}
				}
				int taken;
				// A rep costs no distance bits, so it wins unless the new match is at least 2
				// bytes longer: rep 4 beats match 5, but match 6 wins.
				if (repLength >= 2 && repLength + 1 >= bestLength)
				{
					EncodeBit(isMatch, (state << 4) + posState, 1);
					EncodeBit(isRep, state, 1);
					EncodeBit(isRepG0, state, 0);
					EncodeBit(isRep0Long, (state << 4) + posState, 1);
					EncodeLength(repLenCoder, repLength - 2, posState);
					// Rep0 reuses the last distance, so rep0 to rep3 stay as they are.
					state = state < 7 ? 8 : 11;
					taken = repLength;
				}
				else if (bestLength >= 3)
				{
					EncodeBit(isMatch, (state << 4) + posState, 1);
					EncodeBit(isRep, state, 0);
					EncodeLength(lenCoder, bestLength - 2, posState);
					EncodeDistance((uint)bestDistance, bestLength);
					rep3 = rep2;
					rep2 = rep1;
					rep1 = rep0;
					// The new distance enters the rep history, pushing the oldest one out.
					rep0 = (uint)bestDistance;
					state = state < 7 ? 7 : 10;
					taken = bestLength;
				}
				else
				{
					EncodeLiteral(posState);
					taken = 1;
				}
				// Every consumed byte is linked into its chain, so later positions can match
				// inside this match.
				for (int index = 0; index < taken; index++)
				{
					Insert(position + index, length);
				}
				position += taken;
			}
		}

		private void EncodeLiteral(int posState)
		{
			EncodeBit(isMatch, (state << 4) + posState, 0);
			int value = buffer[position];
			// With no earlier byte in buffer the context byte is 0.
			int previousByte = basePosition + position > 0 && position > 0 ? buffer[position - 1] : 0;
			// The top 3 bits of the previous byte pick a subcoder: 0xE5 >> 5 = 7 gives offset
			// 0x1500.
			int offset = 0x300 * (previousByte >> (8 - Lc));
			int symbol = 1;
			// After a match or rep, the byte at distance rep0 + 1 guides the probabilities until
			// the first bit that differs from it.
			if (state >= 7)
			{
				int matchByte = buffer[position - (int)rep0 - 1];
				bool same = true;
				for (int bit = 7; bit >= 0; bit--)
				{
					int current = (value >> bit) & 1;
					if (same)
					{
						int matchBit = (matchByte >> bit) & 1;
						// Matched bits use the rows at 0x100 + symbol (match bit 0) or 0x200 +
						// symbol (match bit 1) within the subcoder.
						EncodeBit(literal, offset + ((1 + matchBit) << 8) + symbol, current);
						same = matchBit == current;
					}
					else
					{
						EncodeBit(literal, offset + symbol, current);
					}
					symbol = (symbol << 1) | current;
				}
			}
			else
			{
				for (int bit = 7; bit >= 0; bit--)
				{
					int current = (value >> bit) & 1;
					EncodeBit(literal, offset + symbol, current);
					symbol = (symbol << 1) | current;
				}
			}
			// Moves toward the after-literal states: 0 to 3 go to 0, 4 to 9 drop by 3, 10 and 11
			// drop by 6.
			state = state < 4 ? 0 : (state < 10 ? state - 3 : state - 6);
		}

		private void EncodeLength(ushort[] probs, int value, int posState)
		{
			// value is length minus 2: a length of 22 gives value 20, coded as bits 1 and 1 and
			// then 4 in the high tree.
			if (value < 8)
			{
				EncodeBit(probs, 0, 0);
				EncodeTree(probs, 2 + (posState << 3), 3, value);
			}
			else if (value < 16)
			{
				EncodeBit(probs, 0, 1);
				EncodeBit(probs, 1, 0);
				EncodeTree(probs, 2 + (16 << 3) + (posState << 3), 3, value - 8);
			}
			else
			{
				EncodeBit(probs, 0, 1);
				EncodeBit(probs, 1, 1);
				EncodeTree(probs, 2 + (16 << 3) + (16 << 3), 8, value - 16);
			}
		}

		private void EncodeDistance(uint distance, int matchLength)
		{
			int slot = DictionarySizeCalc.G((int)distance);
			// The slot tree set depends on the match length, capped at 3: lengths 2, 3, 4 and 5 or
			// more use sets 0 to 3.
			EncodeTree(posSlot, Math.Min(matchLength - 2, 3) << 6, 6, slot);
			if (slot < 4)
			{
				return;
			}
			// For slot 9: footerBits 3 and baseValue 3 << 3 = 24, so distances 24 to 31 send 0 to
			// 7 as footer bits.
			int footerBits = (slot >> 1) - 1;
			uint baseValue = (uint)((2 | (slot & 1)) << footerBits);
			uint reduced = distance - baseValue;
			if (slot < 14)
			{
				// Each slot's reverse tree starts at baseValue - slot - 1 in posSpecial; slot 9
				// starts at 14.
				EncodeReverseTree(posSpecial, (int)baseValue - slot - 1, footerBits, (int)reduced);
			}
			else
			{
				// From slot 14 on, the footer's high bits go at a fixed probability and only the
				// low 4 bits use the adaptive align tree.
				EncodeDirectBits(reduced >> 4, footerBits - 4);
				EncodeReverseTree(align, 0, 4, (int)(reduced & 15));
			}
		}

		private void EncodeTree(ushort[] probs, int offset, int bits, int value)
		{
			// Bits go from the most significant one, and m indexes the node, so a tree of n bits
			// uses indices 1 to 2^n - 1.
			int m = 1;
			for (int bit = bits - 1; bit >= 0; bit--)
			{
				int current = (value >> bit) & 1;
				EncodeBit(probs, offset + m, current);
				m = (m << 1) | current;
			}
		}

		private void EncodeReverseTree(ushort[] probs, int offset, int bits, int value)
		{
			// Same node indexing, but bits go from the least significant one.
			int m = 1;
			for (int index = 0; index < bits; index++)
			{
				int current = value & 1;
				EncodeBit(probs, offset + m, current);
				m = (m << 1) | current;
				value >>= 1;
			}
		}

		private void StartRange(Stream target)
		{
			output = target;
			low = 0;
			range = 0xFFFFFFFFu;
			cache = 0;
			// The first byte written is this cache value 0 plus any carry.
			cacheSize = 1;
		}

		private void EncodeBit(ushort[] probs, int index, int bit)
		{
			// probs[index] is the chance of a 0 bit in 11 bits; with range 0xFFFFFFFF and 1024,
			// bound is 0x7FFFFC00.
			uint bound = (range >> 11) * probs[index];
			if (bit == 0)
			{
				range = bound;
				// Each bit moves the probability 1/32 of the way toward the value seen.
				probs[index] += (ushort)((2048 - probs[index]) >> 5);
			}
			else
			{
				low += bound;
				range -= bound;
				probs[index] -= (ushort)(probs[index] >> 5);
			}
			// The top byte of range is kept non-zero by shifting out bytes of low.
			while (range < (1u << 24))
			{
				range <<= 8;
				ShiftLow();
			}
		}

		private void EncodeDirectBits(uint value, int count)
		{
			for (int bit = count - 1; bit >= 0; bit--)
			{
				// Halving range codes each bit at a fixed one-half probability.
				range >>= 1;
				if (((value >> bit) & 1) != 0)
				{
					low += range;
				}
				if (range < (1u << 24))
				{
					range <<= 8;
					ShiftLow();
				}
			}
		}

		private void ShiftLow()
		{
			// A top byte below 0xFF, or a carry, settles the held byte: it is written with the
			// carry added, followed by the pending 0xFF bytes, which the carry wraps to 0x00;
			// otherwise another 0xFF waits in cacheSize.
			if ((uint)low < 0xFF000000u || (uint)(low >> 32) == 1)
			{
				byte temp = cache;
				do
				{
					output.WriteByte((byte)(temp + (low >> 32)));
					temp = 0xFF;
				}
				while (--cacheSize != 0);
				cache = (byte)((uint)low >> 24);
			}
			cacheSize++;
			// The shift drops the top byte of low's lower 32 bits along with the carry.
			low = (uint)low << 8;
		}

		private void FlushRange()
		{
			// Five shifts push out the held byte and the four bytes of low, completing the output.
			for (int index = 0; index < 5; index++)
			{
				ShiftLow();
			}
		}
	}
}
