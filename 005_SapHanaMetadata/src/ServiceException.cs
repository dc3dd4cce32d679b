using System;

namespace SapHana.Metadata
{
	/// <summary>An error answered by a remote service for one request, such as a key that was not found.</summary>
	internal class ServiceException : Exception
	{
		public ServiceException(string message) : base(message)
		{
		}
	}
}
