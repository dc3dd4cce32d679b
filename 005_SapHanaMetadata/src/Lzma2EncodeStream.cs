using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Writes LZMA2 data: the input is cut into chunks of 60000 bytes, each LZMA-coded (the first
	/// resetting the dictionary, each resetting the state and giving the properties) or stored
	/// when coding does not make it smaller. po writes the last chunk and the end marker; the
	/// output stays open.
	/// </summary>
	internal sealed class Lzma2EncodeStream
	{
		private const int ChunkSize = 60000;

		private readonly Stream output;
		private readonly LzmaEncoderCore encoder = new LzmaEncoderCore();
		private readonly byte[] pending = new byte[ChunkSize];
		private readonly bool stored;
		private int pendingCount;
		private bool first = true;
		private bool finished;

		public Lzma2EncodeStream(Stream output, Lzma2EncoderSettings settings)
		{
			this.output = output;
			stored = settings.P() == 0;
			encoder.SetDictionarySize(settings.A());
			encoder.ResetWindow();
		}

		public void Write(byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int take = System.Math.Min(count, ChunkSize - pendingCount);
				System.Array.Copy(buffer, offset, pending, pendingCount, take);
				pendingCount += take;
				offset += take;
				count -= take;
				if (pendingCount == ChunkSize)
				{
					WriteChunk();
				}
			}
		}

		public void po()
		{
			if (finished)
			{
				return;
			}
			if (pendingCount > 0)
			{
				WriteChunk();
			}
			output.WriteByte(0);
			output.Flush();
			finished = true;
		}

		private void WriteChunk()
		{
			int size = pendingCount;
			encoder.Feed(pending, 0, size);
			MemoryStream packed = new MemoryStream();
			encoder.ResetState();
			encoder.EncodeChunk(packed);
			if (!stored && packed.Length < size && packed.Length <= 65536)
			{
				int packedSize = (int)packed.Length;
				output.WriteByte((byte)((first ? 0xE0 : 0xC0) | ((size - 1) >> 16)));
				output.WriteByte((byte)((size - 1) >> 8));
				output.WriteByte((byte)(size - 1));
				output.WriteByte((byte)((packedSize - 1) >> 8));
				output.WriteByte((byte)(packedSize - 1));
				output.WriteByte(LzmaEncoderCore.LcLpPb);
				output.Write(packed.GetBuffer(), 0, packedSize);
			}
			else
			{
				output.WriteByte((byte)(first ? 1 : 2));
				output.WriteByte((byte)((size - 1) >> 8));
				output.WriteByte((byte)(size - 1));
				output.Write(pending, 0, size);
			}
			first = false;
			pendingCount = 0;
		}
	}
}
