using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Feeds a piece of XML to a parser as a continuation of what it has read: O takes the text, i
	/// reads it from a stream in the parser's encoding and closes the stream when asked.
	/// </summary>
	internal sealed class FragmentParser
	{
		public void O(XmlTextParser parser, string text)
		{
			parser.WriteText(text);
		}

		public void i(XmlTextParser parser, ContentStream stream, bool close)
		{
			Decoder decoder = Encoding.GetEncoding(parser.kU()).GetDecoder();
			byte[] bytes = new byte[4096];
			char[] chars = new char[4096 + 4];
			try
			{
				int count;
				while ((count = stream.Read(bytes, 0, bytes.Length)) > 0)
				{
					int length = decoder.GetChars(bytes, 0, count, chars, 0, false);
					parser.WriteChars(chars, 0, length);
				}
				int rest = decoder.GetChars(bytes, 0, 0, chars, 0, true);
				if (rest > 0)
				{
					parser.WriteChars(chars, 0, rest);
				}
			}
			finally
			{
				if (close)
				{
					stream.Close();
				}
			}
		}
	}
}
