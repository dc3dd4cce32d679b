using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Decodes incoming UTF-8 bytes, in blocks of any boundary, into characters and hands them to
	/// a text sink in runs of at most the buffer size.
	/// </summary>
	internal sealed class CharBuffer
	{
		private readonly char[] chars;
		private readonly ITextSink sink;
		private readonly Decoder decoder = new UTF8Encoding(false).GetDecoder();

		public CharBuffer(int size, ITextSink sink)
		{
			chars = new char[size < 16 ? 16 : size];
			this.sink = sink;
		}

		public void i(byte[] data, int offset, int count)
		{
			int end = offset + count;
			while (offset < end)
			{
				int take = System.Math.Min(end - offset, chars.Length / 2);
				int produced = decoder.GetChars(data, offset, take, chars, 0, false);
				offset += take;
				if (produced > 0) sink.WriteBlock(chars, 0, produced);
			}
		}
	}
}
