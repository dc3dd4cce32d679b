/*
 * Compresses bytes into bzip2 as they arrive. v folds each byte into a pending run, and EndRun
 * stores finished runs in block using the four-bytes-plus-count coding. A full block goes to
 * WriteBlock, which sorts its rotations, builds the move-to-front symbols and a Huffman code, and
 * writes the block with its CRC. The header is written lazily before the first bits. Bits collect
 * in bitBuffer and outBuffer, and FlushOutput passes them to the output stream and the sink. q
 * must be called once at the end to write the last block, the end marker and the stream CRC.
 */
using System;
using System.Collections.Generic;

namespace SapHana.Metadata
{
	/// <summary>
	/// A bzip2 compressor: v adds a byte, H adds bytes, q ends the stream. The coded bytes go to
	/// the output stream and, when one is given, to the sink. Each block (blockSize x 100000 bytes
	/// at most) is run-length coded, sorted by the Burrows-Wheeler transform, move-to-front and
	/// zero-run coded, and Huffman coded with two tables.
	/// </summary>
	internal sealed class Bzip2Encoder
	{
		private readonly ContentStream output;
		private readonly IByteSink sink;
		private readonly int blockSize100k;
		/// <summary>
		/// A block is written out before it would pass blockLimit; the five spare bytes of block
		/// leave room for one more run and its count.
		/// </summary>
		private readonly int blockLimit;
		private readonly byte[] block;
		private readonly byte[] outBuffer;
		private int outCount;
		private int blockLength;
		/// <summary>
		/// -1 matches no byte value, so the first byte always starts a new run.
		/// </summary>
		private int runByte = -1;
		private int runLength;
		private uint combinedCrc;
		/// <summary>
		/// Pending bits, the newest lowest; fewer than eight remain between calls.
		/// </summary>
		private int bitBuffer;
		private int bitCount;
		private bool started;
		private bool finished;

		public Bzip2Encoder(ContentStream output, int blockSize, IByteSink sink) : this(output, blockSize, sink, 4096)
		{
		}

		public Bzip2Encoder(ContentStream output, int blockSize, IByteSink sink, int bufferSize)
		{
			this.output = output;
			this.sink = sink;
			blockSize100k = Math.Min(9, Math.Max(1, blockSize));
			blockLimit = blockSize100k * Bzip2Constants.P - 19;
			block = new byte[blockLimit + 5];
			outBuffer = new byte[Math.Max(bufferSize, 64)];
		}

		public void H(byte[] buffer, int offset, int count)
		{
			for (int index = 0; index < count; index++)
			{
				v(buffer[offset + index]);
			}
		}

		public void v(int value)
		{
			if (finished)
			{
				throw new System.IO.IOException("The bzip2 stream was already finished.");
			}
			value &= 0xFF;
			// Runs stop at 255 so the count byte, runLength - 4, fits in a byte; the 256th equal
			// byte starts a new run.
			if (value == runByte && runLength < 255)
			{
				runLength++;
			}
			else
			{
				EndRun();
				runByte = value;
				runLength = 1;
			}
		}

		public void q()
		{
			if (finished)
			{
				return;
			}
			EndRun();
			// An empty final block is skipped. With no input at all, StartStream still writes the
			// header, so the output is an empty stream with CRC 0.
			if (blockLength > 0)
			{
				WriteBlock();
			}
			StartStream();
			WriteBits(24, 0x177245);
			WriteBits(24, 0x385090);
			WriteBits(32, (int)combinedCrc);
			// The last partial byte is padded with zero bits at its low end.
			if (bitCount > 0)
			{
				PutByte((byte)(bitBuffer << (8 - bitCount)));
				bitCount = 0;
			}
			FlushOutput();
			finished = true;
		}

		private void EndRun()
		{
			if (runLength == 0)
			{
				return;
			}
			// Runs of 1 to 3 bytes are stored as they are; longer runs become four copies and a
			// count, so seven x bytes become x, x, x, x, 3. needed keeps a whole run in one block.
			int needed = runLength < 4 ? runLength : 5;
			if (blockLength + needed > blockLimit)
			{
				WriteBlock();
			}
			if (runLength < 4)
			{
				for (int index = 0; index < runLength; index++)
				{
					block[blockLength++] = (byte)runByte;
				}
			}
			else
			{
				for (int index = 0; index < 4; index++)
				{
					block[blockLength++] = (byte)runByte;
				}
				block[blockLength++] = (byte)(runLength - 4);
			}
			runLength = 0;
		}

		/// <summary>
		/// The CRC of the original bytes of the block, from its run-length coded form.
		/// </summary>
		private int ExpandedCrc()
		{
			// Expands runs exactly as the decoder does, so this CRC matches the one computed over
			// the decoded output.
			CrcCalculator crc = new CrcCalculator();
			crc.i();
			int index = 0;
			int same = 0;
			int last = -1;
			while (index < blockLength)
			{
				int value = block[index++];
				if (same == 4)
				{
					for (int count = 0; count < value; count++)
					{
						crc.O(last);
					}
					same = 0;
					last = -1;
					continue;
				}
				crc.O(value);
				same = value == last ? same + 1 : 1;
				last = value;
			}
			return crc.m();
		}

		private void WriteBlock()
		{
			StartStream();
			int crc = ExpandedCrc();
			combinedCrc = ((combinedCrc << 1) | (combinedCrc >> 31)) ^ (uint)crc;
			int n = blockLength;
			int[] order = SortRotations(block, n);
			int originPointer = 0;
			// Burrows-Wheeler output: for each sorted rotation, the byte just before its start,
			// wrapping to the final byte for the rotation starting at 0. That rotation's row
			// becomes the origin pointer.
			byte[] last = new byte[n];
			for (int index = 0; index < n; index++)
			{
				int start = order[index];
				if (start == 0)
				{
					originPointer = index;
				}
				last[index] = block[start == 0 ? n - 1 : start - 1];
			}
			WriteBits(24, 0x314159);
			WriteBits(24, 0x265359);
			WriteBits(32, crc);
			WriteBits(1, 0);
			WriteBits(24, originPointer);
			// The used-byte map is written as a 16-bit mask of ranges of 16 values, then one
			// 16-bit map per set range, the layout the decoder reads.
			bool[] inUse = new bool[256];
			for (int index = 0; index < n; index++)
			{
				inUse[block[index]] = true;
			}
			int used16 = 0;
			for (int range = 0; range < 16; range++)
			{
				for (int value = 0; value < 16; value++)
				{
					if (inUse[range * 16 + value])
					{
						used16 |= 1 << (15 - range);
						break;
					}
				}
			}
			WriteBits(16, used16);
			for (int range = 0; range < 16; range++)
			{
				if ((used16 & (1 << (15 - range))) == 0)
				{
					continue;
				}
				int bits = 0;
				for (int value = 0; value < 16; value++)
				{
					if (inUse[range * 16 + value])
					{
						bits |= 1 << (15 - value);
					}
				}
				WriteBits(16, bits);
			}
			int[] symbols = MoveToFront(last, inUse, out int alphaSize);
			int[] frequency = new int[alphaSize];
			foreach (int symbol in symbols)
			{
				frequency[symbol]++;
			}
			// Lengths are capped at 17, within the limit of 20 that the decoder accepts.
			int[] lengths = CodeLengths(frequency, 17);
			int[] codes = CanonicalCodes(lengths);
			int selectors = (symbols.Length + Bzip2Constants.W - 1) / Bzip2Constants.W;
			// Two tables, the fewest the decoder accepts. Every selector is a single 0 bit, so all
			// groups use the first table, and the second is written with the same lengths.
			WriteBits(3, 2);
			WriteBits(15, selectors);
			for (int index = 0; index < selectors; index++)
			{
				WriteBits(1, 0);
			}
			for (int table = 0; table < 2; table++)
			{
				// Delta coding: the bits 1, 0 raise the current length, 1, 1 lower it, and a 0 bit
				// fixes it for the symbol.
				int current = lengths[0];
				WriteBits(5, current);
				for (int symbol = 0; symbol < alphaSize; symbol++)
				{
					while (current < lengths[symbol])
					{
						WriteBits(2, 2);
						current++;
					}
					while (current > lengths[symbol])
					{
						WriteBits(2, 3);
						current--;
					}
					WriteBits(1, 0);
				}
			}
			foreach (int symbol in symbols)
			{
				WriteBits(lengths[symbol], codes[symbol]);
			}
			blockLength = 0;
		}

		/// <summary>
		/// The start of each rotation of data[0..n), in sorted order (prefix doubling with
		/// counting sorts over the cyclic string).
		/// </summary>
		private static int[] SortRotations(byte[] data, int n)
		{
			// count serves both the first counting sort over 256 byte values and the later rank
			// sorts over up to n classes.
			int[] order = new int[n];
			int[] rank = new int[n];
			int[] next = new int[n];
			int[] nextRank = new int[n];
			int[] count = new int[Math.Max(256, n)];
			for (int index = 0; index < n; index++)
			{
				count[data[index]]++;
			}
			for (int value = 1; value < 256; value++)
			{
				count[value] += count[value - 1];
			}
			for (int index = n - 1; index >= 0; index--)
			{
				order[--count[data[index]]] = index;
			}
			int classes = 1;
			rank[order[0]] = 0;
			for (int index = 1; index < n; index++)
			{
				if (data[order[index]] != data[order[index - 1]])
				{
					classes++;
				}
				rank[order[index]] = classes - 1;
			}
			// Each round orders rotations by their first 2*half bytes, using the rank of the first
			// half and of the half after it. The loop stops once every rotation has its own rank
			// or half reaches n; rotations still tied are equal strings, so their order does not
			// change the last column.
			for (int half = 1; half < n && classes < n; half <<= 1)
			{
				for (int index = 0; index < n; index++)
				{
					// Stepping each start back by half, in the current order, lists the starts
					// sorted by their second half. The stable counting sort by first-half rank
					// then gives the combined order.
					int start = order[index] - half;
					next[index] = start < 0 ? start + n : start;
				}
				Array.Clear(count, 0, classes);
				for (int index = 0; index < n; index++)
				{
					count[rank[next[index]]]++;
				}
				for (int value = 1; value < classes; value++)
				{
					count[value] += count[value - 1];
				}
				for (int index = n - 1; index >= 0; index--)
				{
					order[--count[rank[next[index]]]] = next[index];
				}
				nextRank[order[0]] = 0;
				classes = 1;
				for (int index = 1; index < n; index++)
				{
					int current = order[index];
					int previous = order[index - 1];
					// Neighbours share a new rank only if both halves match; % n wraps around the
					// cyclic string.
					int currentSecond = rank[(current + half) % n];
					int previousSecond = rank[(previous + half) % n];
					if (rank[current] != rank[previous] || currentSecond != previousSecond)
					{
						classes++;
					}
					nextRank[current] = classes - 1;
				}
				int[] swap = rank;
				rank = nextRank;
				nextRank = swap;
			}
			return order;
		}

		/// <summary>
		/// Move-to-front over the used byte values, with runs of zeros coded by RUNA and RUNB and
		/// the end-of-block symbol last.
		/// </summary>
		private static int[] MoveToFront(byte[] last, bool[] inUse, out int alphaSize)
		{
			// seq maps each used byte to its index in the compacted alphabet, and front is the
			// move-to-front list over those indexes.
			int[] seq = new int[256];
			List<int> front = new List<int>();
			for (int value = 0; value < 256; value++)
			{
				if (inUse[value])
				{
					seq[value] = front.Count;
					front.Add(front.Count);
				}
			}
			int used = front.Count;
			alphaSize = used + 2;
			List<int> symbols = new List<int>(last.Length + 1);
			int zeros = 0;
			foreach (byte value in last)
			{
				int target = seq[value];
				int position = front.IndexOf(target);
				// A byte already at the front extends the zero run. Any other position p is
				// emitted as p + 1, because 0 and 1 are the zero-run digits.
				if (position == 0)
				{
					zeros++;
					continue;
				}
				front.RemoveAt(position);
				front.Insert(0, target);
				AddZeroRun(symbols, zeros);
				zeros = 0;
				symbols.Add(position + 1);
			}
			AddZeroRun(symbols, zeros);
			symbols.Add(used + 1);
			return symbols.ToArray();
		}

		private static void AddZeroRun(List<int> symbols, int zeros)
		{
			if (zeros == 0)
			{
				return;
			}
			// Writes the run in bijective base two, lowest digit first, with the digit chosen by
			// the low bit. For 5 zeros, 4 has its low bit clear, then (4 - 2) / 2 = 1 has it set,
			// and the loop stops after two digits.
			zeros--;
			while (true)
			{
				symbols.Add((zeros & 1) != 0 ? Bzip2Constants.g : Bzip2Constants.E);
				if (zeros < 2)
				{
					break;
				}
				zeros = (zeros - 2) / 2;
			}
		}

		/// <summary>
		/// Huffman code lengths no longer than maxLength; a symbol that does not occur still gets
		/// a code, as the format needs a length for every symbol.
		/// </summary>
		private static int[] CodeLengths(int[] frequency, int maxLength)
		{
			int size = frequency.Length;
			long[] weight = new long[size];
			for (int symbol = 0; symbol < size; symbol++)
			{
				// Every symbol weighs at least 1, so symbols that never occur still get a code.
				weight[symbol] = Math.Max(1, frequency[symbol]);
			}
			while (true)
			{
				int[] parent = new int[size * 2];
				// Equal weights are ordered by node index, so the same frequencies always build
				// the same tree.
				PriorityQueue<int, (long, int)> queue = new PriorityQueue<int, (long, int)>();
				long[] nodeWeight = new long[size * 2];
				for (int symbol = 0; symbol < size; symbol++)
				{
					nodeWeight[symbol] = weight[symbol];
					queue.Enqueue(symbol, (weight[symbol], symbol));
				}
				int nodes = size;
				while (queue.Count > 1)
				{
					int first = queue.Dequeue();
					int second = queue.Dequeue();
					nodeWeight[nodes] = nodeWeight[first] + nodeWeight[second];
					parent[first] = nodes;
					parent[second] = nodes;
					queue.Enqueue(nodes, (nodeWeight[nodes], nodes));
					nodes++;
				}
				int root = nodes - 1;
				int[] lengths = new int[size];
				int longest = 0;
				for (int symbol = 0; symbol < size; symbol++)
				{
					int depth = 0;
					for (int node = symbol; node != root; node = parent[node])
					{
						depth++;
					}
					lengths[symbol] = Math.Max(1, depth);
					longest = Math.Max(longest, lengths[symbol]);
				}
				if (longest <= maxLength)
				{
					return lengths;
				}
				// Codes are too long, so each weight is halved plus one, which evens the weights
				// and shortens the deepest codes, and the tree is rebuilt.
				for (int symbol = 0; symbol < size; symbol++)
				{
					weight[symbol] = 1 + weight[symbol] / 2;
				}
			}
		}

		/// <summary>
		/// Codes in the order the decoder builds its tables: by length, then by symbol.
		/// </summary>
		private static int[] CanonicalCodes(int[] lengths)
		{
			int[] codes = new int[lengths.Length];
			int code = 0;
			// Codes rise by one within a length and shift left one bit between lengths, matching
			// the perm and limit tables the decoder builds; lengths 1, 2, 2 give the codes 0, 10,
			// 11.
			for (int length = 1; length <= 20; length++)
			{
				for (int symbol = 0; symbol < lengths.Length; symbol++)
				{
					if (lengths[symbol] == length)
					{
						codes[symbol] = code++;
					}
				}
				code <<= 1;
			}
			return codes;
		}

		private void StartStream()
		{
			if (started)
			{
				return;
			}
			// Written before the first block, or before the end marker when there is no input.
			started = true;
			PutByte((byte)'B');
			PutByte((byte)'Z');
			PutByte((byte)'h');
			PutByte((byte)('0' + blockSize100k));
		}

		private void WriteBits(int count, int value)
		{
			for (int bit = count - 1; bit >= 0; bit--)
			{
				bitBuffer = (bitBuffer << 1) | ((value >> bit) & 1);
				bitCount++;
				if (bitCount == 8)
				{
					PutByte((byte)bitBuffer);
					bitBuffer = 0;
					bitCount = 0;
				}
			}
		}

		private void PutByte(byte value)
		{
			outBuffer[outCount++] = value;
			if (outCount == outBuffer.Length)
			{
				FlushOutput();
			}
		}

		private void FlushOutput()
		{
			if (outCount == 0)
			{
				return;
			}
			// When both are set, the output stream and the sink receive the same bytes.
			if (output != null)
			{
				output.Write(outBuffer, 0, outCount);
			}
			if (sink != null)
			{
				sink.WriteData(outBuffer, 0, outCount);
			}
			outCount = 0;
		}
	}
}
