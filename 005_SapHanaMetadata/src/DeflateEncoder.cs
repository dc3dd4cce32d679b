using System.IO;
using System.IO.Compression;

namespace SapHana.Metadata
{
	/// <summary>
	/// Deflates into a stream: Compress takes a run of input, and with final set ends the deflate
	/// stream; Release lets go of the deflater (ending it if that was not done).
	/// </summary>
	internal sealed class DeflateEncoder
	{
		private DeflateStream deflater;

		public DeflateEncoder(Stream output, CompressionLevel level)
		{
			deflater = new DeflateStream(output, level, true);
		}

		public void Compress(byte[] buffer, int offset, int count, bool final)
		{
			if (deflater == null)
			{
				throw new IOException("The deflater was already finished.");
			}
			if (count > 0)
			{
				deflater.Write(buffer, offset, count);
			}
			if (final)
			{
				Release();
			}
		}

		public void Release()
		{
			if (deflater != null)
			{
				deflater.Dispose();
				deflater = null;
			}
		}
	}
}
