namespace SapHana.Metadata
{
	/// <summary>
	/// Writes a zip archive into memory (and to the sink, when one is given); u gives the bytes
	/// written.
	/// </summary>
	internal sealed class ArchiveBufferWriter : ArchiveCipherWriter
	{
		private readonly MemoryBuffer2 buffer;

		public ArchiveBufferWriter(CompressionEncoder encoder, string encoding, IByteSink echo) : this(new MemoryBuffer2(), encoder, encoding, echo)
		{
		}

		private ArchiveBufferWriter(MemoryBuffer2 buffer, CompressionEncoder encoder, string encoding, IByteSink echo) : base(buffer, encoder, encoding, echo)
		{
			this.buffer = buffer;
		}

		public byte[] u()
		{
			return buffer.u();
		}
	}
}
