using System.Globalization;
using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// Text helpers of XmlParser and the script cache: y(buffer, i) is a character, B(buffer, from,
	/// to) and J(buffer, from) parts of a buffer, G(text, from) the rest of a text, y(text) a
	/// hexadecimal number and A(bytes, offset, count) bytes read as UTF-8 text.
	/// </summary>
	internal static class BufferUtil
	{
		public static char y(TextBuilder buffer, int index) { return buffer.v(index); }
		public static string B(TextBuilder buffer, int start, int end) { return buffer.ToString().Substring(start, end - start); }
		public static string J(TextBuilder buffer, int start) { return buffer.ToString().Substring(start); }
		public static string G(string text, int start) { return text.Substring(start); }
		public static int y(string hex) { return int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture); }
		public static string A(byte[] bytes, int offset, int count) { return Encoding.UTF8.GetString(bytes, offset, count); }
	}
}
