using System;

namespace SapHana.Metadata
{
	/// <summary>An error an OAuth script request ended with; the message is the error's.</summary>
	internal sealed class ResponseException : Exception
	{
		public ResponseException(Exception inner) : base(inner.Message, inner)
		{
		}
	}
}
