using System.Globalization;

namespace SapHana.Metadata
{
	/// <summary>
	/// Text helpers of MarkupParser: i(buffer, n) is a character, u(buffer, from, to) and y(buffer,
	/// from) parts of a buffer, m(text, from) the rest of a text and K(text) a hexadecimal number.
	/// </summary>
	internal static class BufferHelper
	{
		public static char i(TextBuilder buffer, int index) { return buffer.v(index); }
		public static string u(TextBuilder buffer, int start, int end) { return buffer.ToString().Substring(start, end - start); }
		public static string y(TextBuilder buffer, int start) { return buffer.ToString().Substring(start); }
		public static string m(string text, int start) { return text.Substring(start); }
		public static int K(string hex) { return int.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture); }
	}
}
