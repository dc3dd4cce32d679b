using System;

namespace SapHana.Metadata
{
	/// <summary>A failure of a sign-on or hashing step; the message or the failure it wraps says what went wrong.</summary>
	internal sealed class CryptoException : EvaluationException
	{
		public CryptoException(string message) : base("Crypto", message)
		{
		}

		public CryptoException(Exception inner) : base("Crypto", inner.Message, inner)
		{
		}
	}
}
