namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a zip archive to a file opened for random access, from its start: the local headers
	/// are rewritten with the sizes and CRC once an entry ends (when VE asks for it), and closing
	/// cuts off whatever the file held past the archive.
	/// </summary>
	internal sealed class ArchiveStreamWriter : ArchiveCipherWriter
	{
		private readonly FileAccessor file;

		public ArchiveStreamWriter(FileAccessor file, CompressionEncoder encoder, string encoding) : base(null, encoder, encoding, null)
		{
			this.file = file;
			file.u(0L);
		}

		protected override void WriteRaw(byte[] buffer, int offset, int count)
		{
			file.e(buffer, offset, count);
			Position += count;
		}

		protected override bool Rewrite(long position, byte[] data)
		{
			file.u(position);
			file.e(data, 0, data.Length);
			file.u(Position);
			return true;
		}

		public override void xo()
		{
			file.SetLength(Position);
			file.G();
		}
	}
}
