using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// Reads the decoded bytes of a compressed stream: raw deflate, or the method of the given
	/// Decompressor. With checkCrc the CRC-32 of the decoded bytes must equal crc at the end.
	/// </summary>
	internal sealed class DeflateDecoderStream : ContentStream
	{
		private readonly ContentStream source;
		private readonly Decompressor decompressor;
		private readonly int expectedCrc;
		private readonly bool checkCrc;
		private readonly Crc32 crc = new Crc32();
		private Stream decoded;
		private bool ended;

		public DeflateDecoderStream(ContentStream source) : this(source, new Decompressor(), 4096, 0, false)
		{
		}

		public DeflateDecoderStream(ContentStream source, Decompressor decompressor, int bufferSize, int crc, bool checkCrc)
		{
			this.source = source;
			this.decompressor = decompressor;
			expectedCrc = crc;
			this.checkCrc = checkCrc;
		}

		public override int Read(byte[] array, int offset, int length)
		{
			if (ended || length == 0)
			{
				return 0;
			}
			if (decoded == null)
			{
				decoded = decompressor.Open(source);
			}
			int read;
			try
			{
				read = decoded.Read(array, offset, length);
			}
			catch (InvalidDataException ex)
			{
				throw new ArchiveException(ex, 104, "Error decoding data.");
			}
			if (read > 0)
			{
				crc.i(array, (uint)offset, (uint)read);
				return read;
			}
			ended = true;
			if (checkCrc && (int)crc.q() != expectedCrc)
			{
				throw new ArchiveException(102, "CRC check failed.");
			}
			return 0;
		}

		public override void Close()
		{
			if (decoded != null)
			{
				decoded.Dispose();
				decoded = null;
			}
			else
			{
				source.Close();
			}
		}
	}
}
