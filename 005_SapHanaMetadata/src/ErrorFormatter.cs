using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Error raised by the XML parser; a coded ArchiveException.
	/// </summary>
	internal class ErrorFormatter : ArchiveException
	{
		public ErrorFormatter(int code, string message) : base(code, message)
		{
		}

		public static string A(Exception error)
		{
			return Describe(error);
		}
	}
}
