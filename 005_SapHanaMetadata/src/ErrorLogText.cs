using System;

namespace SapHana.Metadata
{
	/// <summary>The text an error is logged with: its message, or its type name when it has none.</summary>
	internal static class ErrorLogText
	{
		public static string C(Exception error)
		{
			return ArchiveException.Describe(error);
		}
	}
}
