using System.IO;

namespace SapHana.Metadata
{
	/// <summary>
	/// An open file of the file service: m reads into a buffer and returns -1 at the end, aST
	/// writes bytes, aMw closes the file.
	/// </summary>
	internal sealed class ReadableStream
	{
		private readonly Stream stream;

		public ReadableStream(Stream stream)
		{
			this.stream = stream;
		}

		public int m(byte[] buffer)
		{
			if (buffer.Length == 0)
			{
				return 0;
			}
			int count = stream.Read(buffer, 0, buffer.Length);
			return count == 0 ? -1 : count;
		}

		public void aST(byte[] data)
		{
			stream.Write(data, 0, data.Length);
		}

		public void aMw()
		{
			stream.Dispose();
		}
	}
}
