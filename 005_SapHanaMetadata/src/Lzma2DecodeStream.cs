/*
 * Turns LZMA2 chunked data into a plain byte stream. m hands out bytes from ready, which holds one
 * decoded chunk, and calls ReadChunk whenever that buffer is drained. ReadChunk parses the control
 * byte and chunk header, then passes the payload to LzmaDecoderCore, whose dictionary and coder
 * state carry over from chunk to chunk.
 */
using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads the decoded bytes of LZMA2 data with the given dictionary size: m reads into a
	/// buffer and gives -1 after the end marker (or the end of the data).
	/// </summary>
	internal sealed class Lzma2DecodeStream
	{
		private readonly Stream input;
		private readonly LzmaDecoderCore decoder = new LzmaDecoderCore();
		private readonly MemoryStream ready = new MemoryStream();
		private int readyPosition;
		private bool ended;
		private bool dictionaryReady;

		public Lzma2DecodeStream(ContentStream input, int dictionarySize)
		{
			this.input = new Decompressor.SourceStream(input);
			decoder.SetDictionarySize(dictionarySize);
		}

		public int m(byte[] buffer, int offset, int count)
		{
			// Both counters start at zero, so the first call reads a chunk before copying
			// anything.
			while (readyPosition == ready.Length)
			{
				if (ended)
				{
					return -1;
				}
				ready.SetLength(0);
				readyPosition = 0;
				ReadChunk();
			}
			int take = (int)System.Math.Min(count, ready.Length - readyPosition);
			System.Array.Copy(ready.GetBuffer(), readyPosition, buffer, offset, take);
			readyPosition += take;
			return take;
		}

		private int Next()
		{
			int value = input.ReadByte();
			if (value < 0)
			{
				throw new LzmaException("The LZMA2 data is truncated.");
			}
			return value;
		}

		private byte[] ReadExactly(int count)
		{
			byte[] data = new byte[count];
			int done = 0;
			while (done < count)
			{
				int read = input.Read(data, done, count - done);
				if (read <= 0)
				{
					throw new LzmaException("The LZMA2 data is truncated.");
				}
				done += read;
			}
			return data;
		}

		private void ReadChunk()
		{
			int control = input.ReadByte();
			// A zero control byte is the end marker, and end of input (-1) also ends the data.
			if (control <= 0)
			{
				ended = true;
				return;
			}
			if (control == 1 || control >= 0xE0)
			{
				decoder.ResetDictionary();
				dictionaryReady = true;
			}
			else if (!dictionaryReady)
			{
				throw new LzmaException("The LZMA2 data does not start with a dictionary reset.");
			}
			if (control < 0x80)
			{
				if (control > 2)
				{
					throw new LzmaException("Invalid LZMA2 chunk.");
				}
				// The stored size is big-endian plus one, so a stored chunk holds 1 to 65536
				// bytes.
				int storedSize = ((Next() << 8) | Next()) + 1;
				decoder.AppendStored(ReadExactly(storedSize), ready);
				return;
			}
			// Example: control 0xE0 followed by 0xEA and 0x5F gives 0xEA5F + 1 = 60000 unpacked
			// bytes.
			int unpacked = ((control & 0x1F) << 16) + (Next() << 8) + Next() + 1;
			int packed = ((Next() << 8) | Next()) + 1;
			// A properties byte (0xC0 and up) always comes with a state reset (0xA0 and up), and
			// that reset fills the newly sized literal table.
			if (control >= 0xC0)
			{
				decoder.SetLcLpPb(Next());
			}
			if (control >= 0xA0)
			{
				decoder.ResetState();
			}
			decoder.DecodeChunk(ReadExactly(packed), unpacked, ready);
		}
	}
}
