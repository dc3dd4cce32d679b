using System.Text;

namespace SapHana.Metadata
{
	/// <summary>
	/// The text encoding shared by the protocol clients (UTF-8 unless set). y and i name it, L and
	/// Encode turn text into bytes, H and Decode turn bytes into text; bytes that are not valid in the
	/// default encoding are read with the fallback encoding.
	/// </summary>
	internal static class TextEncoding
	{
		private static string defaultName = "utf-8";
		private static string fallbackName = "iso-8859-1";

		public static void SetDefaultEncoding(string name) { defaultName = name; }
		public static void SetFallbackEncoding(string name) { fallbackName = name; }
		public static string y() { return defaultName; }
		public static string i() { return defaultName; }

		public static byte[] L(string text) { return Encoding.GetEncoding(defaultName).GetBytes(text ?? ""); }
		public static byte[] Encode(string text) { return L(text); }

		public static string Decode(byte[] data, int offset, int count)
		{
			if (data == null) return "";
			try
			{
				return Encoding.GetEncoding(defaultName, EncoderFallback.ExceptionFallback, DecoderFallback.ExceptionFallback).GetString(data, offset, count);
			}
			catch (DecoderFallbackException)
			{
				return Encoding.GetEncoding(fallbackName).GetString(data, offset, count);
			}
		}

		public static string Decode(byte[] data) { return data == null ? "" : Decode(data, 0, data.Length); }
		public static string H(byte[] data) { return Decode(data); }
	}
}
