using System;

namespace SapHana.Metadata
{
	/// <summary>A connection to a server could not be made or was refused.</summary>
	internal class ConnectionException : Exception
	{
		public ConnectionException(string message) : base(message)
		{
		}

		public ConnectionException(string message, Exception inner) : base(message, inner)
		{
		}
	}
}
