using System;

namespace SapHana.Metadata
{
	/// <summary>An error found while parsing markup, with its code; e gives an error's message.</summary>
	internal class XmlParseException : ArchiveException
	{
		public XmlParseException(int code, string message) : base(code, message)
		{
		}

		public static string e(Exception error)
		{
			return Describe(error);
		}
	}
}
