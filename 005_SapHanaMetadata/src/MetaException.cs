using System;

namespace SapHana.Metadata
{
	/// <summary>An operation the metadata provider of a source does not support or could not complete.</summary>
	internal class MetaException : Exception
	{
		public MetaException(string message) : base(message)
		{
		}
	}
}
