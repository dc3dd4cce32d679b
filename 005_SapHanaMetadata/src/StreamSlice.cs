namespace SapHana.Metadata
{
	/// <summary>
	/// The bytes of one entry inside an archive: length bytes from offset, read in place. The
	/// archive is shared, so each read seeks to where this slice left off.
	/// </summary>
	internal sealed class StreamSlice : ContentStream
	{
		private readonly ArchiveStream archive;

		private long position;

		private readonly long end;

		public StreamSlice(ArchiveStream archive, long offset, long length)
		{
			this.archive = archive;
			position = offset;
			end = offset + length;
		}

		public override int Available()
		{
			return (int)System.Math.Min(int.MaxValue, end - position);
		}

		public override int Read(byte[] array, int offset, int length)
		{
			long left = end - position;
			if (left <= 0L || length == 0)
			{
				return 0;
			}
			archive.u(position);
			int read = archive.G(array, offset, (int)System.Math.Min(length, left));
			if (read <= 0)
			{
				return 0;
			}
			position += read;
			return read;
		}

		public override void Close()
		{
		}
	}
}
