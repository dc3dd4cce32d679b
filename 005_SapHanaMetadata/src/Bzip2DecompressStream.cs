/*
 * Decodes a bzip2 stream from a ContentStream one byte at a time. ResetStream (or Reinitialize)
 * reads the "BZh" header and block-size digit, then InitBlock decodes a whole block: Huffman
 * tables, selectors and move-to-front symbols go into blockData and byteCounts, and SetupBlock
 * builds the inverse transform vector. ReadByte returns the byte already prepared in currentChar
 * and then advances a state machine through the SetupRand and SetupNoRand parts, which expand
 * runs, feed the CRC and chain into the next block at each block end. Block CRCs are combined and
 * checked at the end-of-stream marker, and all decode errors raise ArchiveException 127.
 */
using System;
using System.IO;

namespace SapHana.Metadata
{
	internal sealed class Bzip2DecompressStream : ContentStream, IDecodeSource
	{
		/// <summary>
		/// Index of the last filled position in blockData; it is -1 before any symbol is stored.
		/// </summary>
		private int lastIndex;

		/// <summary>
		/// Read as 24 bits from the block and required to lie within 0..lastIndex. SetupBlock
		/// starts the inverse transform from it.
		/// </summary>
		private int originPointer;

		private int blockSize100k;

		private bool blockRandomised;

		private int bitBuffer;

		private int bitsInBuffer;

		private int inUseCount;

		private int selectorsUsed;

		private int[] transformVector;

		private char[] blockData;

		private ContentStream source;

		private bool streamEnd;

		private int storedBlockCrc;

		private int storedCombinedCrc;

		private int computedBlockCrc;

		private int computedCombinedCrc;

		internal int outputIndex;

		internal int runLength;

		internal int previousByte;

		internal int currentByte;

		internal int scratchIndex;

		internal int tableIndex;

		internal int randomCounter;

		internal int randomTableIndex;

		internal int repeatCounter;

		internal char repeatLength;

		private CrcCalculator crc = new CrcCalculator();

		private bool[] inUse = new bool[256];

		private char[] seqToUnseq = new char[256];

		private char[] unseqToSeq = new char[256];

		private char[] selectors = new char[Bzip2Constants.o];

		private char[] selectorsMtf = new char[Bzip2Constants.o];

		private int[] byteCounts = new int[256];

		private int[][] limits = new int[Bzip2Constants.m][];

		private int[][] bases = new int[Bzip2Constants.m][];

		private int[][] perms = new int[Bzip2Constants.m][];

		private int[] minLengths = new int[Bzip2Constants.m];

		/// <summary>
		/// Starts at -1 with state 1, so ReadByte before ResetStream returns -1 and changes
		/// nothing.
		/// </summary>
		private int currentChar = -1;

		/// <summary>
		/// 3 and 4 are the randomised output steps, 6 and 7 the plain ones, and 1 is the state
		/// before output. States 2 and 5 are set only just before a call that replaces them.
		/// </summary>
		private int state = 1;

		private bool closesSource = true;

		private long totalLength;

		private static void ReportChecksumError()
		{
			throw new ArchiveException(127, "The checksum is incorrect.");
		}

		private static void ReportStreamEof()
		{
			Bzip2DecompressStream.ReportChecksumError();
		}

		/// <summary>
		/// Gives the present byte values dense indices. For example, if only 97 and 99 are in use,
		/// seqToUnseq becomes [97, 99], unseqToSeq[97]=0, unseqToSeq[99]=1 and inUseCount=2.
		/// </summary>
		private void MakeMaps()
		{
			inUseCount = 0;
			for (int i = 0; i < 256; i++)
			{
				if (inUse[i])
				{
					seqToUnseq[inUseCount] = (char)i;
					unseqToSeq[i] = (char)inUseCount;
					inUseCount++;
				}
			}
		}

		public Bzip2DecompressStream(ContentStream input)
			: this(input, -1L)
		{
		}

		/// <summary>
		/// A length of -1 takes the source's Available() count, falling back to 0 on IOException.
		/// GetBytesRead later subtracts the current Available() from this total.
		/// </summary>
		public Bzip2DecompressStream(ContentStream input, long length)
		{
			for (int group = 0; group < Bzip2Constants.m; group++)
			{
				limits[group] = new int[Bzip2Constants.k];
			}
			for (int group = 0; group < Bzip2Constants.m; group++)
			{
				bases[group] = new int[Bzip2Constants.k];
			}
			int permGroup = 0;
			while (permGroup < Bzip2Constants.m)
			{
				perms[permGroup] = new int[Bzip2Constants.k];
				permGroup++;
			}
			SetSource(input);
			if (length == -1)
			{
				try
				{
					totalLength = input.Available();
				}
				catch (IOException)
				{
					totalLength = 0L;
				}
			}
			else
			{
				totalLength = length;
			}
		}

		/// <summary>
		/// Returns count when the buffer is filled; otherwise it returns the number read before the
		/// end, which can be 0 rather than -1.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = 0;
			while (read < count)
			{
				int value = ReadByte();
				if (value == -1)
				{
					return read;
				}
				buffer[read + offset] = (byte)value;
				read++;
			}
			return count;
		}

		/// <summary>
		/// The returned byte was computed by the previous step, so the switch only prepares the
		/// next one.
		/// </summary>
		public override int ReadByte()
		{
			if (streamEnd)
			{
				return -1;
			}
			int result = currentChar;
			switch (state)
			{
			case 3:
				SetupRandPartB();
				break;
			case 4:
				SetupRandPartC();
				break;
			case 6:
				SetupNoRandPartB();
				break;
			case 7:
				SetupNoRandPartC();
				break;
			case 1:
			case 2:
				break;
			}
			return result;
		}

		/// <summary>
		/// An IOException on close is swallowed. When closesSource is false, the source is left
		/// open and still referenced.
		/// </summary>
		public override void Close()
		{
			try
			{
				if (source != null && closesSource)
				{
					source.Close();
					source = null;
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Only the three signature bytes are checked here; the block-size digit is read by
		/// ReadBlockSize.
		/// </summary>
		public void ReadStreamHeader()
		{
			blockData = null;
			transformVector = null;
			streamEnd = false;
			bitsInBuffer = 0;
			bitBuffer = 0;
			char first = ReadChar();
			char second = ReadChar();
			char third = ReadChar();
			if (first != 'B' || second != 'Z' || third != 'h')
			{
				throw new ArchiveException(104, "The BZIP2 header is invalid.");
			}
		}

		public override int Available()
		{
			if (source != null)
			{
				return source.Available();
			}
			return 0;
		}

		public long GetTotalLength()
		{
			return totalLength;
		}

		public bool HasMoreData()
		{
			try
			{
				return Available() > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void Reinitialize()
		{
			ResetStream(true);
		}

		/// <summary>
		/// The order matters: ReadBlockSize allocates blockData and transformVector, which
		/// InitBlock fills and SetupBlock reads.
		/// </summary>
		public void ResetStream(bool readHeader)
		{
			blockData = null;
			transformVector = null;
			streamEnd = false;
			bitsInBuffer = 0;
			bitBuffer = 0;
			if (readHeader)
			{
				ReadStreamHeader();
			}
			ReadBlockSize();
			InitBlock();
			SetupBlock();
		}

		public long GetBytesRead()
		{
			try
			{
				return totalLength - Available();
			}
			catch (IOException)
			{
				return totalLength;
			}
		}

		internal void SetClosesSource(bool value)
		{
			closesSource = value;
		}

		/// <summary>
		/// A digit '1'..'9' becomes its value (for example '9' minus 48 is 9) and resets the
		/// combined CRC. Any other byte ends the stream.
		/// </summary>
		private void ReadBlockSize()
		{
			char sizeChar = ReadChar();
			if (sizeChar < '1' || sizeChar > '9')
			{
				FinishedWithStream();
				streamEnd = true;
			}
			else
			{
				SetDecompressSizes(sizeChar - 48);
				computedCombinedCrc = 0;
			}
		}

		private void InitBlock()
		{
			char magic1 = ReadChar();
			char magic2 = ReadChar();
			char magic3 = ReadChar();
			char magic4 = ReadChar();
			char magic5 = ReadChar();
			char magic6 = ReadChar();
			// One six-byte marker ends the stream and triggers the combined CRC check. Any marker
			// other than the block marker is rejected.
			if (magic1 == '\u0017' && magic2 == 'r' && magic3 == 'E' && magic4 == '8' && magic5 == 'P' && magic6 == '\u0090')
			{
				Complete();
			}
			else if (magic1 != '1' || magic2 != 'A' || magic3 != 'Y' || magic4 != '&' || magic5 != 'S' || magic6 != 'Y')
			{
				ReportBadBlockHeader();
				streamEnd = true;
			}
			else
			{
				storedBlockCrc = ReadChecksum();
				if (ReadBits(1) == 1)
				{
					blockRandomised = true;
				}
				else
				{
					blockRandomised = false;
				}
				try
				{
					GetAndMoveToFrontDecode();
				}
				catch (IOException)
				{
					ReportStreamEof();
				}
				crc.i();
				state = 1;
			}
		}

		/// <summary>
		/// The combined CRC is rotated left by one bit, then the block CRC is XORed in. For
		/// example, 0x80000001 rotates to 0x00000003 before the XOR.
		/// </summary>
		private void EndBlock()
		{
			computedBlockCrc = crc.m();
			if (storedBlockCrc != computedBlockCrc)
			{
				ReportCrcError();
			}
			computedCombinedCrc = computedCombinedCrc << 1 | (int)((uint)computedCombinedCrc >> 31);
			computedCombinedCrc ^= computedBlockCrc;
		}

		private void Complete()
		{
			storedCombinedCrc = ReadChecksum();
			if (storedCombinedCrc != computedCombinedCrc)
			{
				ReportCrcError();
			}
			FinishedWithStream();
			streamEnd = true;
		}

		private static void ReportBlockOverrun()
		{
			Bzip2DecompressStream.ReportChecksumError();
		}

		private static void ReportBadBlockHeader()
		{
			Bzip2DecompressStream.ReportChecksumError();
		}

		private static void ReportCrcError()
		{
			Bzip2DecompressStream.ReportChecksumError();
		}

		private void FinishedWithStream()
		{
		}

		private void SetSource(ContentStream input)
		{
			source = input;
			bitsInBuffer = 0;
			bitBuffer = 0;
		}

		/// <summary>
		/// Bits are taken most significant first. For example, with 3 bits buffered and count 5,
		/// one byte is added (11 bits), and the result is (bitBuffer &gt;&gt; 6) &amp; 31, leaving
		/// 6 bits. A missing byte raises the checksum error.
		/// </summary>
		private int ReadBits(int count)
		{
			while (bitsInBuffer < count)
			{
				int nextByte = 0;
				try
				{
					nextByte = source.ReadByte();
				}
				catch (IOException)
				{
					ReportStreamEof();
				}
				if (nextByte == -1)
				{
					ReportStreamEof();
				}
				bitBuffer = (bitBuffer << 8 | (nextByte & 0xFF));
				bitsInBuffer += 8;
			}
			int result = (bitBuffer >> bitsInBuffer - count) & ((1 << count) - 1);
			bitsInBuffer -= count;
			return result;
		}

		private char ReadChar()
		{
			return (char)ReadBits(8);
		}

		private int ReadInt32()
		{
			// Joins four bytes in big-endian order.
			return ((((0 << 8 | ReadBits(8)) << 8 | ReadBits(8)) << 8 | ReadBits(8)) << 8) | ReadBits(8);
		}

		private int ReadValue(int count)
		{
			return ReadBits(count);
		}

		private int ReadChecksum()
		{
			return ReadInt32();
		}

		/// <summary>
		/// Builds canonical Huffman tables. For lengths [1,2,2] and alphaSize 3, perm is [0,1,2],
		/// limit[1]=0, limit[2]=3 and bases[2]=1. A first bit 0 decodes symbol 0; codes 10 and 11
		/// are 2 and 3 after two bits, minus base 1, giving indices 1 and 2.
		/// </summary>
		private void CreateDecodeTables(int[] limit, int[] baseTable, int[] perm, char[] length, int minLength, int maxLength, int alphaSize)
		{
			int permIndex = 0;
			int i;
			for (i = minLength; i <= maxLength; i++)
			{
				for (int j = 0; j < alphaSize; j++)
				{
					if (length[j] == i)
					{
						perm[permIndex] = j;
						permIndex++;
					}
				}
			}
			i = 0;
			while (i < Bzip2Constants.V)
			{
				baseTable[i] = 0;
				i++;
			}
			i = 0;
			while (i < alphaSize)
			{
				baseTable[length[i] + 1]++;
				i++;
			}
			i = 1;
			while (i < Bzip2Constants.V)
			{
				baseTable[i] += baseTable[i - 1];
				i++;
			}
			i = 0;
			while (i < Bzip2Constants.V)
			{
				limit[i] = 0;
				i++;
			}
			int code = 0;
			i = minLength;
			while (i <= maxLength)
			{
				code += baseTable[i + 1] - baseTable[i];
				limit[i] = code - 1;
				code <<= 1;
				i++;
			}
			i = minLength + 1;
			while (i <= maxLength)
			{
				baseTable[i] = (limit[i - 1] + 1 << 1) - baseTable[i];
				i++;
			}
		}

		private void ReceiveDecodingTables()
		{
			char[][] lengths = new char[Bzip2Constants.m][];
			for (int group = 0; group < Bzip2Constants.m; group++)
			{
				lengths[group] = new char[Bzip2Constants.k];
			}
			// Byte usage is sent as a two-level bitmap: 16 bits mark which 16-value ranges appear,
			// then 16 bits follow for each marked range.
			bool[] inUse16 = new bool[16];
			int i = 0;
			while (i < 16)
			{
				if (ReadBits(1) == 1)
				{
					inUse16[i] = true;
				}
				else
				{
					inUse16[i] = false;
				}
				i++;
			}
			for (i = 0; i < 256; i++)
			{
				inUse[i] = false;
			}
			i = 0;
			while (i < 16)
			{
				if (inUse16[i])
				{
					int j = 0;
					while (j < 16)
					{
						if (ReadBits(1) == 1)
						{
							inUse[i * 16 + j] = true;
						}
						j++;
					}
				}
				i++;
			}
			MakeMaps();
			// The alphabet is the used bytes plus two extra symbols; the last, inUseCount+1, ends
			// the block.
			int alphaSize = inUseCount + 2;
			int groupCount = ReadBits(3);
			int selectorCount = ReadBits(15);
			if (groupCount < 1 || groupCount > Bzip2Constants.m || selectorCount < 1 || selectorCount > Bzip2Constants.o)
			{
				ReportBadBlockHeader();
			}
			selectorsUsed = selectorCount;
			i = 0;
			// Each selector is written in unary as the count of 1 bits before a 0, and must stay
			// below groupCount.
			while (i < selectorCount)
			{
				int j = 0;
				while (ReadBits(1) == 1)
				{
					j++;
					if (j >= groupCount)
					{
						ReportBadBlockHeader();
					}
				}
				selectorsMtf[i] = (char)j;
				i++;
			}
			char[] positions = new char[Bzip2Constants.m];
			for (char v = '\0'; v < groupCount; v++)
			{
				positions[v] = v;
			}
			// Selectors are move-to-front coded. For example, with positions [0,1,2], a value of 2
			// yields selector 2 and positions [2,0,1].
			i = 0;
			while (i < selectorCount)
			{
				char v = selectorsMtf[i];
				char tmp = positions[v];
				while (v > 0)
				{
					positions[v] = positions[v - 1];
					v--;
				}
				positions[0] = tmp;
				selectors[i] = tmp;
				i++;
			}
			for (int group = 0; group < groupCount; group++)
			{
				// Code lengths are delta-coded from a 5-bit start: "10" adds 1, "11" subtracts 1
				// and a 0 bit ends the symbol. Each length must be at least 1 and below
				// Bzip2Constants.V minus 1.
				int currentLength = ReadBits(5);
				for (i = 0; i < alphaSize; i++)
				{
					while (ReadBits(1) == 1)
					{
						currentLength += ((ReadBits(1) != 0) ? (-1) : 1);
					}
					if (currentLength < 1 || currentLength > Bzip2Constants.V - 2)
					{
						ReportBadBlockHeader();
					}
					lengths[group][i] = (char)currentLength;
				}
			}
			for (int group = 0; group < groupCount; group++)
			{
				int minLength = 32;
				int maxLength = 0;
				for (i = 0; i < alphaSize; i++)
				{
					if (lengths[group][i] > maxLength)
					{
						maxLength = lengths[group][i];
					}
					if (lengths[group][i] < minLength)
					{
						minLength = lengths[group][i];
					}
				}
				CreateDecodeTables(limits[group], bases[group], perms[group], lengths[group], minLength, maxLength, alphaSize);
				minLengths[group] = minLength;
			}
		}

		private void GetAndMoveToFrontDecode()
		{
			int[] mtf = new int[256];
			// The block may hold at most Bzip2Constants.P times the block-size digit bytes,
			// matching the arrays allocated in SetDecompressSizes.
			int limitLast = Bzip2Constants.P * blockSize100k;
			originPointer = ReadValue(24);
			ReceiveDecodingTables();
			int endOfBlock = inUseCount + 1;
			int groupNo = -1;
			int groupPos = 0;
			for (int i = 0; i <= 255; i++)
			{
				byteCounts[i] = 0;
				mtf[i] = i;
			}
			lastIndex = -1;
			// The Huffman table changes every Bzip2Constants.W symbols: when groupPos reaches 0,
			// the next selector is used.
			if (groupPos == 0)
			{
				groupNo++;
				groupPos = Bzip2Constants.W;
			}
			groupPos--;
			if (groupNo >= selectorsUsed)
			{
				ReportBadBlockHeader();
			}
			int selector = selectors[groupNo];
			int length = minLengths[selector];
			int code = ReadBits(length);
			// Extra bits are read one at a time until the code fits the limit for its length.
			while (code > limits[selector][length])
			{
				length++;
				if (length >= Bzip2Constants.V)
				{
					ReportBadBlockHeader();
				}
				while (bitsInBuffer < 1)
				{
					int nextByte = 0;
					try
					{
						nextByte = source.ReadByte();
					}
					catch (IOException)
					{
						ReportStreamEof();
					}
					if (nextByte == -1)
					{
						ReportStreamEof();
					}
					bitBuffer = (bitBuffer << 8 | (nextByte & 0xFF));
					bitsInBuffer += 8;
				}
				int bit = (bitBuffer >> bitsInBuffer - 1) & 1;
				bitsInBuffer--;
				code = (code << 1 | bit);
			}
			int permIndex = code - bases[selector][length];
			if (permIndex < 0 || permIndex >= Bzip2Constants.k)
			{
				ReportBadBlockHeader();
			}
			int symbol = perms[selector][permIndex];
			while (symbol != endOfBlock)
			{
				// Run symbols form a number in bijective base 2, where E adds the weight and g
				// adds twice the weight. For example, E then g gives -1+1+4 = 4, and the increment
				// makes a run of 5 copies of the front byte.
				if (symbol == Bzip2Constants.E || symbol == Bzip2Constants.g)
				{
					int runCount = -1;
					int weight = 1;
					do
					{
						if (symbol == Bzip2Constants.E)
						{
							runCount += weight;
						}
						else if (symbol == Bzip2Constants.g)
						{
							runCount = runCount + weight + weight;
						}
						if (runCount >= limitLast)
						{
							Bzip2DecompressStream.ReportBlockOverrun();
						}
						weight <<= 1;
						if (groupPos == 0)
						{
							groupNo++;
							groupPos = Bzip2Constants.W;
						}
						groupPos--;
						if (groupNo >= selectorsUsed)
						{
							ReportBadBlockHeader();
						}
						int runSelector = selectors[groupNo];
						int runCodeLength = minLengths[runSelector];
						int runCode = ReadBits(runCodeLength);
						while (runCode > limits[runSelector][runCodeLength])
						{
							runCodeLength++;
							if (runCodeLength >= Bzip2Constants.V)
							{
								ReportBadBlockHeader();
							}
							while (bitsInBuffer < 1)
							{
								int nextByte = source.ReadByte();
								if (nextByte == -1)
								{
									ReportStreamEof();
								}
								bitBuffer = (bitBuffer << 8 | (nextByte & 0xFF));
								bitsInBuffer += 8;
							}
							int bit = (bitBuffer >> bitsInBuffer - 1) & 1;
							bitsInBuffer--;
							runCode = (runCode << 1 | bit);
						}
						int runPermIndex = runCode - bases[runSelector][runCodeLength];
						if (runPermIndex < 0 || runPermIndex >= Bzip2Constants.k)
						{
							ReportBadBlockHeader();
						}
						symbol = perms[runSelector][runPermIndex];
					}
					while (symbol == Bzip2Constants.E || symbol == Bzip2Constants.g);
					runCount++;
					if (lastIndex + runCount >= limitLast)
					{
						Bzip2DecompressStream.ReportBlockOverrun();
					}
					char runByte = seqToUnseq[mtf[0]];
					byteCounts[runByte] += runCount;
					StackUtil.i(blockData, lastIndex + 1, lastIndex + 1 + runCount, runByte);
					lastIndex += runCount;
				}
				else
				{
					lastIndex++;
					if (lastIndex >= limitLast)
					{
						Bzip2DecompressStream.ReportBlockOverrun();
					}
					// Any other symbol s takes the (s-1)th entry of the move-to-front list, stores
					// its byte value and moves that entry to the front.
					int value = mtf[symbol - 1];
					byteCounts[seqToUnseq[value]]++;
					blockData[lastIndex] = seqToUnseq[value];
					ArrayUtil.F(mtf, 0, mtf, 1, symbol - 1);
					mtf[0] = value;
					if (groupPos == 0)
					{
						groupNo++;
						groupPos = Bzip2Constants.W;
					}
					groupPos--;
					if (groupNo >= selectorsUsed)
					{
						ReportBadBlockHeader();
					}
					int nextSelector = selectors[groupNo];
					int nextLength = minLengths[nextSelector];
					int nextCode = ReadBits(nextLength);
					while (nextCode > limits[nextSelector][nextLength])
					{
						nextLength++;
						if (nextLength >= Bzip2Constants.V)
						{
							ReportBadBlockHeader();
						}
						while (bitsInBuffer < 1)
						{
							int nextByte = source.ReadByte();
							bitBuffer = (bitBuffer << 8 | (nextByte & 0xFF));
							bitsInBuffer += 8;
						}
						int bit = (bitBuffer >> bitsInBuffer - 1) & 1;
						bitsInBuffer--;
						nextCode = (nextCode << 1 | bit);
					}
					int nextPermIndex = nextCode - bases[nextSelector][nextLength];
					if (nextPermIndex < 0 || nextPermIndex >= Bzip2Constants.k)
					{
						ReportBadBlockHeader();
					}
					symbol = perms[nextSelector][nextPermIndex];
				}
			}
			// A block whose origin lies outside the decoded data is rejected before SetupBlock
			// uses it.
			if (originPointer < 0 || originPointer > lastIndex)
			{
				ReportBadBlockHeader();
			}
		}

		/// <summary>
		/// Counting sort over blockData: cumulative[c] starts at the first slot for byte c. For
		/// example, for "ba", transformVector becomes [1,0], and output begins at
		/// transformVector[originPointer].
		/// </summary>
		private void SetupBlock()
		{
			int[] cumulative = new int[257];
			cumulative[0] = 0;
			for (scratchIndex = 1; scratchIndex <= 256; scratchIndex++)
			{
				cumulative[scratchIndex] = byteCounts[scratchIndex - 1];
			}
			for (scratchIndex = 1; scratchIndex <= 256; scratchIndex++)
			{
				cumulative[scratchIndex] += cumulative[scratchIndex - 1];
			}
			for (scratchIndex = 0; scratchIndex <= lastIndex; scratchIndex++)
			{
				char c = blockData[scratchIndex];
				transformVector[cumulative[c]] = scratchIndex;
				cumulative[c]++;
			}
			tableIndex = transformVector[originPointer];
			runLength = 0;
			outputIndex = 0;
			// 256 matches no byte value, so the first output byte never counts as a repeat.
			currentByte = 256;
			if (blockRandomised)
			{
				randomCounter = 0;
				randomTableIndex = 0;
				SetupRandPartA();
			}
			else
			{
				SetupNoRandPartA();
			}
		}

		private void SetupRandPartA()
		{
			if (outputIndex <= lastIndex)
			{
				previousByte = currentByte;
				currentByte = blockData[tableIndex];
				tableIndex = transformVector[tableIndex];
				if (randomCounter == 0)
				{
					// When the counter runs out, it is reloaded from the next hck entry, wrapping
					// after 512. The byte's lowest bit flips when the counter is 1.
					randomCounter = Bzip2Constants.hck[randomTableIndex];
					randomTableIndex++;
					if (randomTableIndex == 512)
					{
						randomTableIndex = 0;
					}
				}
				randomCounter--;
				currentByte ^= ((randomCounter == 1) ? 1 : 0);
				outputIndex++;
				currentChar = currentByte;
				state = 3;
				crc.O(currentByte);
			}
			else
			{
				// At block end, the CRC is checked and the next block is decoded right away, so
				// ReadByte can continue without a gap.
				EndBlock();
				InitBlock();
				SetupBlock();
			}
		}

		private void SetupNoRandPartA()
		{
			if (outputIndex <= lastIndex)
			{
				previousByte = currentByte;
				currentByte = blockData[tableIndex];
				tableIndex = transformVector[tableIndex];
				outputIndex++;
				currentChar = currentByte;
				state = 6;
				crc.O(currentByte);
			}
			else
			{
				EndBlock();
				InitBlock();
				SetupBlock();
			}
		}

		/// <summary>
		/// After four equal output bytes, the next block byte is an extra repeat count. For
		/// example, four 'x' bytes followed by a count of 3 produce seven 'x' bytes in total.
		/// </summary>
		private void SetupRandPartB()
		{
			if (currentByte != previousByte)
			{
				state = 2;
				runLength = 1;
				SetupRandPartA();
				return;
			}
			runLength++;
			if (runLength >= 4)
			{
				repeatLength = blockData[tableIndex];
				tableIndex = transformVector[tableIndex];
				if (randomCounter == 0)
				{
					randomCounter = Bzip2Constants.hck[randomTableIndex];
					randomTableIndex++;
					if (randomTableIndex == 512)
					{
						randomTableIndex = 0;
					}
				}
				randomCounter--;
				repeatLength = (char)(repeatLength ^ ((randomCounter == 1) ? 1 : 0));
				repeatCounter = 0;
				state = 4;
				SetupRandPartC();
			}
			else
			{
				state = 2;
				SetupRandPartA();
			}
		}

		private void SetupRandPartC()
		{
			// Each call emits one more copy until repeatCounter reaches repeatLength; a count of 0
			// emits nothing extra.
			if (repeatCounter < repeatLength)
			{
				currentChar = currentByte;
				crc.O(currentByte);
				repeatCounter++;
				return;
			}
			state = 2;
			outputIndex++;
			runLength = 0;
			SetupRandPartA();
		}

		private void SetupNoRandPartB()
		{
			if (currentByte != previousByte)
			{
				state = 5;
				runLength = 1;
				SetupNoRandPartA();
				return;
			}
			runLength++;
			if (runLength >= 4)
			{
				repeatLength = blockData[tableIndex];
				tableIndex = transformVector[tableIndex];
				state = 7;
				repeatCounter = 0;
				SetupNoRandPartC();
			}
			else
			{
				state = 5;
				SetupNoRandPartA();
			}
		}

		private void SetupNoRandPartC()
		{
			if (repeatCounter < repeatLength)
			{
				currentChar = currentByte;
				crc.O(currentByte);
				repeatCounter++;
				return;
			}
			state = 5;
			outputIndex++;
			runLength = 0;
			SetupNoRandPartA();
		}

		/// <summary>
		/// A size of 0 keeps the existing arrays.
		/// </summary>
		private void SetDecompressSizes(int newSize100k)
		{
			blockSize100k = newSize100k;
			if (newSize100k == 0)
			{
				return;
			}
			int size = Bzip2Constants.P * newSize100k;
			blockData = new char[size];
			transformVector = new int[size];
		}
	}
}
