namespace SapHana.Metadata
{
	/// <summary>
	/// Reads the decompressed bytes of a bzip2 stream: K reads the stream header and the first
	/// block, then reads give the data. Closing closes the source.
	/// </summary>
	internal sealed class Bzip2Decoder : ContentStream
	{
		private readonly Bzip2DecompressStream stream;

		public Bzip2Decoder(ContentStream source)
		{
			stream = new Bzip2DecompressStream(source);
			stream.SetClosesSource(true);
		}

		public void K()
		{
			stream.Reinitialize();
		}

		public override int Read(byte[] array, int offset, int length)
		{
			return stream.Read(array, offset, length);
		}

		public override int ReadByte()
		{
			return stream.ReadByte();
		}

		public override void Close()
		{
			stream.Close();
		}
	}
}
