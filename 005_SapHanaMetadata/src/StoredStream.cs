namespace SapHana.Metadata
{
	/// <summary>
	/// Reads a stored (method 0) zip entry as it is; with checkCrc the CRC-32 of the bytes must
	/// equal crc at the end.
	/// </summary>
	internal sealed class StoredStream : ContentStream
	{
		private readonly ContentStream source;
		private readonly int expectedCrc;
		private readonly bool checkCrc;
		private readonly Crc32 crc = new Crc32();
		private bool ended;

		public StoredStream(ContentStream source, int crc, bool checkCrc)
		{
			this.source = source;
			expectedCrc = crc;
			this.checkCrc = checkCrc;
		}

		public override int Available()
		{
			return source.Available();
		}

		public override int Read(byte[] array, int offset, int length)
		{
			if (ended || length == 0)
			{
				return 0;
			}
			int read = source.Yr(array, offset, length);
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
			source.Close();
		}
	}
}
