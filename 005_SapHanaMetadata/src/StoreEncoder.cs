using System.IO;
using System.IO.Compression;

namespace SapHana.Metadata
{
	/// <summary>
	/// The deflate encoder of the compression pipeline (zip method 8), on the platform's deflater.
	/// State 0 takes input, 3 asks for a sync flush (the pending output and an empty stored block,
	/// then back to 0), 1 asks for the end of the stream (the final block, then 2). O sets the
	/// level, 0 to 9; a new level applies from the next stream.
	/// </summary>
	internal sealed class StoreEncoder : CompressionEncoder
	{
		private int level = 6;
		private MemoryStream produced;
		private DeflateStream deflater;
		private bool wroteOutput;

		/// <summary>
		/// A final fixed-Huffman block with no data, for a stream that had no input (the platform
		/// deflater writes nothing then).
		/// </summary>
		private static readonly byte[] EmptyFinalBlock = new byte[] { 3, 0 };

		public StoreEncoder()
		{
			OutputBits = new BitWriter();
			Reset();
		}

		public void O(int value)
		{
			level = value;
		}

		public override void Reset()
		{
			base.Reset();
			if (deflater != null)
			{
				deflater.Dispose();
			}
			deflater = null;
			produced = null;
			wroteOutput = false;
		}

		private CompressionLevel PlatformLevel()
		{
			if (level <= 0)
			{
				return CompressionLevel.NoCompression;
			}
			if (level <= 3)
			{
				return CompressionLevel.Fastest;
			}
			return level >= 8 ? CompressionLevel.SmallestSize : CompressionLevel.Optimal;
		}

		public override int EncodeChunk(byte[] buffer, int offset, int count)
		{
			if (deflater == null && State != 2)
			{
				produced = new MemoryStream();
				deflater = new DeflateStream(produced, PlatformLevel(), true);
			}
			if (InputPos < InputEnd && State != 2)
			{
				deflater.Write(InputBuffer, InputPos, InputEnd - InputPos);
				InputPos = InputEnd;
			}
			if (State == 3)
			{
				deflater.Flush();
				State = 0;
			}
			else if (State == 1)
			{
				deflater.Dispose();
				deflater = null;
				if (produced.Length == 0 && !wroteOutput)
				{
					produced.Write(EmptyFinalBlock, 0, EmptyFinalBlock.Length);
				}
				State = 2;
			}
			MoveOutput();
			return EncodeInto(buffer, offset, count);
		}

		private void MoveOutput()
		{
			if (produced == null || produced.Length == 0)
			{
				return;
			}
			byte[] bytes = produced.GetBuffer();
			int length = (int)produced.Length;
			wroteOutput = true;
			while (OutputBits.WritePos + length > OutputBits.Buffer.Length)
			{
				OutputBits.Grow();
			}
			System.Buffer.BlockCopy(bytes, 0, OutputBits.Buffer, OutputBits.WritePos, length);
			OutputBits.WritePos += length;
			produced.SetLength(0);
		}
	}
}
