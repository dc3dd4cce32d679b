using System;

namespace SapHana.Metadata
{
	/// <summary>
	/// Error raised by the components, carrying a numeric code beside the message. A code of -1
	/// means none was given; wrapping another ArchiveException keeps its code.
	/// </summary>
	internal class ArchiveException : Exception
	{
		private readonly int code = -1;

		public ArchiveException(string message) : base(message)
		{
		}

		public ArchiveException(Exception inner) : base(Describe(inner), inner)
		{
			if (inner is ArchiveException)
			{
				code = ((ArchiveException)inner).code;
			}
		}

		public ArchiveException(int code, string message) : base(message)
		{
			this.code = code;
		}

		public ArchiveException(Exception inner, int code, string message) : base(message, inner)
		{
			this.code = code;
		}

		public int H()
		{
			return code;
		}

		public int GetCode()
		{
			return code;
		}

		public string L()
		{
			return Message;
		}

		public string GetText()
		{
			return Message;
		}

		public string GetDescription()
		{
			return Message;
		}

		/// <summary>
		/// The message of error, or its type name when the message is empty.
		/// </summary>
		public static string Describe(Exception error)
		{
			if (error == null)
			{
				return "";
			}
			return string.IsNullOrEmpty(error.Message) ? error.GetType().Name : error.Message;
		}

		public static string H(Exception error)
		{
			return Describe(error);
		}

		public static string GetMessage(Exception error)
		{
			return Describe(error);
		}
	}
}
